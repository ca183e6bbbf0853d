namespace LogExplorer.Adapters
{
    /// <summary>
    /// One named value attached to a manufacturing order.
    /// </summary>
    public class ManufacturingOrderDataAdapter
    {
        public int ManufacturingOrderId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }
}
