/*
 * Configures the barcode readers on a board, then reads and checks up to three barcodes from it.
 * SetupBCReaders loads a JSON list of setup strings and sends each one to the board. ReadBarcodes
 * activates the readers, waits for the delay that LoadParameters reads, fetches the results and
 * passes each one through CheckBarcode's length, product-code and check-key tests.
 * BarcodeReaderBoardDriver must be assigned before either board call. LoadParameters must run
 * before reading, or the wait is zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text.Json;
using Parameters.Interface;
using CommonData.Managers.EnvironmentHelpers;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using CommonException.Data;
using CommonException;

namespace Robotic.Loading
{
    public class BarcodeReader : IBarcodeReader, ISubModule
    {
        IBoardDriver _barcodeBoardDriver;
        IParametersManager _parametersManager;
        uint _readingDelay;
        ILoading _module;
        /// <summary>
        /// Starts empty and is filled from the settings file; a zero-byte file leaves it as it was.
        /// </summary>
        List<BCReaderSetupCommand> _BCReaderSetupCommandList;

        public IBoardDriver BarcodeReaderBoardDriver
        {
            get { return _barcodeBoardDriver; }
            set { _barcodeBoardDriver = value; }
        }

        public IModuleBase Module
        {
            get { return _module; }
            // Hard cast: a module that is not an ILoading throws InvalidCastException here.
            set { _module = (ILoading)value; }
        }

        void LoadBarcodeSettingsFromFile()
        {
            string filepath = Path.Combine(EnvironmentManager.QX700InstrumentControllerServiceFolder.FullName, "BarcodeSettings.json");

            if (!File.Exists(filepath))
            {
                throw new FileNotFoundException(@$"Barcode Readers settings file '{filepath}' not found!");
            }

            var json = File.ReadAllBytes(filepath);
            // A zero-byte file is accepted, and SetupBCReaders then sends nothing unless an
            // earlier load filled the list.
            if (json.Length == 0)
            { 
                return; 
            }

            try
            {
                _BCReaderSetupCommandList = JsonSerializer.Deserialize<List<BCReaderSetupCommand>>(json);
            }
            catch (Exception ex)
            {
                throw new ManagedException(@$"Invalid Barcode Readers settings file '{filepath}'{Environment.NewLine}{ex.Message}");

            }
        }
        /// <inheritdoc/>
        public Func<bool> IsParentModuleSimulated { get; set; } = () => false;

        public BarcodeReader(IParametersManager parametersManager)
        {
            _parametersManager = parametersManager;
            _BCReaderSetupCommandList = new List<BCReaderSetupCommand>();
        }

        public void LoadParameters()
        {
            // Read as a 16-bit value, so the delay is at most 65535 ms; ReadBarcodes waits this
            // long between activation and reading.
            _readingDelay = _parametersManager.GetParameter("Loading.Barcodes.ReadingDelay").GetValue().GetUInt16();
        }

        public void SetupBCReaders()
        {
            BData_B_WriteStringToBarcode cmd = new BData_B_WriteStringToBarcode();
            LoadBarcodeSettingsFromFile();
            // One command object is reused and always addressed to barcode index 0; only its
            // string changes, and the strings go out in file order.
            cmd.sBarcodeIdx = 0;
            foreach (BCReaderSetupCommand command in _BCReaderSetupCommandList)
            {
                cmd.sStrToWrite = command.Command;
                BarcodeReaderBoardDriver.ExecuteBoardCommand(cmd);
            }
        }

        public List<string> ReadBarcodes()
        {
            const int numberOfBarcodeReaders = 3;

            BData_c_WriteBarcodeActivation activationCmd = new BData_c_WriteBarcodeActivation();
            BData_C_ReadBarcodes readCmd = new BData_C_ReadBarcodes();
            // Pre-sized to three, so each slot index matches its reader index.
            List<string> barcodeList = new List<string> { null, null, null};
            BarcodeReaderBoardDriver.ExecuteBoardCommand(activationCmd);
            // Gives the readers time to scan before the board is asked for results.
            Thread.Sleep((int)_readingDelay);
            BarcodeReaderBoardDriver.ExecuteBoardCommand(readCmd);

            for (int readerIndex = 0; readerIndex < numberOfBarcodeReaders; readerIndex ++)
            {
                try
                {
                    this.CheckBarcode(readCmd.rBarCode[readerIndex]);                    
                    barcodeList[readerIndex] = readCmd.rBarCode[readerIndex];
                }
                catch (Exception)
                {
                    // Any failure for one reader nulls only that slot, whether it is a rejected
                    // code, a null entry or an rBarCode array shorter than three; an empty string
                    // passes CheckBarcode and is kept as empty.
                    barcodeList[readerIndex] = null; 
                }
            }
            return barcodeList;
        }

        public void CheckBarcode(string barcode)
        {
            // An empty string means nothing was read and is accepted rather than rejected.
            if (barcode == "")
            {
                return;
            }
            int expectedLength = 14;
            if (barcode.Length != expectedLength)
            {
                throw new ManagedException(ErrorCodes.NotValidBarcodeRead,
                    $"Barcode invalid length: read {barcode.Length} instead of {expectedLength}!");
            }
                      
            // Fixed layout: 2-character product code, 4-digit expiration date, 6-digit chip
            // number, 2-digit key.
            string productCodeStr = barcode.Substring(0, 2);
            string expDateStr = barcode.Substring(2, 4);
            string chipNumberStr = barcode.Substring(6, 6);
            string keyStr = barcode.Substring(12, 2);
       
            long productCode = productCodeStr switch
            {
                "RD" => 3,
                "RR" => 5,
                "RX" => 7,
                _ => throw new ManagedException(ErrorCodes.NotValidBarcodeRead, "Barcode invalid product code: " + productCodeStr)
            };

            if(!long.TryParse(expDateStr, out long expirationDate)) throw new ManagedException(ErrorCodes.NotValidBarcodeRead, "Barcode invalid expiration date: " + expDateStr);  
            if(!long.TryParse(chipNumberStr, out long chipNumber)) throw new ManagedException(ErrorCodes.NotValidBarcodeRead, "Barcode invalid chip number: " + chipNumberStr);  
            if(!long.TryParse(keyStr, out long key)) throw new ManagedException(ErrorCodes.NotValidBarcodeRead, "Barcode invalid key: " + keyStr);

            // Gives a value from 1 to 97. For RD122500000184: 3 + 47*1225 + 53*1 = 57631, 57631 %
            // 97 = 13, and 97 - 13 = 84 matches the key. A remainder of 0 gives 97, so a key of 00
            // never matches.
            long computedKey = (97 - ((productCode + 47 * expirationDate + 53 * chipNumber) % 97));
            if (key != computedKey)
            {
                throw new ManagedException(ErrorCodes.NotValidBarcodeRead,
                    $"Barcode invalid computed key: computed {computedKey} but expected is {key}");
            }
        }            
   }
}
