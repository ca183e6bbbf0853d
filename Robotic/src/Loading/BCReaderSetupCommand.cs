/*
 * Pairs a command string with a free-text comment.
 */
namespace Robotic.Loading
{
    internal class BCReaderSetupCommand
    {
        public string Command { get; set; }
        public string Comment { get; set; }
    }
}
