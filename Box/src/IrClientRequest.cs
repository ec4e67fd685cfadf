/*
 * Carries one command name and a timeout in whole seconds, for the IR control client to serialize
 * as JSON.
 */
namespace Box
{
    internal class IrClientRequest
    {
        public string Command { get; }
        public int Timeout { get; }

        public IrClientRequest(string command, int timeout)
        {
            Command = command;
            Timeout = timeout;
        }
    }
}
