using System;
using System.Windows;
using System.Windows.Input;
using LorsaRa.Common;

namespace LorsaRa.Common.WPF
{
    /// <summary>Define a command source that invokes a command.</summary>
    public class CommandSource : ICommandSource
    {
        /// <summary>Initialize with a given command, command parameter and command target.</summary>
        /// <param name="command">The command to be executed.</param>
        /// <param name="commandParameter">The parameter passed to the command invocation.</param>
        /// <param name="commandTarget">The new target for the command.</param>
        public CommandSource(ICommand command, object commandParameter, IInputElement commandTarget)
        {
            // Only the command is required; the parameter and target may be null.
            ValidationHelper.ValidateNonNullArgument(command, nameof(command));
            Command = command;
            CommandParameter = commandParameter;
            // Held weakly so this source does not keep the target element alive; a null target is
            // accepted.
            _commandTarget = new WeakReference(commandTarget);
        }

        /// <summary>Obtain the command to be invoked.</summary>
        public ICommand Command { get; private set; }

        /// <summary>Obtain the command parameter. </summary>
        /// <value>The argument to pass to the command.</value>
        public object CommandParameter { get; private set; }

        /// <summary>Obtain the command target. </summary>
        /// <value>The target object on which to execute the command.</value>
        public IInputElement CommandTarget
        {
            // Returns null once the target has been collected or was never given, so callers must
            // handle a missing target on every read.
            get { return _commandTarget.Target as IInputElement; }
        }

        private WeakReference _commandTarget;
    }
}
