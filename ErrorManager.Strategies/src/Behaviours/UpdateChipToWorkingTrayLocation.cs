/*
 * Moves a chip, in the location records, to the working tray that matches the NCT it first came
 * from. The chip's bar code is read from the error's manufacturing order, the chip is fetched by
 * bar code from the location manager, and its current location is rewritten there.
 */
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using CommonException;
using DalFacade.Library.Interfaces.SupervisionPoco;
using CommonDataEnumTypes;

namespace ErrorManager.Strategies.Behaviours
{
    // Updates the Chip's current location to the working tray matching its original location
    internal class UpdateChipToWorkingTrayLocation : IErrorBehaviour
    {
        private ILocationManager _locationManager;

        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        public UpdateChipToWorkingTrayLocation(ILocationManager locationManager, IManufacturingOrderDatasManager manufacturingOrderDatasManager)
        {
            _locationManager = locationManager;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            
            var barCode = _manufacturingOrderDatasManager.GetChipBarCode(mo);
            if (barCode == null)
                return;

            // A bar code that the location manager does not know ends the behaviour with no
            // change.
            var chip = _locationManager.GetChip(barCode);
            if (chip == null)
                return;

            // The tray follows the NCT number: a chip whose original location is NCT_2 gets
            // WorkingTray_2 as its current location. Any original location other than NCT_1, NCT_2
            // or NCT_3 matches no case, so the chip stays where it is.
            switch (chip.OriginalLocation)
            {
                case RoboticLocation.NCT_1:
                    _locationManager.UpdateChipCurrentLocation(chip.BarCode, RoboticLocation.WorkingTray_1);
                    break;
                case RoboticLocation.NCT_2:
                    _locationManager.UpdateChipCurrentLocation(chip.BarCode, RoboticLocation.WorkingTray_2);
                    break;
                case RoboticLocation.NCT_3:
                    _locationManager.UpdateChipCurrentLocation(chip.BarCode, RoboticLocation.WorkingTray_3);
                    break;
            }
        }
    }
}
