/*
 * Static, indexable list of informational message texts; for example, position 2 holds "Loader is
 * full".
 */
using System.Collections.Generic;

namespace CommonData.EnumTypes
{
    public static class InformationMessages
    {
        public static List<string> Message = new()
        {
            "",
            "New inserted Chip plate",
            "Loader is full",
            "Chip plate push back",
            "No barcode read on Chip plate",
            "Requested by User"
        };
    }
}
