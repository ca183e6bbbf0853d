/*
 * Unlocks and opens a thermocycler lid, then asks the priority manager for the next request
 * action. A first handled block, under the UnlockThermocyler context, drives the pressure side: it
 * launches a cycle, stops regulation and unlocks the lid. A second block, under the
 * OpenThermocycler context, rejects a lid in the NotClosed state, has the robot open the lid and
 * checks for stop-all. It then marks the matching lid feature available if it was not.
 * Prerequisite requires an NCT id and a thermocycler id. It also requires the lid feature to be
 * available and the thermocycler to be the one booked for that NCT.
 */
using System.Diagnostics;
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
using Robotic;
using Robotic.Loading;
using Robotic.Robot;
using Robotic.Pressure;
using FeaturesManagement;

namespace Supervision.Management.WorkActions
{
   public class UnlockAndOpenThermocycler : WorkActionBase
   {
      public override WorkActionName Name { get; } = WorkActionName.UnlockAndOpenThermocycler;

      private IRobot _robot;
      private IPressure _pressure;
      private ILocationManager _locationManager;
      private IPriorityManager _priorityManager;
      private IFeaturesManager _featuresManager;

      public UnlockAndOpenThermocycler(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager,
                                          IEstimTimeManager estimTimeManager, IRobot robot, IPressure pressure, ILocationManager locationManager, IPriorityManager priorityManager,
                                          IFeaturesManager featuresManager)
         : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
      {
         _robot = robot;
         _pressure = pressure;
         _locationManager = locationManager;
         _priorityManager = priorityManager;
         _featuresManager = featuresManager;
      }

      public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
         Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
         double init = _estimTimeManager.TimeRef();

         // The order must carry a thermocycler id; .Value throws otherwise.
         ThermoID thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;

         // All three pressure calls share one handled block, so a failure in any of them is
         // reported under the UnlockThermocyler context.
         _errorManager.Handle(() =>
         {
            _pressure.LaunchCycle(thermocyclerId, 0, 0, 0, 0, 0, false);
            _pressure.StopRegulationThermocycler(thermocyclerId);
            // The unlock is blocking, so it has returned before the lid state is read in the next
            // block.
            _pressure.ThermocyclerLidLock(thermocyclerId, false, CallingMode.Blocking);
         }, new ErrorContext(ContextReference.UnlockThermocyler, manufacturingOrder));

         _errorManager.Handle(() =>
         {
            // Only NotClosed is rejected here; TC1 raises the TC1 error code, and any other
            // thermocycler id raises the TC2 one.
            if (_robot.GetLidState(thermocyclerId) == LidStatus.NotClosed)
            {
               // Coherence check : just before opening the lid, state must be coherent
               throw new ManagedException(thermocyclerId == ThermoID.TC1 ? ErrorCodes.TC1OpeningWithUnknownLidState :
                                                                                ErrorCodes.TC2OpeningWithUnknownLidState, $"Before opening the lid of {thermocyclerId}, its state is not closed");
            }
            // Blocking: the stop-all check below runs only after the open move has returned.
            _robot.MoveLid(thermocyclerId, LidRequest.Open, CallingMode.Blocking);

            // A pending stop-all raises an error before the lid feature can be marked available.
            if (_robot.IsStopped)
            {
               throw new ManagedException((ErrorCodes)StopControlError.StopAllIsRequested, "The Stop All is requested");
            }

            // Si ce n'est pas fait on track que le driver est répondant et que les services fonctionnent.
            if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2))
            {
               // TC1 maps to LidTC1 and any other id to LidTC2; Prerequisite reads this same
               // feature.
               _featuresManager.GetFeature(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2).SetAvailable();
            }
         }, new ErrorContext(ContextReference.OpenThermocycler, manufacturingOrder));

         EndExecuteManufacturingOrder(manufacturingOrder);
         _estimTimeManager.TraceWorkActionEnd($"{Name}", init, $"ThermocyclerId={thermocyclerId}");

         Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
         return ManufacturingOrderEndingState.Success;
      }

      /// <summary>
      /// Called at the end of ExecuteManufacturingOrder, after the lid has opened; recomputing the
      /// next request action is its only step.
      /// </summary>
      public override void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
         _priorityManager.DetermineNextRequestAction();
      }

      public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
      {
         long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

         if (nctId == null)
         {
            // By default, disable the step
            return false;
         }

         ThermoID? thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);

         if (thermocyclerId == null)
         {
            // By default, disable the step
            return false;
         }

         // A lid feature that is unavailable blocks the order; TC1 checks LidTC1, and any other id
         // checks LidTC2.
         if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2))
         {
            return false;
         }

         // For example, an NCT booked on TC2 with an order naming TC1 gives false, and an NCT with
         // no booked thermocycler gives null and false.
         ThermoID? NctThermocyclerId = _locationManager.GetBookedThermocyclerByNct(nctId.Value);

         // Si MO_UnlockAndOpenThermocycler est associé a NctId X alors il faudrait vérifier également que c'est la bonne serrure qui est bookée
         return (NctThermocyclerId != null && NctThermocyclerId == thermocyclerId);
      }
   }
}
