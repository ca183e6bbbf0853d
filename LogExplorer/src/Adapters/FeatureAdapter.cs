using CommonDataEnumTypes;

namespace LogExplorer.Adapters
{
    /// <summary>
    /// The latest status of one feature up to the replayed time.
    /// </summary>
    public class FeatureAdapter
    {
        public Features FeatureType { get; set; }
        public FeatureStatus Status { get; set; }
        public string ErrorCode { get; set; } = string.Empty;
        public string ErrorMessage { get; set; } = string.Empty;

        /// <summary>
        /// The feature and its status; the error code and message follow when there is one.
        /// </summary>
        public string ToolTip()
        {
            var toolTip = $"{FeatureType}: {Status}";
            if (!string.IsNullOrEmpty(ErrorCode)) toolTip += $"\n{ErrorCode}";
            if (!string.IsNullOrEmpty(ErrorMessage)) toolTip += $"\n{ErrorMessage}";
            return toolTip;
        }
    }
}
