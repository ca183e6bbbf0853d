/*
 * Registers the robotic services with the injection container and provides the shared status
 * handling for the modules. ModuleBase keeps one boolean flag for each value of every enum that
 * DeclareStatus names on the concrete type. ChangeStatus sets or clears these flags and keeps
 * READY active only when no other flag is active. The highest active flag becomes Status, and
 * PropertyChanged is raised when Status moves. Method attributes list the authorized, required and
 * forbidden statuses, and CheckStatus reads them from a MethodInfo and throws a ManagedException
 * when the current flags break them.
 */
using CommonData;
using CommonData.Interfaces;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Common;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using Parameters.Interface;
using Robotic.BoardCommunication;
using Robotic.Door;
using Robotic.IMF;
using Robotic.ImageHelpers;
using Robotic.InputOutputSensors;
using Robotic.License;
using Robotic.Loading;
using Robotic.Optical;
using Robotic.Optical.PowerMeter;
using Robotic.Optical.Wrappers;
using Robotic.Pressure;
using Robotic.Robot;
using Robotic.RoboticCommand;
using Robotic.SettingsValidator;
using Robotic.Thermocycler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ModuleStatus = CommonDataEnumTypes.ModuleStatus;

namespace Robotic
{
    public class RoboticBoot : BootStrapperCore
    {
        /// <summary>
        /// Maps each interface to its implementation. Lines without a LifeTime argument use the
        /// container's default lifetime, while the three Transient lines give a new instance on
        /// every resolve.
        /// </summary>
        public override void Register(IInjectionContainerRegister container)
        {
            container.Register<IImageFileManager, ImageFileManager>();
            container.Register<IMetaDataInstrument, MetaDataInstrument>();
            container.Register<IRoboticCmdManager, RoboticCmdManager>();
            container.Register<IImageProcessingManager, ImageProcessingManager>();
            container.Register<ILicenseHandle, LicenseHandle>();
            container.Register<IInputOutputSensors, InputOutputSensors.InputOutputSensors>();
            container.Register<IPressure, Pressure.Pressure>();
            container.Register<IPressureCheck, PressureCheck>();
            container.Register<IRobot, Robot.Robot>();
            container.Register<IThermoFactory, ThermoFactory>();
            // Transient: the thermo factory builds and keeps one per thermocycler id.
            container.Register<IThermo, Thermocycler.Thermo>(LifeTime.Transient);
            container.Register<ILedsBlock, LedsBlock>();
            container.Register<ICameraModule, CameraModule>();
            container.Register<ICameraBoardDriver, CameraBoardDriver>();
            container.Register<ISettingsWrapper, SettingsWrapper>();
            container.Register<ISettingsCamera, SettingsCamera>();
            container.Register<IFeaturesWrapper, FeaturesWrapper>();
            container.Register<IFeaturesCamera, FeaturesCamera>();
            container.Register<IInfosWrapper, InfosWrapper>();
            container.Register<IInfosCamera, InfosCamera>();
            container.Register<IOpticalModule, OpticalModule>();
            container.Register<IBoardDriverFactory, BoardDriverFactory>();
            // Transient: the board driver factory builds and keeps one per board.
            container.Register<IBoardDriver, BoardDriver>(LifeTime.Transient);
            container.Register<IAxisDriverFactory, AxisDriverFactory>();
            // Transient: the axis driver factory builds and keeps one per axis.
            container.Register<IAxisDriver, AxisDriver>(LifeTime.Transient);
            container.Register<IPinch, Pinch>();
            container.Register<ILoadingPositions, LoadingPositions>();
            container.Register<IInsertionArea, InsertionArea>();
            container.Register<IBarcodeReader, BarcodeReader>();
            container.Register<ILoading, Loading.Loading>();
            container.Register<IDoor, Door.Door>();
            container.Register<IIMF, IMF.IMF>();
            container.Register<IGlobalInstrument, GlobalInstrument>();
            container.Register<IPowerMeter, PowerMeter>();

            container.Register<IManufacturingSettingsValidator, ManufacturingSettingsValidator>();
        }

        public override void Initialize(IInjectionContainer container)
        {
        }
    }

    /// <summary>
    /// GetCustomAttributes is read with inherit set to true, so every subclass also gets a flag for
    /// each ModuleStatus value declared here.
    /// </summary>
    [DeclareStatus(typeof(ModuleStatus))]
    public class ModuleBase : IModuleBase, INotifyPropertyChanged
    {
        private ModuleStatus _status;

        /// <summary>
        /// Keys are boxed enum values. The dictionary is also the lock object for every flag read
        /// and write except IsStatusEnabled.
        /// </summary>
        private Dictionary<object, bool> _moduleStatus
        {
            get;
            set;
        }


        protected IParametersManager ParametersManager { get; }
        protected IRoboticCmdManager CommandManager { get; }

        public ModuleBase(IParametersManager parametersManager, IRoboticCmdManager commandManager)
        {
            ParametersManager = parametersManager;
            CommandManager = commandManager;
            _moduleStatus = new Dictionary<object, bool>();
            // Dictionary.Add throws if the same enum type is declared twice along the class
            // hierarchy, because its values would repeat as keys.
            foreach (DeclareStatusAttribute attribute in GetType().GetCustomAttributes(typeof(DeclareStatusAttribute), true))
            {
                foreach (var status in Enum.GetValues(attribute.EnumType))
                {
                    _moduleStatus.Add(status, false);
                }
            }
            // All flags start false, so this leaves Initialized (initialization in progress) as the only active status.
            ChangeStatus(true, ModuleStatus.Initialized);
        }

        public virtual void Initialize()
        {
            // ClearAllStatus raises no event, so the ChangeStatus call that follows produces the
            // single notification, and Status moves to Initialized.
            IsStopped = false;
            ClearAllStatus();
            ChangeStatus(true, ModuleStatus.Initialized);
        }
        /// <summary>
        /// Only sets the flag, and only Initialize clears it again.
        /// </summary>
        public virtual void StopAll() {
            IsStopped = true;
        }

        public ModuleStatus Status
        {
            get { return _status; }
            private set
            {
                // An unchanged value returns early, so listeners hear only real transitions.
                if (_status == value)
                {
                    return;
                }

                _status = value;
                this.OnPropertyChanged("ModuleStatus");
            }
        }

        public bool IsStatusEnabled(object status)
        {
            // This read takes no lock, and it throws KeyNotFoundException for a status whose enum
            // was never declared.
            return _moduleStatus[status];
        }

        public void ChangeStatus(bool value, params object[] newStatus)
        {
            lock (_moduleStatus)
            {
                // The join silently drops statuses that are not declared and statuses that already
                // hold the requested value. The query is deferred, so Any and the foreach each
                // evaluate it.
                var statutsToChange = (from statusToChange in newStatus
                                       join moduleStatus in _moduleStatus on statusToChange equals moduleStatus.Key
                                       where moduleStatus.Value != value
                                       select statusToChange);

                // If no flag would change, this returns with no trace and no notification.
                if (!statutsToChange.Any())
                {
                    return;
                }

                foreach (var status in statutsToChange)
                {
                    _moduleStatus[status] = value;
                }

                // READY survives only when it is the sole active flag. For example, setting
                // Initialized while {READY} is active gives {READY, Initialized}, and READY is
                // then cleared.
                if (!AreStatusEqual(ModuleStatus.READY))
                {
                    _moduleStatus[ModuleStatus.READY] = false;
                }

                // Clearing the last active flag turns READY on. For example, clearing Initialized
                // from {Initialized} leaves {READY}.
                if (!_moduleStatus.Where(status => status.Value).Select(status => status.Key).Any())
                {
                    _moduleStatus[ModuleStatus.READY] = true;
                }
                Trace.TraceInformation($"ChangeStatus {GetType().FullName}", _moduleStatus.ConvertDictionaryToString());
            }
            // This runs after the lock is released, and OnModuleStatusChanged takes the lock again
            // to compute Status.
            OnModuleStatusChanged();
        }

        public void CheckStatus(MethodInfo methodInfo)
        {
            // Each list is empty when the method carries no attribute of that kind, and an empty
            // list imposes no rule.
            object[] authorizedStatus = GetStatusFromAttribute<AuthorizedStatusAttribute>(methodInfo);
            object[] requiredStatus = GetStatusFromAttribute<RequiredStatusAttribute>(methodInfo);
            object[] forbiddenStatus = GetStatusFromAttribute<ForbiddenStatusAttribute>(methodInfo);

            try
            {
                CheckStatus(authorizedStatus, requiredStatus, forbiddenStatus);
            }
            catch (Exception exception)
            {
                Trace.TraceError($"{nameof(CheckStatus)} - {methodInfo.Name}: {exception.Message}");
                throw;
            }
        }

        /// <summary>
        /// The cast to T[] holds because GetCustomAttributes returns an array of the requested
        /// attribute type. SelectMany flattens the statuses of all matching attributes into one
        /// list.
        /// </summary>
        private static object[] GetStatusFromAttribute<T>(MethodInfo methodInfo) where T : ModuleStatusAttribute
        {
            object[] statusList = new object[] { };
            T[] attributes = (T[])methodInfo.GetCustomAttributes(typeof(T), true);
            if (attributes.Length > 0)
            {
                statusList = attributes.SelectMany(attribute => attribute.ManagedStatus).ToArray();
            }

            return statusList;
        }

        /// <summary>
        /// Clears the flags without handling READY or raising any event, so callers must follow it
        /// with ChangeStatus.
        /// </summary>
        private void ClearAllStatus()
        {
            lock (_moduleStatus)
            {
                foreach (var status in _moduleStatus.Where(m => m.Value).Select(m => m.Key))
                {
                    _moduleStatus[status] = false;
                }
            }
        }

        private bool AreStatusEqual(params object[] statusToCompare)
        {
            var activeStatus = _moduleStatus.Where(moduleStatus => moduleStatus.Value).Select(moduleStatus => moduleStatus.Key);
            // Compares the two sets and ignores order. For example, active {READY} compared with
            // (READY) gives true, and active {READY, Initialized} gives false.
            return !activeStatus.Except(statusToCompare).Any() && !statusToCompare.Except(activeStatus).Any();
        }

        private void CheckStatus(object[] authorizedStatus, object[] requiredStatus, object[] forbiddenStatus)
        {
            lock (_moduleStatus)
            {
                var currentStatus = _moduleStatus.Where(status => status.Value).Select(status => status.Key).ToList();
                var authStatus = authorizedStatus.Select(status => status).ToList();
                var reqStatus = requiredStatus.Select(status => status).ToList();
                var fobStatus = forbiddenStatus.Select(status => status).ToList();

                if (authStatus.Any())
                {
                    // A non-empty authorized list is widened with the required statuses and then
                    // narrowed by the forbidden ones. For example, Authorized(Initialized) with
                    // Required(READY) allows {Initialized, READY}.
                    authStatus = authStatus.Union(reqStatus).Except(fobStatus).ToList();
                }

                var forbidden = currentStatus.Intersect(fobStatus).ToList();
                var missing = reqStatus.Except(currentStatus).ToList();
                var notAuthorized = currentStatus.Except(authStatus).ToList();

                // The checks run in a fixed order: forbidden, then missing, then not authorized.
                // So when several rules fail, the forbidden error wins.
                if (forbidden.Any())
                {
                    throw new ManagedException(ErrorCodes.ForbiddenStatus, "Forbidden status");
                }

                // For example, active {Initialized} with Required(READY) leaves READY missing and
                // throws MissingRequiredStatus.
                if (missing.Any())
                {
                    throw new ManagedException(ErrorCodes.MissingRequiredStatus, "Missing required status");
                }

                // This check applies only when the method declared authorized statuses. Without
                // them, any active flag outside the forbidden list passes.
                if (authStatus.Any() && notAuthorized.Any())
                {
                    throw new ManagedException(ErrorCodes.NotAuthorizedStatus, "Not authorized status");
                }
            }
        }

        private void OnModuleStatusChanged()
        {
            lock (_moduleStatus)
            {
                // Boxed keys are ordered through their enum comparison, so the active flag with
                // the greatest underlying value becomes Status.
                var modulesStatus = _moduleStatus.Where(ms => ms.Value).OrderByDescending(ms => ms.Key).Select(ms => ms.Key);
                var currentModuleStatus = modulesStatus.FirstOrDefault();

                // With no active flag, Status keeps its previous value.
                if (currentModuleStatus == null)
                {
                    return;
                }

                Status = (ModuleStatus)currentModuleStatus;
            }
        }

        #region INotifyPropertyChanged Member

        /// <summary>
        /// <see cref = "INotifyPropertyChanged" />
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// <see cref = "INotifyPropertyChanged" />
        /// </summary>
        /// <param name="propertyName">the modified property name</param>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Reads the field behind Status, so it is true only while READY is the highest active
        /// flag.
        /// </summary>
        public virtual bool IsReady => _status == ModuleStatus.READY;

        public bool IsStopped { get; private set; }

        /// <summary>
        /// Passes the reason to the NotifyFeaturesInFault subscribers, and does nothing when there
        /// are none.
        /// </summary>
        public void SetFeaturesInFault(IManagedException reason)
        {
            NotifyFeaturesInFault?.Invoke(reason);
        }

        public event Action<IManagedException> NotifyFeaturesInFault;
    }

    /// <summary>
    /// AllowMultiple lets one module declare several enums, and every value of each enum becomes
    /// its own flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DeclareStatusAttribute : Attribute
    {
        public Type EnumType { get; set; }

        /// <summary>
        /// EnumType must be an enum type, because the ModuleBase constructor passes it to
        /// Enum.GetValues.
        /// </summary>
        public DeclareStatusAttribute(Type enumType)
        {
            EnumType = enumType;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class AuthorizedStatusAttribute : ModuleStatusAttribute
    {
        public AuthorizedStatusAttribute(params object[] status) : base(status) { }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RequiredStatusAttribute : ModuleStatusAttribute
    {
        public RequiredStatusAttribute(params object[] status) : base(status) { }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ForbiddenStatusAttribute : ModuleStatusAttribute
    {
        public ForbiddenStatusAttribute(params object[] status) : base(status) { }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public abstract class ModuleStatusAttribute : Attribute
    {
        public object[] ManagedStatus { get; set; }

        public ModuleStatusAttribute(params object[] status)
        {
            ManagedStatus = status;
        }
    }
}
