/*
 * Gathers PART_-prefixed name strings as compile-time constants, so each name is written once and
 * shared wherever it is used.
 */
namespace GalvoTro.Icons.ResourceStates
{
    /// <summary>
    /// Without an access modifier the class is internal, so these constants are visible only inside
    /// this assembly.
    /// </summary>
    static class ResourceStateParts
    {
        public const string BARCODE = "PART_barcode";
        public const string CALENDAR = "PART_Calendar";
        public const string COOLING = "PART_Cooling";
        public const string EDITED = "PART_edited";
        public const string EXCHANGE = "PART_Exchange";
        public const string EXCLAMATION = "PART_Exclamation";
        public const string HC = "PART_Hc";
        public const string QC = "PART_Qc";
        public const string QUESTION = "PART_QuestionMark";
        public const string REAGENT_CAP = "PART_ReagentCap";
        public const string SAMPLE_CAP = "PART_cap";
        public const string SERUM = "PART_Serum";
        public const string CLOT = "PART_ClotOnSample";
    }
}
