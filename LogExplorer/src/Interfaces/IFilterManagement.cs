using System.Collections.Generic;
using System.IO;

namespace LogExplorer.Interfaces
{
    /// <summary>
    /// The log filters: one text per registered name, turned into an SQL condition by Refresh.
    /// </summary>
    internal interface IFilterManagement
    {
        Dictionary<string, string> Filters { get; }
        /// <summary>
        /// The condition built by the last Refresh, without the WHERE keyword; empty when no
        /// filter is set.
        /// </summary>
        string Filter { get; }
        void Register(string name);
        void ClearAll();
        void ClearFilters();
        void FillFilters(string sqlQuery);
        bool Update(string name, string text);
        void Refresh();
        void Load(BinaryReader binaryReader);
        void Save(BinaryWriter binaryWriter);
    }
}
