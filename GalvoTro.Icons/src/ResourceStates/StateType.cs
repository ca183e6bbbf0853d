namespace GalvoTro.Icons.ResourceStates
{
    public enum StateType
    {
        /// <summary>
        /// None is zero and the default, meaning no state marker.
        /// </summary>
        None,

        Barcode,
        SampleCap,
        Calendar,
        Cooling,
        Edited,
        Qc,
        ReagentCap,
        Exclamation,
        Interogation,
        Hc,
        Serum,
        Exchange,

        // Pour les consommables un Clot dans l'échantillon
        Clot
    }
}
