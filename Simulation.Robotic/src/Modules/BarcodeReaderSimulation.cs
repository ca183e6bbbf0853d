/*
 * Wraps a real barcode reader and forwards setup, checking and parameter loading to it, while
 * ReadBarcodes may instead take barcodes sent through a user-action object. The constructor
 * subscribes to that object's SimuSendBarcode event, and the finalizer unsubscribes from it. The
 * event handler stores the received list and raises a flag. GetBCSimuFromUserInteraction clears
 * that flag, asks for barcodes, then waits on the flag. The simulated list always starts as three
 * empty strings, and each slot is validated through CheckBarcode.
 */
using Robotic;
using Robotic.BoardCommunication;
using Simulation.Base;
using Simulation.Base.Interfaces;
using Simulation.Base.SimulationSharedObjects;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Simulation.Robotic.Modules
{
    public class BarcodeReaderSimulation : SimulationDecoratorBase, global::Robotic.Loading.IBarcodeReader, global::Robotic.ISubModule
    {
        private global::Robotic.Loading.IBarcodeReader _barcodeReader = null!;
        private ISimulationNctInsertRetrieveUserActions _simulationNctInsertRetrieveUserActions = null!;
        /// <summary>
        /// Holds the latest simulated barcodes, three slots once initialised; replaced wholesale by
        /// each SimuSendBarcode event.
        /// </summary>
        private List<string> _bcListSimu = null!;
        /// <summary>
        /// Set by the event handler and polled by GetBCSimuFromUserInteraction; the two run on
        /// different threads.
        /// </summary>
        private bool _barcodeReceived = false;

        /// <summary>
        /// Accessor to the Board Driver
        /// </summary>
        public IBoardDriver BarcodeReaderBoardDriver
        {
            get => _barcodeReader.BarcodeReaderBoardDriver;
            set => _barcodeReader.BarcodeReaderBoardDriver = value;
        }

        /// <summary>
        /// Accessor to the parent module
        /// </summary>
        public IModuleBase Module
        {
            get => _barcodeReader.Module;
            set => _barcodeReader.Module = value;
        }


        public Func<bool> IsParentModuleSimulated
        {
            get
            {
                if (_barcodeReader != null)
                {
                    return _barcodeReader.IsParentModuleSimulated;
                }
                else
                {
                    // With no wrapped reader, the parent module is reported as not simulated.
                    return () => { return false; };
                }
            }
            set => _barcodeReader.IsParentModuleSimulated = value;
        }

        /// <summary>
        /// Constructor by Injection
        /// </summary>
        /// <param name="barcodeReader">The other the simulation is added arround</param>
        /// <param name="invoker">Invoker to simulate</param>
        /// <param name="simulationNctInsertRetrieveUserActions">Read barcodes or insert NCT</param>
        public BarcodeReaderSimulation(
            global::Robotic.Loading.IBarcodeReader barcodeReader,
            ISimulationInvoker invoker,
            ISimulationNctInsertRetrieveUserActions simulationNctInsertRetrieveUserActions) : base(invoker)
        {
            _barcodeReader = barcodeReader;
            _simulationNctInsertRetrieveUserActions = simulationNctInsertRetrieveUserActions;
            _bcListSimu = new List<string>();
            _barcodeReceived = false;
            // Pre-fills three empty slots so index access works before any simulated barcode has
            // arrived.
            EmptyBcListSimu();
            if (_simulationNctInsertRetrieveUserActions != null)
                _simulationNctInsertRetrieveUserActions.SimuSendBarcode += OnSimuReceiveBarcode;
        }

        /// <summary>
        /// Detaches the handler so the user-action object no longer calls into this instance.
        /// </summary>
        ~BarcodeReaderSimulation()
        {
            if (_simulationNctInsertRetrieveUserActions != null)
                _simulationNctInsertRetrieveUserActions.SimuSendBarcode -= OnSimuReceiveBarcode;
        }

        /// <summary>
        /// Methods to setup the barcode readers
        /// </summary>
        public void SetupBCReaders()
        {
            _barcodeReader.SetupBCReaders();
        }

        /// <summary>
        /// Method to read barcodes
        /// </summary>
        /// <returns>List of read barcodes</returns>
        public List<string> ReadBarcodes()
        {
            return SimulateMethod<List<string>>(
                defaultMethod: () =>
                {
                    return _barcodeReader.ReadBarcodes();
                },

                factoryDefenseReference: (SimulationReference.FACTORY_DEFENSE, () =>
                {
                    System.Diagnostics.Trace.TraceInformation("User Interaction Simulated Method ReadBarcodes");
                    return GetBCSimuFromUserInteraction();
                }),

                customSimulation: (SimulationReference.CustomSimulation, () =>
                {
                    // Mixed mode: slot 0 comes from the real reader, while slots 1 and 2 come from
                    // the user. Both lists must hold at least three entries.
                    System.Diagnostics.Trace.TraceInformation("Custom simulation Simulated Method ReadBarcodes", "CB1 read by Reader, CB2 & CB3 simulated");
                    List<string> result = _barcodeReader.ReadBarcodes();
                    List<string> _ = GetBCSimuFromUserInteraction();
                    result[1] = _[1];
                    result[2] = _[2];
                    return result;
                }));
        }

        public void CheckBarcode(string barcode)
        {
            _barcodeReader.CheckBarcode(barcode);
        }

        /// <summary>
        /// Method to initialize parameters
        /// </summary>
        public void LoadParameters()
        {
            _barcodeReader.LoadParameters();
        }


        private void OnSimuReceiveBarcode(List<string> barcodes)
        {
            // The event's list instance is kept as is, so the nulling done later writes into that
            // same list.
            _bcListSimu = barcodes;
            _barcodeReceived = true;
        }

        private List<string> GetBCSimuFromUserInteraction()
        {
            // Cleared before the request so that a barcode from an earlier event is not taken as
            // this answer.
            _barcodeReceived = false;
            // A refused request yields three empty strings at once, without waiting.
            if (!_simulationNctInsertRetrieveUserActions.RequestBarcodes())
            {
                EmptyBcListSimu();
                return _bcListSimu;
            }

            // Polls every 100 ms with no timeout, so the calling thread waits until the handler
            // sets the flag.
            while (!_barcodeReceived) { Thread.Sleep(100); }
            for (int index = 0; index < 3; index++)
            {
                try
                {
                    // Any exception from the real CheckBarcode turns that slot into null. Invalid
                    // barcodes therefore come back as null, and unrequested ones as an empty
                    // string.
                    CheckBarcode(_bcListSimu[index]);
                }
                catch
                {
                    _bcListSimu[index] = null!;
                }
            }
            return _bcListSimu;
        }

        private void EmptyBcListSimu()
        {
            _bcListSimu.Clear();
            _bcListSimu.Add(String.Empty);
            _bcListSimu.Add(String.Empty);
            _bcListSimu.Add(String.Empty);
        }
    }
}
