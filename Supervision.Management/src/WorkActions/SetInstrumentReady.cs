/*
 * Marks the instrument ready at the end of initialization, but only after checks pass: no feature
 * in fault, no NCT loaded in the working area, every chip on board back in the loader, nothing
 * still booked, and all robotic modules ready. A failed check throws a ManagedException with
 * PrerequisitesAtTheEndOfInitialization. Before the exception is rethrown, the Instrument feature
 * is put in fault unless some feature already is. The checks and the Ready call run inside the
 * error manager under the InitMachine context; the method then traces its duration and returns
 * Success.
 */
using System.Diagnostics;

using CommonData;
using CommonData.Interfaces;

using CommonException;
using CommonException.Data;

using DalFacade.Library;
using DalFacade.Library.Interfaces;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;

using FeaturesManagement;

using Robotic;

using Supervision.Management.ETA;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;

namespace Supervision.Management.WorkActions
{
  /// <summary>
  /// SetInstrumentReady is a manufacturing order
  /// </summary>
  public class SetInstrumentReady : WorkActionBase
  {
    #region Fields
    private IGlobalInstrument _globalInstrument;
    private readonly IFeaturesManager _features;
    private readonly ILocationManager _locationManager;
    private readonly ISupervisionCore _supervisionCore;
    #endregion

    #region Properties
    /// <summary>
    /// Name of the ManufacturingOrder  
    /// </summary>
    public override CommonDataEnumTypes.WorkActionName Name { get; } = CommonDataEnumTypes.WorkActionName.SetInstrumentReady;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="errorManager"></param>
    /// <param name="dalSupervisionFacade"></param>
    /// <param name="manufacturingOrderDatasManager"></param>
    /// <param name="estimTimeManager"></param>
    /// <param name="locationManager"></param>
    /// <param name="globalInstrument"></param>
    /// <param name="supervisionCore"></param>
    /// <param name="features"></param>
    public SetInstrumentReady(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimTimeManager, ILocationManager locationManager, IGlobalInstrument globalInstrument, ISupervisionCore supervisionCore, IFeaturesManager features) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
    {
      _globalInstrument = globalInstrument;
      _features = features;
      _locationManager = locationManager;
      _supervisionCore = supervisionCore;
    }
    #endregion

    #region Methods    
     /// <summary>
     /// Checks run in order and stop at the first failure, so the message names only the first
     /// unmet condition.
     /// </summary>
     private void CheckPrerequisitesBeforeSetInstrumentReady()
     {
      try
      {
        if (_features.GetFeatures().Exists(f => f.Status == CommonDataEnumTypes.FeatureStatus.InFault))
        {
          throw new ManagedException(ErrorCodes.PrerequisitesAtTheEndOfInitialization, string.Format("Prerequisites at the end of initialization are not met - {0}", "Features in fault"));
        }
        if (_dalSupervisionFacade.GetNctLoaded().Exists(n => n.LoaderLocationId == CommonDataEnumTypes.LoaderLocation.WorkingArea))
        {
          throw new ManagedException(ErrorCodes.PrerequisitesAtTheEndOfInitialization, string.Format("Prerequisites at the end of initialization are not met - {0}", "Chip plate is on Working area"));
        }
        if (_dalSupervisionFacade.GetChipsOnBoard().Exists(c => c.CurrentLocation != CommonDataEnumTypes.RoboticLocation.Loader))
        {
          throw new ManagedException(ErrorCodes.PrerequisitesAtTheEndOfInitialization, string.Format("Prerequisites at the end of initialization are not met - {0}", "Chips are not all in the lift"));
        }
        if(_locationManager.IsSomethingBookedDuringInitialization())
        {
          throw new ManagedException(ErrorCodes.PrerequisitesAtTheEndOfInitialization, string.Format("Prerequisites at the end of initialization are not met - {0}", "Something is still booked"));
        }
        if (!_globalInstrument.AreAllModulesReady())
        {
          throw new ManagedException(ErrorCodes.PrerequisitesAtTheEndOfInitialization, string.Format("Prerequisites at the end of initialization are not met - {0}", "At least one module robotic is not ready"));
        }
      }
      catch (ManagedException ex)
      {
        // No second fault is set when a feature is already in fault, which is always the case when
        // the first check is the one that failed.
        if(!_features.GetFeatures().Exists(f => f.Status == CommonDataEnumTypes.FeatureStatus.InFault))
        {
          _features.SetFeatureInFault(ex, CommonDataEnumTypes.Features.Instrument);
        }
        // The exception goes on to the error manager in ExecuteManufacturingOrder.
        throw ex;
      }
    }

    /// <summary>
    /// Check the initialization prerequisites and set the instrument ready
    /// </summary>
    /// <param name="manufacturingOrder"></param>
    /// <returns></returns>
    public override CommonDataEnumTypes.ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
      Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
      // Reference time passed to TraceWorkActionEnd to trace the action's duration.
      double time = EstimTimeManager.TimeRef();

      _errorManager.Handle(() =>
                {
                  CheckPrerequisitesBeforeSetInstrumentReady();
                  // Ready is reached only when no check has thrown.
                  _globalInstrument.Ready();
                },
                new ErrorContext(ContextReference.InitMachine, manufacturingOrder));

      // Traced after the error-managed block returns, whatever the error manager did with a
      // failure.
      EstimTimeManager.TraceWorkActionEnd($"{Name}", time);

      Trace.TraceInformation($"Execute {Name}", $"return={CommonDataEnumTypes.ManufacturingOrderEndingState.Success}");
      return CommonDataEnumTypes.ManufacturingOrderEndingState.Success;
    } 
    #endregion
  }
}
