using Robotic.BoardCommunication.Data;


namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Start the bootloader of the electronic board
    /// </summary>
    public interface IBData_z_WriteStartBootloader
    {

    }
}
