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
        /// other step
        /// </summary>
        OtherContext = 99
    }
}
