/*
 * Holds the four services that every work action uses and gives default behaviour that derived
 * actions override. By default ExecuteManufacturingOrder returns Failed, Prerequisite returns true
 * and EndExecuteManufacturingOrder does nothing. The constructor also writes its estimate manager
 * to the static ETAManager.EstimTimeManager, so each action constructed overwrites that shared
 * value.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;
using ErrorManager.Core.Handler;
using DalFacade.Library.Interfaces;
using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace Supervision.Management.WorkActions
{
   public abstract class WorkActionBase : IWorkAction
   {
      /// <summary>
      /// Derived actions override Name with a fixed value; here it stays at the enum's default.
      /// </summary>
      public virtual WorkActionName Name { get; }

      protected IErrorManager _errorManager;
      protected IDalSupervisionFacade _dalSupervisionFacade;
      protected IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
      protected IEstimTimeManager _estimTimeManager;

      protected WorkActionBase(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimTimeManager)
      {
         _errorManager = errorManager;
         _dalSupervisionFacade = dalSupervisionFacade;
         _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
         _estimTimeManager = estimTimeManager;
         // Static and shared: the last work action constructed decides which estimate manager
         // ETAManager uses.
         ETAManager.EstimTimeManager = estimTimeManager;
      }

      /// <summary>
      /// An action that does not override this reports Failed without doing anything.
      /// </summary>
      public virtual ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
         return ManufacturingOrderEndingState.Failed;
      }

      /// <summary>
      /// Check if work action has the prerequisite for execution
      /// </summary>
      /// <param name="manufacturingOrder"></param>
      /// <returns>Prerequisite check result</returns>
      public virtual bool Prerequisite(IManufacturingOrder manufacturingOrder)
      {
         return true;
      }

      public virtual void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
      }

      public int WaitingDuration { get; set; }
   }
}
