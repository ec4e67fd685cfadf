/*
 * Immutable pair of a bootloader write status and a float progress value.
 */
using Equals;

namespace PelriVel
{
  [Equatable]
  public partial class WriteBootloaderStatus
  {
    public BootloaderStatus Status { get; }
    public float Progress { get; }

    public WriteBootloaderStatus(BootloaderStatus status, float progress)
    {
      Status = status;
      Progress = progress;
    }
  }
}
