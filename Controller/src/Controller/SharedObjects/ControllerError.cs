namespace Controller.SharedObjects;

/// <summary>
/// Error codes the REST controllers turn into a not-found answer.
/// </summary>
public enum ControllerError : uint
{
    /// <summary>No chip has the given id.</summary>
    eChipNotFound = 0xA0000802,

    /// <summary>No job has the given id.</summary>
    eJobNotFound = 0xA0000803,

    /// <summary>No chip carrier has the given id.</summary>
    eNCTNotFound = 0xA0000804,

    /// <summary>The chip has no image for the given chamber.</summary>
    eChipImageNotFound = 0xA0000904,

    /// <summary>The image tile file does not exist.</summary>
    eChipImageTileNotFound = 0x0A000903,
}
