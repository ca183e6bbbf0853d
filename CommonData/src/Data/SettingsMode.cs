namespace CommonDataEnumTypes
{
    /// <summary>
    /// Where a thermocycler check result is kept: module in storage (factory bench) or mounted
    /// in the instrument.
    /// </summary>
    public enum SettingsMode
    {
        InStorage,
        Instrument
    }
}
