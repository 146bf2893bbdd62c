using CommunityToolkit.Mvvm.Messaging.Messages;

namespace RemotePLC.Messages
{
    /// <summary>
    /// A named event sent through WeakReferenceMessenger.Default, e.g. "ConnectionLost".
    /// </summary>
    public class MyMessage : ValueChangedMessage<string>
    {
        public MyMessage(string value) : base(value)
        {
        }
    }
}
