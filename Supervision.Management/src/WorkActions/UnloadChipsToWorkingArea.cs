/*
 * Starts unloading a thermocycler's chips by requesting a single StartUnloadChip order for the
 * first chip linked to it. It returns Failed without requesting anything when the thermocycler
 * holds no chips. Otherwise it traces the action's duration with all the chip barcodes joined into
 * one string and returns Success.
 */
using System;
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
using Robotic;
using Robotic.Loading;
using Supervision.Management.RequestAction;

namespace Supervision.Management.WorkActions
{
   public class UnloadChipsToWorkingArea : WorkActionBase
   {
      public override WorkActionName Name { get; } = WorkActionName.UnloadChipsToWorkingArea;

      private IManufacturingOrderGenerator _manufacturingOrderGenerator;
      private ILocationManager _locationManager;

      public UnloadChipsToWorkingArea(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager,
                                      IEstimTimeManager estimTimeManager, IManufacturingOrderGenerator manufacturingOrderGenerator, ILocationManager locationManager)
         : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
      {
         _manufacturingOrderGenerator = manufacturingOrderGenerator;
         _locationManager = locationManager;
      }

      public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
      {
         Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));

         double init = _estimTimeManager.TimeRef();
         // The order must carry a thermocycler id; .Value throws otherwise.
         ThermoID thermocyclerID = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;
         // Select is deferred: Count(), ToList() and the foreach below each enumerate the returned
         // sequence again and re-run the projection.
         IEnumerable<string> chipsBarCode = _locationManager.GetChipsByThermocycler(thermocyclerID).Select(c => c.BarCode);

         // An empty thermocycler ends with Failed before any order is requested and before the
         // end-of-action trace is written.
         if (chipsBarCode.Count() == 0)
         {
            return ManufacturingOrderEndingState.Failed;
         }

         // Un chip puisque plusieurs (maxi 4) Chips dans le thermocycleur : on prend le premier

         new StartUnloadChip(_manufacturingOrderGenerator).Request(thermocyclerID, chipsBarCode.ToList()[0], manufacturingOrder);

         // Joins barcodes with '+', adding the separator before every barcode except the first;
         // for example, A, B and C give "A+B+C".
         string chipsBarCodeString = "";
         foreach (string chipBarCode in chipsBarCode)
         {
            if (chipsBarCodeString != "")
            {
               chipsBarCodeString += '+';
            }

            chipsBarCodeString += chipBarCode;
         }
         _estimTimeManager.TraceWorkActionEnd($"{Name}", init, $"ThermocyclerId={thermocyclerID}", $"Chips=" + chipsBarCodeString);

         Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
         return ManufacturingOrderEndingState.Success;
      }
   }
}
