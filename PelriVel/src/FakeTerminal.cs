/*
 * A terminal that runs nothing: every command, sync or async, returns empty output with exit code
 * 0.
 */
using System.Threading.Tasks;

namespace PelriVel
{
    public class FakeTerminal : ITerminal
    {
        public ExecuteResult Execute(string command) => new ExecuteResult("", 0);
        public Task<ExecuteResult> ExecuteAsync(string command) => Task.FromResult(new ExecuteResult("", 0));
    }
}
