namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Triggers a camera capture; the command carries no payload.
    /// </summary>
    public interface IBData_a_WriteTrigCamera : Com232.IBoardData
    {
    }
}
