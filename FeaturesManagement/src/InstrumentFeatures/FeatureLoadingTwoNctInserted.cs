/*
 * Feature for two chip plates inserted together, tracking a process step beside its status. A
 * fault sets the step to WaitAcknowledgement and availability resets it to noProblem, each after
 * the base call; SetStepComeBackToLiftInProgress moves it to NctComeBackToLift. Acknowledging
 * changes no status here: it raises OnAcknowledgeTwoNctInsertedAtSameTime and leaves the reaction
 * to subscribers.
 */
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException;
using System;

namespace FeaturesManagement.InstrumentFeatures
{

    public interface IFeatureLoadingTwoNctInserted : IFeature
    {
        event System.Action? OnAcknowledgeTwoNctInsertedAtSameTime;
        void SetStepComeBackToLiftInProgress();
        bool IsFeatureWaitAcknowledgement();
    }

    /// <summary>
    /// Feature for scenario of loading two NCTs inserted at the same time
    /// </summary>
    public class FeatureLoadingTwoNctInserted : FeatureBase, IFeatureLoadingTwoNctInserted
    {

        /// <summary>
        /// Holds the enum's default value until the first SetAvailable or SetInFault.
        /// </summary>
        private CommonData.EnumTypes.LoadingTwoNctInsertProcessSteps _step;

        public event Action? OnAcknowledgeTwoNctInsertedAtSameTime;

        public FeatureLoadingTwoNctInserted() : base(Features.LoadingTwoChipPlatesInserted)
        {
        }

        public override void SetAvailable()
        {
            base.SetAvailable();
            _step = LoadingTwoNctInsertProcessSteps.noProblem;
        }

        public override void SetInFault(IManagedException ex)
        {
            base.SetInFault(ex);
            _step = LoadingTwoNctInsertProcessSteps.WaitAcknowledgement;
        }

        private void AcknowledgeTwoNctInsertedAtSameTime() 
        { 
            // With no subscriber attached, acknowledging has no effect.
            OnAcknowledgeTwoNctInsertedAtSameTime?.Invoke();
        }

        protected override void AcknowledgeTask()
        {
            AcknowledgeTwoNctInsertedAtSameTime();
        }

        public void SetStepComeBackToLiftInProgress() 
        {
            _step = LoadingTwoNctInsertProcessSteps.NctComeBackToLift;
        }

        /// <summary>
        /// Returns false once the step has moved to NctComeBackToLift, even though the status may
        /// still be in fault.
        /// </summary>
        public bool IsFeatureWaitAcknowledgement() 
        {
            return _step == LoadingTwoNctInsertProcessSteps.WaitAcknowledgement;
        }
    }
}
