using System;
using System.Collections.Generic;
using CommonDataEnumTypes;
using GalvoTro.WPF.Core;

namespace LogExplorer.Adapters
{
    /// <summary>
    /// One manufacturing order of the tree, with its child orders under it. IsExpanded and
    /// IsSelected are bound to its tree item.
    /// </summary>
    public class ManufacturingOrderAdapter : NotifierBase
    {
        private bool _isExpanded;
        private bool _isSelected;

        public long Id { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Code { get; set; } = string.Empty;
        public int Step { get; set; }
        public int Priority { get; set; }
        public int? ParentManufactoringOrderId { get; set; }
        public ManufacturingOrderStatus Status { get; set; }
        /// <summary>
        /// End minus start, held in a DateTime so that it formats as a time of day.
        /// </summary>
        public DateTime Duration { get; set; }

        public List<ManufacturingOrderAdapter> Children { get; } = new();

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                Notify();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                Notify();
            }
        }

        public void AddChildren(IEnumerable<ManufacturingOrderAdapter> children)
        {
            Children.AddRange(children);
        }
    }
}
