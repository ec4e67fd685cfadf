/*
 * Runs shell commands by starting /bin/bash -c with the command and capturing standard output.
 * Both variants read all output before waiting for exit, then return the trimmed text with the
 * exit code. Standard error is not redirected.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace PelriVel
{
    public class Terminal : ITerminal
    {
        public ExecuteResult Execute(string command)
        {
            using(var process = CreateBashProcess(command))
            {
                process.Start();
                // Reading to the end before WaitForExit keeps the child process from blocking on a
                // full output pipe.
                var result = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return new ExecuteResult(result, process.ExitCode);
            }
        }

        public async Task<ExecuteResult> ExecuteAsync(string command)
        {
            using (var process = CreateBashProcess(command))
            {
                process.Start();
                var result = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
                // This wait blocks the calling thread even in the async variant, though the output
                // has already been read by this point.
                process.WaitForExit();
                return new ExecuteResult(result.Trim(), process.ExitCode);
            }
        }

        private static Process CreateBashProcess(string command, bool enableRaisingEvents = false) => new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                // Given as separate arguments: .NET does not read single quotes in an argument
                // string as a shell (or Mono) does.
                ArgumentList = { "-c", command },
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            },
            EnableRaisingEvents = enableRaisingEvents
        };
    }
}
