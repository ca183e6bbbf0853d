/*
 * Hands out one axis driver per axis ID. A lookup returns a driver already created for that ID.
 * Otherwise a new driver is resolved from the injection container, given a name, its ID and a
 * firmware axis reference, and kept in a list for later lookups. IDs outside the seven handled
 * cases give null, and nothing is stored for them.
 */
using GalvoTro.Injection.Containers;
using System.Collections.Generic;
using System.Linq;

namespace Robotic.BoardCommunication
{
    public class AxisDriverFactory: IAxisDriverFactory
    {
        #region Fields
        private IInjectionContainer _container;
        /// <summary>
        /// Drivers created so far, searched in order by AxisID; the first match wins.
        /// </summary>
        private List<IAxisDriver> _axisDrivers = new List<IAxisDriver>();
        #endregion

        public AxisDriverFactory(IInjectionContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Returns the cached driver for axisId, or builds one. For an unhandled ID the result is
        /// null, and since nothing was cached, the next call tries to build again.
        /// </summary>
        public IAxisDriver AxisDriver(CommonDataEnumTypes.RoboticAxisID axisId)
        {
            IAxisDriver axis = _axisDrivers.FirstOrDefault(a => a.AxisID == axisId);

            if(axis == null)
            {
                axis = NewAxisDriver(axisId);
            }
            return axis;
        }

        /// <summary>
        /// Maps the axis ID to a name and a firmware reference; for example, LoadingAxisFork gives
        /// AxisName "Loading.ForkAxis" and FirmRefAxisFork. Called directly, it appends another
        /// driver even when one for the ID already exists, but lookups still return the earlier
        /// one.
        /// </summary>
        public IAxisDriver NewAxisDriver(CommonDataEnumTypes.RoboticAxisID axisID)
        {
            IAxisDriver newAxisDriver = _container.Resolve<IAxisDriver>();
            string resolverSuffix = "";
            CommonDataEnumTypes.RoboticAxisFirmRef setAxisRef = 0;
            bool authorizedId = true;
            switch (axisID)
            {
                case CommonDataEnumTypes.RoboticAxisID.RobotAxisX:
                    resolverSuffix = "Robot.X";
                    setAxisRef = CommonDataEnumTypes.RoboticAxisFirmRef.FirmRefAxisX;
                    break;
                case CommonDataEnumTypes.RoboticAxisID.RobotAxisY:
                    resolverSuffix = "Robot.Y";
                    setAxisRef = CommonDataEnumTypes.RoboticAxisFirmRef.FirmRefAxisY;
                    break;
                case CommonDataEnumTypes.RoboticAxisID.RobotAxisZ:
                    resolverSuffix = "Robot.Z";
                    setAxisRef = CommonDataEnumTypes.RoboticAxisFirmRef.FirmRefAxisZ;
                    break;
                case CommonDataEnumTypes.RoboticAxisID.OpticalAxisLeds:
                    resolverSuffix = "Optical.LedsAxis";
                    setAxisRef = CommonDataEnumTypes.RoboticAxisFirmRef.FirmRefAxisO;
                    break;
                case CommonDataEnumTypes.RoboticAxisID.LoadingAxisLift:
                    resolverSuffix = "Loading.LiftAxis";
                    setAxisRef = CommonDataEnumTypes.RoboticAxisFirmRef.FirmRefAxisLift;
                    break;
                case CommonDataEnumTypes.RoboticAxisID.LoadingAxisBasket:
                    resolverSuffix = "Loading.BasketAxis";
                    setAxisRef = CommonDataEnumTypes.RoboticAxisFirmRef.FirmRefAxisBasket;
                    break;
                case CommonDataEnumTypes.RoboticAxisID.LoadingAxisFork:
                    resolverSuffix = "Loading.ForkAxis";
                    setAxisRef = CommonDataEnumTypes.RoboticAxisFirmRef.FirmRefAxisFork;
                    break;
                default:
                    setAxisRef = (CommonDataEnumTypes.RoboticAxisFirmRef)(-1);
                    authorizedId = false;
                    break;
            }

            // Only a handled ID gets a configured and cached driver; for any other ID the method
            // returns null.
            if(authorizedId)
            {
                newAxisDriver.AxisName = resolverSuffix;
                newAxisDriver.AxisID = axisID;
                newAxisDriver.SetAxisFirmRef(setAxisRef);
                _axisDrivers.Add(newAxisDriver);
                return newAxisDriver;
            }
            return null;
        }
    }
}
