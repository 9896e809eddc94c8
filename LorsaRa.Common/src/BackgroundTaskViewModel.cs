/*
 * Shows a progress window while a task runs on a background scheduler and closes the window when
 * the task ends. Create builds the view model and attaches a continuation on the main-thread
 * scheduler that runs the Close command. It then starts the task and returns that continuation to
 * the caller through the ref parameter. Cancel signals the optional CancellationTokenSource. Close
 * and window closing are allowed only after the task has completed.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common
{
  public class BackgroundTaskViewModel : WindowViewModelBase<string>, IViewModelWithWindowClosingCommand
  {
    #region ctor

    /// <summary>
    /// Protected, so instances come from Create. The header becomes the Model, and a null token
    /// source leaves Cancel disabled.
    /// </summary>
    protected BackgroundTaskViewModel(Task task, string title, string header, CancellationTokenSource cancellationTokenSource)
    {
      ValidationHelper.ValidateNonNullArgument(task, nameof(task));
      _cancellationTokenSource = cancellationTokenSource;
      _task = task;
      Model = header;
      WindowTitle = title;
    }

    #endregion

    #region Private fields

    private CancellationTokenSource _cancellationTokenSource;
    private Task _task;

    #endregion

    #region Public properties

    public Task Task => _task;

    public RelayCommand<CancelEventArgs> WindowClosingCommand =>
      Commands.FirstOrDefault("WindowClosing") as RelayCommand<CancelEventArgs>;

    #endregion

    /// <summary>
    /// Disposes the token source and the task and drops both references; with _task null,
    /// OnCanClose returns true from then on.
    /// </summary>
    public override void Clear()
    {
      base.Clear();
      if (_cancellationTokenSource != null)
      {
        _cancellationTokenSource.Dispose();
        _cancellationTokenSource = null;
      }
      if (_task != null)
        _task.Dispose();
      _task = null;
    }

    #region Public Static Methods

    public static BackgroundTaskViewModel Create<T>(ref Task<T> task, string title, string header, CancellationTokenSource cancelationTokenSource,
      TaskScheduler backgroundTaskScheduler, TaskScheduler mainThreadScheduler)
    {
      ValidationHelper.ValidateNonNullArgument(mainThreadScheduler, nameof(mainThreadScheduler));
      ValidationHelper.ValidateNonNullArgument(backgroundTaskScheduler, nameof(backgroundTaskScheduler));
      var result = new BackgroundTaskViewModel(task, title, header, cancelationTokenSource);
      // Runs after the task ends in any state: it first closes the window, then returns t.Result.
      // If the task failed or was cancelled, reading t.Result rethrows, so the continuation
      // carries that outcome.
      var continuationTask = task.ContinueWith(t =>
      {
        result.ExecuteCommand("Close");
        return t.Result;
      }, mainThreadScheduler);
      // The task must not already be started, since Start throws otherwise. Afterwards the
      // caller's variable refers to the continuation, so waiting on it also waits for Close to
      // run.
      task.Start(backgroundTaskScheduler);
      task = continuationTask;
      return result;
    }

    public static BackgroundTaskViewModel Create(ref Task task, string title, string header, CancellationTokenSource cancelationTokenSource,
      TaskScheduler backgroundTaskScheduler, TaskScheduler mainThreadScheduler)
    {
      ValidationHelper.ValidateNonNullArgument(mainThreadScheduler, nameof(mainThreadScheduler));
      ValidationHelper.ValidateNonNullArgument(backgroundTaskScheduler, nameof(backgroundTaskScheduler));
      var result = new BackgroundTaskViewModel(task, title, header, cancelationTokenSource);
      // Unlike the generic overload, this continuation does not read the task's result, so a
      // failure of the task is not passed on to the returned continuation.
      var continuationTask = task.ContinueWith(t =>
      {
        result.ExecuteCommand("Close");
      }, mainThreadScheduler);
      task.Start(backgroundTaskScheduler);
      task = continuationTask;
      return result;
    }

    #endregion

    #region WindowViewModelBase overrides

    protected override void InitCommands()
    {
      MVVM.Helper.AddCancelCommand(Commands, OnCancel, OnCanCancel);
      Commands.Add<CancelEventArgs>(OnWindowClosing, OnCanWindowClosing, "WindowClosing", "WindowClosing");
      MVVM.Helper.AddCloseCommand(Commands, OnClose, OnCanClose);
    }

    #endregion

    #region Command handlers

    private bool OnCanCancel()
    {
      return (_cancellationTokenSource != null) && (!_cancellationTokenSource.IsCancellationRequested);
    }

    private void OnCancel()
    {
      _cancellationTokenSource?.Cancel();
    }

    private bool OnCanWindowClosing(CancelEventArgs e)
    {
      return OnCanClose();
    }

    private void OnWindowClosing(CancelEventArgs args)
    {
    }

    private bool OnCanClose()
    {
      if (_task != null)
      {
        if (!_task.IsCompleted)
          return false;
      }
      return true;
    }

    private void OnClose()
    {
      NavigateBack(null);
      Clear();
    }

    #endregion
  }
}
