/*
 * Messenger message that carries the command-line arguments of a newly launched application
 * instance as its value.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.IO.Pipes;

namespace LorsaRa.Common
{
    public class NewAppInstanceLaunchedMessage : ValueChangedMessage<string[]>
    {
        public NewAppInstanceLaunchedMessage(string[] arguments)
            : base(arguments)
        { }
    }
}
