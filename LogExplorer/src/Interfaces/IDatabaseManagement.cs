using System.Collections.Generic;
using System.Data;
using LogExplorer.Adapters;

namespace LogExplorer.Interfaces
{
    /// <summary>
    /// One open SQLite file at a time: a supervision database or a log database.
    /// </summary>
    internal interface IDatabaseManagement
    {
        /// <summary>
        /// Path of the open file; null when none is open.
        /// </summary>
        string FileName { get; }
        bool Opened { get; }
        void Open(string fileName);
        void Close();
        void Fill(string sql, DataSet dataSet);
        void ExportToCsv(DataSet dataSet, string fileName);
        void ExportToCsv(List<ManufacturingOrderAdapter> manufacturingOrders, string fileName);
    }
}
