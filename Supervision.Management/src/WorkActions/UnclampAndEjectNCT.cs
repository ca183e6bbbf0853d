/*
 * Ejects an NCT that sits at the loader's insert position: it is unclamped, the fork moves back,
 * and the NCT is carried outside. ExecuteManufacturingOrder reads the NCT id from the order data
 * and asks the location manager for that NCT. It refuses an NCT that is missing or not at
 * InsertPosition, then looks up the NCT's stage slot. Both loader moves run inside the error
 * manager's handler under a MoveNct context. A time reference taken at the start lets the estimate
 * manager trace how long the action took.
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
using Supervision.Management;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using Robotic;
using Robotic.Loading;
using Robotic.Robot;
using Robotic.Pressure;

namespace Supervision.Management.WorkActions
{
   public class UnclampAndEjectNCT : WorkActionBase
   {
      public override WorkActionName Name { get; } = WorkActionName.UnclampAndEjectNCT;

      private ILocationManager _locationManager;
      private ILoading _loading;

      public UnclampAndEjectNCT(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager,
                                  IEstimTimeManager estimTimeManager, ILocationManager locationManager, ILoading loading)
         : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
      {
         _locationManager = locationManager;
         _loading = loading;
      }

      public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
         Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));

         double init = _estimTimeManager.TimeRef();

         // The order must carry an NCT id: .Value on a null id throws InvalidOperationException
         // before the existence check below is reached.
         long? NctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
         INctDal nct = _locationManager.GetNct(NctId.Value);
         if (nct == null)
         {
            throw new ManagedException($"{NctId} doesn't exists !");
         }

         // Only an NCT at InsertPosition can be ejected; any other loader location aborts with a
         // ManagedException that names where the NCT actually is.
         if (nct.LoaderLocationId != (LoaderLocation.InsertPosition))
         {
            {
               throw new ManagedException($"{NctId} at {nct.LoaderLocationId} instead of {LoaderLocation.InsertPosition}");
            }
         }

         // SlotDest is the slot booked for this NCT's stage; both loader calls use it and it is
         // released once the NCT is outside.
         LoaderLocation SlotDest = _locationManager.GetNctStageLoader(nct.Id);

         // Both calls are blocking, so the move outside only starts after the unclamp and fork
         // retreat have returned.
         _errorManager.Handle(() =>
         {
            _loading.UnclampNctAndMoveForkBack(CallingMode.Blocking, SlotDest, true);
            // The location update to ReturnToUserPosition and the slot release are handed to the
            // move as a callback, so MoveNctFromInsertToOutside decides when they run.
            _loading.MoveNctFromInsertToOutside(SlotDest, CallingMode.Blocking, true, () =>
            {
               _locationManager.UpdateMoveNct(nct.Id, LoaderLocation.ReturnToUserPosition);
               _locationManager.ReleaseBookedSlot(SlotDest);
            });
         }, new ErrorContext(ContextReference.MoveNct, manufacturingOrder));

         _estimTimeManager.TraceWorkActionEnd($"{Name}", init, $"NctId={NctId}");

         Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
         return ManufacturingOrderEndingState.Success;
      }
   }
}
