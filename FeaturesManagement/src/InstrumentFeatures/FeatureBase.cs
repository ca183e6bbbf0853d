using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using System.Diagnostics;

namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// Base for every feature: it starts Available, at Error level and acknowledgeable, and raises
    /// FeatureChangeStatus on every SetAvailable or SetInFault call, even when the status has not
    /// changed.
    /// </summary>
    public abstract class FeatureBase : IFeature
    {
        /// <summary>
        /// feature type
        /// </summary>
        protected Features _feature;

        /// <summary>
        /// feature status- InFault or Available
        /// </summary>
        protected FeatureStatus _status;

        protected FeatureLevel _level;

        /// <summary>
        /// Acknowlegeable by default is true
        /// </summary>
        protected bool _acknowledgeable;

        /// <summary>
        /// Exception that cause the feature to go in fault
        /// </summary>
        protected IManagedException? _reasonInFault;

        /// <summary>
        /// flag to indicate that acknwoledgement is scheduled or in progress
        /// </summary>
        protected bool _acknowledgeInProgress;

        /// <summary>
        /// Lock for acknowledgement
        /// </summary>
        protected object _lockAcknowledge = new object();

        /// <summary>
        /// Actions executed in background when the feature is acknowledged
        /// </summary>
        protected abstract void AcknowledgeTask();

        /// <summary>
        /// Backing event of FeatureChangeStatus
        /// </summary>
        protected event Action<Features, FeatureStatus, ErrorCodes, string, bool, FeatureLevel>? _featureChangeStatus;

        /// <summary>
        /// Inherited constructor
        /// </summary>
        /// <param name="feature"></param>
        public FeatureBase(Features feature)
        {
            _feature = feature;
            _featureChangeStatus = null;
            _acknowledgeable = true;
            _reasonInFault  = null;
            _status = FeatureStatus.Available;
            _acknowledgeInProgress = false;
            _level = FeatureLevel.Fault;
        }

        /// <summary>
        /// Enum of feature
        /// </summary>
        public Features Feature
        {
            get { return _feature; }
        }

        /// <summary>
        /// Status of feature
        /// </summary>
        public FeatureStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Level of status
        /// </summary>
        public FeatureLevel Level
        {
            get { return _level; }
        }

        /// <summary>
        /// Boolean Acknowledgable
        /// </summary>
        public bool Acknowledgeable
        {
            get { return _acknowledgeable; }
        }

        public IManagedException? ReasonInFault
        {
            get { return _reasonInFault; }
        }

        /// <summary>
        /// Run the acknowledgement of the feature in a background task
        /// </summary>
        public void Acknowledge()
        {
            //Acknowledge is not allowed for this feature
            if (!Acknowledgeable)
            {
                Trace.TraceWarning($"Acknowledged of {_feature} is not allowed.");
                return;
            }

            // TryEnter does not block; a concurrent caller is only traced, so at most one
            // acknowledgement task is ever started at a time.
            if (Monitor.TryEnter(_lockAcknowledge))
            {
                try
                {
                    if (_acknowledgeInProgress)
                    {
                        Trace.TraceInformation($"Acknowledged of feature {Feature} already in progress.");
                        return;
                    }

                    // The flag is set while holding the lock but cleared by the background task
                    // outside it; it guards against a second task being started before the first
                    // one finishes.
                    _acknowledgeInProgress = true;

                    Task.Run(() =>
                    {
                        try
                        {
                            AcknowledgeTask();
                        }
                        catch (Exception ex)
                        {
                            // A failing acknowledgement puts the feature back in fault with the
                            // wrapped exception.
                            SetInFault(ManagedException.CreateManagedException(ex));
                        }
                        finally
                        {
                            _acknowledgeInProgress = false;
                        }
                    });
                }
                finally
                {
                    Monitor.Exit(_lockAcknowledge);
                }
            }
            else
            {
                Trace.TraceInformation($"Acknowledged of feature {Feature} already in progress.");
            }
        }
        

        /// <summary>
        /// Virtual method to set the inherited instance in available state
        /// </summary>
        public virtual void SetAvailable()
        {

            _status = FeatureStatus.Available;
            _reasonInFault = null;

            // Available always reports ErrorCodes.NoError and an empty message.
            _featureChangeStatus?.Invoke(_feature, _status, ErrorCodes.NoError, string.Empty, _acknowledgeable, _level);
        }

        /// <summary>
        /// Entry point to change the status of Feature in fault and raise event to other classes Features manager and DAL
        /// </summary>
        /// <param name="exception">Exception that cause the feature in fault</param>
        public virtual void SetInFault(IManagedException exception)
        {
            _status = FeatureStatus.InFault;
            _reasonInFault = exception;
            // The event carries the acknowledgeable flag as it is at the time of the fault, so a
            // subclass must set it before calling this.
            _featureChangeStatus?.Invoke(_feature, _status, exception.Code, exception.Message, _acknowledgeable, _level);
        }

        /// <summary>
        /// Event triggered when one of the sates of devices change
        /// </summary>
        public event Action<Features, FeatureStatus, ErrorCodes, string, bool, FeatureLevel> FeatureChangeStatus
        {
            add { _featureChangeStatus += value; }
            remove { _featureChangeStatus -= value; }
        }
    }

}
