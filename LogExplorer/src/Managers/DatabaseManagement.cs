/*
 * Wraps one SQLite connection. Open first closes any earlier connection, then builds a connection
 * string whose journal mode depends on the file name. Fill runs a SQL query through that
 * connection into a DataSet. The two ExportToCsv overloads write semicolon-separated text: one
 * from the first table of a DataSet, the other from a list of manufacturing order adapters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using LogExplorer.Adapters;
using LogExplorer.Interfaces;

namespace LogExplorer.Managers
{
    internal class DatabaseManagement : IDatabaseManagement
    {
        private SQLiteConnection _sqLiteConnection;
        private string _fileName;

        /// <summary>
        /// Calls Close so the connection is disposed even when the object is collected without an
        /// explicit Close.
        /// </summary>
        ~DatabaseManagement()
        {
            Close();
        }

        public string FileName => _fileName;

        public bool Opened => _sqLiteConnection != null;

        public void Open(string fileName)
        {
            Close();

            SQLiteJournalModeEnum journalMode = SQLiteJournalModeEnum.Off;
            // The check is case-sensitive and matches anywhere in the path, so "C:\Logs\a.db" uses
            // write-ahead logging while other files run with no journal.
            if (fileName.Contains("Logs"))
                 journalMode = SQLiteJournalModeEnum.Wal;

            string connectionString = new SQLiteConnectionStringBuilder()
            {
                DataSource = fileName,
                JournalMode = journalMode,
                SyncMode = SynchronizationModes.Off,
                PageSize = 4096,
                CacheSize = 5000,
                Version = 3
            }.ToString();

            _fileName = fileName;
            _sqLiteConnection = new SQLiteConnection(connectionString);
            _sqLiteConnection.Open();
        }

        public void Close()
        {
            _fileName = null;
            _sqLiteConnection?.Dispose();
            _sqLiteConnection = null;
        }

        public void Fill(string sql, DataSet dataSet)
        {
            // Clearing first stops tables from an earlier query from staying beside the new
            // result.
            dataSet.Tables.Clear();
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, _sqLiteConnection);
            adapter.Fill(dataSet);
            adapter.Dispose();
        }

        public void ExportToCsv(DataSet dataSet, string fileName)
        {
            DataTable dataTable = dataSet.Tables[0];
            StreamWriter fw = new StreamWriter(fileName);
            // Column 0 is skipped in both the header and the rows; with four columns, columns 1 to
            // 3 are written joined by two semicolons.
            for (int i=1; i < dataTable.Columns.Count; ++i)
            {
                fw.Write(dataTable.Columns[i]);
                if (i < dataTable.Columns.Count - 1)
                {
                    fw.Write(";");
                }
            }

            fw.Write(fw.NewLine);
            foreach (DataRow dataRow in dataTable.Rows)
            {
                for (int i = 1; i < dataTable.Columns.Count; ++i)
                {
                    // A DBNull cell writes nothing, which leaves an empty field between
                    // separators.
                    if (!Convert.IsDBNull(dataRow[i]))
                    {
                        // Line breaks become spaces so each row stays on one output line.
                        string value = dataRow[i].ToString()?.Replace('\n', ' ')?.Replace('\r', ' ');
                        if (value != null && value.Contains(';'))
                        {
                            value = "\"" + value + "\"";
                        }
                        fw.Write(value);
                    }

                    if (i < dataTable.Columns.Count - 1)
                    {
                        fw.Write(";");
                    }
                }
                fw.Write(fw.NewLine);
            }

            fw.Close();
        }

        public void ExportToCsv(List<ManufacturingOrderAdapter> manufacturingOrders, string fileName)
        {
            StreamWriter fw = new StreamWriter(fileName);
            fw.WriteLine("Id;Step;Priority;Code;Status;CreationDate;StartDate;EndDate;Duration");
            foreach (ManufacturingOrderAdapter manufacturingOrder in manufacturingOrders)
            {
                // Each date and Duration is written as a time of day with milliseconds only, so
                // the calendar date is not written.
                fw.WriteLine($"{manufacturingOrder.Id};{manufacturingOrder.Step};{manufacturingOrder.Priority};{manufacturingOrder.Code};{manufacturingOrder.Status};{manufacturingOrder.CreationDate:HH:mm:ss.fff};{manufacturingOrder.StartDate:HH:mm:ss.fff};{manufacturingOrder.EndDate:HH:mm:ss.fff};{manufacturingOrder.Duration:HH:mm:ss.fff}");
            }

            fw.Close();
        }
    }
}
