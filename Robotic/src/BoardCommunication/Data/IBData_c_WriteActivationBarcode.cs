namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Activates the barcode reader; the command carries no payload.
    /// </summary>
    public interface IBData_c_WriteActivationBarcode : Com232.IBoardData
    {
    }
}
