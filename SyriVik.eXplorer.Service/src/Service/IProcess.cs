namespace SyriVik.eXplorer.Service
{
  using System.Diagnostics;

  /// <summary>
  /// Wraps starting and watching a process so that callers can be tested without launching real
  /// programs.
  /// </summary>
  public interface IProcess
  {
    /// <summary>
    /// Gets the exit code.
    /// </summary>
    /// <value>
    ///   The exit code.
    /// </value>
    int ExitCode { get; }

    /// <summary>
    /// Starts the specified process start info.
    /// </summary>
    /// <param name="processStartInfo">The process start info.</param>
    void Start(ProcessStartInfo processStartInfo);

    /// <summary>
    /// Determines whether the specified process name is running.
    /// </summary>
    /// <param name="processName">Name of the process.</param>
    /// <returns>
    ///   <c>true</c> if the specified process name is running; otherwise, <c>false</c>.
    /// </returns>
    bool IsRunning(string processName);

    /// <summary>
    /// Waits for exit.
    /// </summary>
    /// <param name="milliseconds">The milliseconds.</param>
    void WaitForExit(int milliseconds);
  }
}
