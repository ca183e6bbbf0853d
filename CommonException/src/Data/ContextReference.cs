namespace CommonException.Data
{
    /// <summary>
    /// Enum to identify all author code of XMS exceptions
    /// </summary>
    public enum ContextReference : uint
    {
        /// <summary>
        /// InitMachine step
        /// </summary>
        InitMachine = 1,
        /// <summary>
        /// StopAll step
        /// </summary>
        StopAll = 2,
        /// <summary>
        /// PreparePartition step
        /// </summary>
        PreparePartition = 3,
        /// <summary>
        /// MoveChip step
        /// </summary>
        MoveChip = 4,
        /// <summary>
        /// CloseThermocycler step
        /// </summary>
        CloseThermocycler = 5,
        /// <summary>
        /// OpenThermocycler step
        /// </summary>
        OpenThermocycler = 6,
        /// <summary>
        /// LockThermocycler step
        /// </summary>
        LockThermocycler = 7,
        /// <summary>
        /// UnlockThermocyler step
        /// </summary>
        UnlockThermocyler = 8,
        /// <summary>
        /// Thermocycling step
        /// </summary>
        Thermocycling = 9,
        /// <summary>
        /// ScanChip step
        /// </summary>
        ScanChip = 10,
        /// <summary>
        /// MoveNct step
        /// </summary>
        MoveNct = 11,
        /// <summary>
        /// BeforeGrabChip step
        /// </summary>
        BeforeGrabChip = 12,
        /// <summary>
        /// ChipInPinch step
        /// </summary>
        ChipInPinch = 13,
        /// <summary>
        /// AfterDropChip step
        /// </summary>
        AfterDropChip = 14,
        /// <summary>
        /// Execution of a manufacturing order step
        /// </summary>
        ExecuteManufacturingOrderContext = 15,
        /// <summary>
        /// Loading of an NCT step
        /// </summary>
        LoadingNCTContext = 16,
        /// <summary>
        /// Cancellation of an NCT step
        /// </summary>
        CancelNCTContext = 17,
        /// <summary>
        /// Exit to the left step
        /// </summary>
        ExitToLeftContext = 18,
        /// <summary>
        /// Execution of a nomenclature step
        /// </summary>
        ExecuteNomenclatureContext = 19,
        /// <summary>
        /// Pre-loading of an NCT step
        /// </summary>
        PreLoadingNCTContext = 20,
        /// <summary>
        /// Category selection step
        /// </summary>
        SelectionCategContext = 21,
        /// <summary>
        /// Generic end of a manufacturing order step
        /// </summary>
        EndManufacturingOrderGenericContext = 22,
        /// <summary>
        /// Loading of the chips of a manufacturing order step
        /// </summary>
        ManufacturingOrderLoadingChipsContext = 23,
        /// <summary>
        /// Expiration check of an NCT step
        /// </summary>
        CheckExpirationNCTContext = 24,
        /// <summary>
        /// Loading of a chip step
        /// </summary>
        LoadingChipContext = 25,
        /// <summary>
        /// Update of the manufacturing order data step
        /// </summary>
        ManufacturingOrder = 26,
        /// <summary>
        /// Reading of the lean manufacturing order JSON step
        /// </summary>
        ManufacturingOrderleanJson = 27,
        /// <summary>
        /// Reading of the full manufacturing order JSON step
        /// </summary>
        ManufacturingOrderJson = 28,
        /// <summary>
        /// other step
        /// </summary>
        OtherContext = 99
    }
}
