/*
 * Starts, closes and restarts operating-system processes, with shortcuts for the current process.
 * Close first asks the process to close its main window, then tries an optional caller-supplied
 * close routine. If both fail and forcing is requested, it kills the process or, for the current
 * process, exits the environment. Restart hooks a handler that starts a new instance once the
 * process has exited, calls Close, and unhooks the handler if closing did not succeed.
 */
using System;
using System.Diagnostics;

namespace LorsaRa.Common
{
  public static class ProcessHelper
  {
    /// <summary>
    /// Reuses the process's StartInfo when it names a file; otherwise it starts the MainModule
    /// executable path with no arguments.
    /// </summary>
    public static Process StartNewInstanceOf(Process process)
    {
      if (process == null) throw new ArgumentNullException("process");

      if (!string.IsNullOrEmpty(process.StartInfo.FileName))
        return Process.Start(process.StartInfo);
      else
        return Process.Start(process.MainModule.FileName);
    }

    public static bool Close(Process process, bool forceIt, Predicate<Process> alternativeCloseMainWindow)
    {
      if (process == null) throw new ArgumentNullException("process");

      // CloseMainWindow only posts a close request and returns false when there is no main window,
      // so true does not mean the process has already exited.
      bool result = process.CloseMainWindow();
      if ((!result) && (alternativeCloseMainWindow != null))
        result = alternativeCloseMainWindow(process);
      if ((!result) && forceIt)
      {
        // Forcing counts as success. For the current process, Environment.Exit does not return.
        result = true;
        if (process.Id == Process.GetCurrentProcess().Id)
          Environment.Exit(Environment.ExitCode);
        else
          process.Kill();
      }
      return result;
    }

    public static bool Restart(Process process, bool forceIt, Predicate<Process> alternativeCloseMainWindow)
    {
      if (process == null) throw new ArgumentNullException("process");

      bool currentProcessRestart = (process.Id == Process.GetCurrentProcess().Id);
      // EnableRaisingEvents must be set for Exited to fire on another process.
      process.EnableRaisingEvents = true;
      // For the current process the hook runs at ProcessExit, because no handler in this process
      // could run after the process itself has exited.
      if (currentProcessRestart)
        AppDomain.CurrentDomain.ProcessExit += new EventHandler(StartNewInstanceOnCurrentDomainProcessExit);
      else
      {
        // MainModule is read now, while the process still runs, so the Exited handler can start
        // from StartInfo alone.
        if (string.IsNullOrEmpty(process.StartInfo.FileName))
          process.StartInfo.FileName = process.MainModule.FileName;
        process.Exited += new EventHandler(StartNewInstanceOnProcessExited);
      }
      bool result = Close(process, forceIt, alternativeCloseMainWindow);
      // On failure the hook is removed, so a later normal exit does not start a new instance.
      if (!result)
      {
        if (currentProcessRestart)
          AppDomain.CurrentDomain.ProcessExit -= new EventHandler(StartNewInstanceOnCurrentDomainProcessExit);
        else
          process.Exited -= new EventHandler(StartNewInstanceOnProcessExited);
      }
      return result;
    }

    public static Process StartNewInstanceOfCurrentProcess() { return StartNewInstanceOf(Process.GetCurrentProcess()); }

    public static bool CloseCurrentProcess(bool forceIt, Predicate<Process> alternativeCloseMainWindow = null) { return Close(Process.GetCurrentProcess(), forceIt, alternativeCloseMainWindow); }

    public static bool RestartCurrentProcess(bool forceIt, Predicate<Process> alternativeCloseMainWindow) { return Restart(Process.GetCurrentProcess(), forceIt, alternativeCloseMainWindow); }

    private static void StartNewInstanceOnCurrentDomainProcessExit(object sender,
                                                                   EventArgs e)
    { StartNewInstanceOfCurrentProcess(); }

    /// <summary>
    /// The sender is the exited Process, whose StartInfo Restart has already prepared.
    /// </summary>
    private static void StartNewInstanceOnProcessExited(object sender, EventArgs e)
    {
      StartNewInstanceOf(sender as Process);
    }
  }
}
