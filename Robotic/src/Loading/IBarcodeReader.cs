/*
 * A barcode reader sub-module that reads barcodes into a list of strings, sets up its readers and
 * checks a single barcode. It uses a board driver and a Func<bool> that reports whether the parent
 * module is simulated.
 */
using System;
using System.Collections.Generic;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using CommonDataEnumTypes;
using CommonException.Data;

namespace Robotic.Loading
{
    public interface IBarcodeReader : ISubModule
    {
        //interface
        IBoardDriver BarcodeReaderBoardDriver { get; set; }

        Func<bool> IsParentModuleSimulated { get; set; }

        // Barcode reading method
        List<string> ReadBarcodes();
        void SetupBCReaders();
        void CheckBarcode(string barcode);

        //General method
        void LoadParameters();
    }
}
