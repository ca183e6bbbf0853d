/*
 * Brings the loader fork back home while an NCT is at the insert position, without carrying the
 * NCT out. The order's NCT id is checked the same way as for ejection: the NCT must exist and be
 * at InsertPosition. Then, under the error manager with a MoveNct context, the loader is told the
 * inserted NCT was removed. The NCT's booked stage slot is freed, and the NCT is unclamped as the
 * fork moves back. No new NCT location is written here; only the slot booking changes.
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

namespace Supervision.Management.WorkActions
{
   public class UnclampNCTToMoveForkBackHome : WorkActionBase
   {
      public override WorkActionName Name { get; } = WorkActionName.UnclampNCTToMoveForkBackHome;

      private ILocationManager _locationManager;
      private ILoading _loading;

      public UnclampNCTToMoveForkBackHome(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager,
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

         // The order must carry an NCT id; a null id throws on .Value before the null check on the
         // NCT runs.
         long? NctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
         INctDal nct = _locationManager.GetNct(NctId.Value);
         if (nct == null)
         {
            throw new ManagedException($"{NctId} doesn't exists !");
         }

         // Any loader location other than InsertPosition aborts with a ManagedException that names
         // the actual location.
         if (nct.LoaderLocationId != (LoaderLocation.InsertPosition))
         {
            {
               throw new ManagedException($"{NctId} at {nct.LoaderLocationId} instead of {LoaderLocation.InsertPosition}");
            }
         }

         LoaderLocation SlotDest = _locationManager.GetNctStageLoader(nct.Id);

         // The loader notification and the slot release come before the blocking unclamp, so the
         // slot is already released if the unclamp fails.
         _errorManager.Handle(() =>
         {
            _loading.InsertedNctRemoved();
            _locationManager.ReleaseBookedSlot(SlotDest);
            _loading.UnclampNctAndMoveForkBack(CallingMode.Blocking, SlotDest, true);
         }, new ErrorContext(ContextReference.MoveNct, manufacturingOrder));

         _estimTimeManager.TraceWorkActionEnd($"{Name}", init, $"NctId={NctId}");

         Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
         return ManufacturingOrderEndingState.Success;
      }
   }
}
