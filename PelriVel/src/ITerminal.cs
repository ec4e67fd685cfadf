/*
 * Runs a command string synchronously or asynchronously and returns an ExecuteResult.
 */
using System.Threading.Tasks;

namespace PelriVel
{
    public interface ITerminal
    {
        ExecuteResult Execute(string command);

        Task<ExecuteResult> ExecuteAsync(string command);
    }
}
