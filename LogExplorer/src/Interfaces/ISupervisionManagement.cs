using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using GalvoTro.WPF.Core.CustomCollections;
using LogExplorer.Adapters;

namespace LogExplorer.Interfaces
{
    /// <summary>
    /// Turns rows read from the supervision database into adapters, and keeps the date and time
    /// the instrument and manufacturing-order panels share.
    /// </summary>
    public interface ISupervisionManagement
    {
        DateTime SelectedDate { get; set; }
        string SelectedTime { get; set; }

        (long, long, DateTime?) GetManufacturingOrders(DataSet dataSet, ObservableCollectionRanged<ManufacturingOrderAdapter> adapters,
            List<ManufacturingOrderAdapter> list, long searchIndex, TimeSpan? searchTime);
        void GetManufacturingOrdersData(DataSet dataSet, ObservableCollection<ManufacturingOrderDataAdapter> adapters);
        (long, long, DateTime?) GetChips(DataSet dataSet, ObservableCollection<ChipAdapter> chips, long searchIndex, TimeSpan? searchTime);
        void GetChipHistory(DataSet dataSet, ObservableCollection<string> chipHistory);
        void GetFeatures(DataSet dataSet, ObservableCollection<FeatureAdapter> features);
    }
}
