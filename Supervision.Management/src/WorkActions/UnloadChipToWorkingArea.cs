/*
 * Moves one chip out of a thermocycler to the working-tray place derived from the NCT position it
 * came from. It then stops heating regulation on the plate tied to that position and queues what
 * comes next. ExecuteManufacturingOrder runs the robot move and plate stop under the error
 * manager, stores the chip's new location, rejects a pending stop-all and calls
 * EndExecuteManufacturingOrder. That method counts the chips still linked to the thermocycler.
 * With none left, it unbooks the thermocycler, records the unload step end, recomputes the next
 * request and requests closing. Otherwise it requests unloading of the next chip. Prerequisite
 * lets the order run only while the chip's NCT is at the loader's WorkingArea.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using CommonData.Interfaces;
using CommonData.PocoHelper;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;

using Supervision.Management.ETA;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;
using Robotic;
using Robotic.Loading;
using Robotic.Robot;

namespace Supervision.Management.WorkActions
{
   public class UnloadChipToWorkingArea : WorkActionBase
   {
      public override WorkActionName Name { get; } = WorkActionName.UnloadChipToWorkingArea;

      private ILocationManager _locationManager;
      private IManufacturingOrderGenerator _manufacturingOrderGenerator;
      private IRobot _robot;
      private IGlobalInstrument _globalInstrument;
      private IPriorityManager _priorityManager;

      public UnloadChipToWorkingArea(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager,
                                      IEstimTimeManager estimTimeManager, ILocationManager locationManager,
                                      IManufacturingOrderGenerator manufacturingOrderGenerator, IRobot robot,
                                      IGlobalInstrument globalInstrument, IPriorityManager priorityManager)
         : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
      {
         _robot = robot;
         _globalInstrument = globalInstrument;
         _locationManager = locationManager;
         _manufacturingOrderGenerator = manufacturingOrderGenerator;
         _priorityManager = priorityManager;
      }

      public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
         Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
         double init = _estimTimeManager.TimeRef();

         // The order must carry a thermocycler id, and the chip must have an original location;
         // .Value throws otherwise.
         ThermoID thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;
         string chipId = _manufacturingOrderDatasManager.GetChipBarCode(manufacturingOrder);
         IChipDal chip = _locationManager.GetChip(chipId);
         // The destination comes from the chip's original NCT location, not its current one; for
         // example, a chip from NCT_2 goes to the working-tray place converted from NCT_2.
         RoboticLocation destination = _locationManager.ConvertNctOriginalChipLocationToWorkingTrayLocation(chip.OriginalLocation.Value);

         _errorManager.Handle(() =>
         {
            // Runs before the robot moves, so a destination rejected here fails inside the handler
            // with no movement made.
            _locationManager.CheckBeforeUpdateChipCurrentLocation(chipId, destination);
            Trace.TraceInformation($" Move Chip {chipId} from CurrentLocation {chip.CurrentLocation} to {destination}");
            // chip.CurrentLocation was read before the move; the stored location stays the old one
            // until the update after this handled block.
            _robot.MoveChip(chip.CurrentLocation.Value, destination, MovementSet.PartitionedChip, CallingMode.Blocking, true);
            HeatingPlateID plateID;
            // Maps NCT_1 to HP1, NCT_2 to HP2 and NCT_3 to HP3; any other original location throws
            // after the chip has already moved, so no plate regulation is stopped.
            switch (chip.OriginalLocation)
            {
               case RoboticLocation.NCT_1:
                  plateID = HeatingPlateID.HP1;
                  break;
               case RoboticLocation.NCT_2:
                  plateID = HeatingPlateID.HP2;
                  break;
               case RoboticLocation.NCT_3:
                  plateID = HeatingPlateID.HP3;
                  break;
               default:
                  throw new ManagedException("Original location not correct !");
            }
            _globalInstrument.StopHeatingPlateRegulation(plateID, thermocyclerId);
         }, new ErrorContext(ContextReference.MoveChip, manufacturingOrder));

         // Stored outside the handled block, so the new location is written only after the move
         // and the plate stop have been attempted.
         _locationManager.UpdateChipCurrentLocation(chipId, destination);

         _errorManager.Handle(() =>
         {
            // A pending stop-all becomes an error here, after the location update, so the error is
            // raised before any follow-up order is requested.
            if (_robot.IsStopped)
            {
               throw new ManagedException((ErrorCodes)StopControlError.StopAllIsRequested, "The Stop All is requested");
            }
         }, new ErrorContext(ContextReference.MoveChip, manufacturingOrder));

         EndExecuteManufacturingOrder(manufacturingOrder);
         _estimTimeManager.TraceWorkActionEnd($"{Name}", init, $"ThermocyclerId={thermocyclerId}", $"ChipBarCode={chipId}");

         Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
         return ManufacturingOrderEndingState.Success;
      }

      public override void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
         // Re-reads the ids and the chip from the order and the location manager instead of taking
         // them from Execute, so it works from the stored state.
         ThermoID thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;
         string chipId = _manufacturingOrderDatasManager.GetChipBarCode(manufacturingOrder);
         IChipDal chip = _locationManager.GetChip(chipId);

         // The count picks the branch; for example, with three chips left a StartUnloadChip order
         // is made for the first one, and with zero the thermocycler is released and closed.
         List<IChipDal> chipsInThermocycler = _dalSupervisionFacade.GetChipsByThermocycler(thermocyclerId);

         if (chipsInThermocycler.Count == 0)
         {
            // Tous les Chips du Thermocycleur ont été retirés.
            // Le prochain Nct conditionné dans le thermo courant  peut commencer.
            _locationManager.UnbookThermocycler(thermocyclerId);

            if (chip != null)
            {
               _estimTimeManager.UpdateNctChipsStepRealTimeEnd(chip.NctId, TaskStep.ThermocyclingUnload);
            }

            // Called after the thermocycler is unbooked, so the recomputation sees it as free.
            _priorityManager.DetermineNextRequestAction();

            // Fermeture du thermocycleur non nécessaire ? On ferme comme pour un NCT qui est extrait
            new StartCloseThermocycler(_manufacturingOrderGenerator).Request(thermocyclerId, chip.NctId.Value, manufacturingOrder);
         }
         else
         {
            // On envoie le prochain MO de retrait de Chip au thermocycleur.
            new StartUnloadChip(_manufacturingOrderGenerator).Request(thermocyclerId, chipsInThermocycler[0].BarCode, manufacturingOrder);
         }
      }

      /// <summary>
      /// The chip must exist and carry an NCT id; a missing NCT gives false, and only an NCT at
      /// WorkingArea gives true.
      /// </summary>
      public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
      {
         string chipId = _manufacturingOrderDatasManager.GetChipBarCode(manufacturingOrder);
         IChipDal chip = _locationManager.GetChip(chipId);
         INctDal nct = _locationManager.GetNct(chip.NctId.Value);
         if (nct == null)
         {
            return false;
         }

         return (nct.LoaderLocationId == LoaderLocation.WorkingArea);
      }
   }
}
