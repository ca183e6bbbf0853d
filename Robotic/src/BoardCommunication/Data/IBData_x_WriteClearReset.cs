using Robotic.BoardCommunication.Data;


namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Clear the reset flag for the electronic board
    /// </summary>
    public interface IBData_x_WriteClearReset
    {
    }
}
