/*
 * Messenger message carrying a boolean full-screen flag as value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TorteFen
{
    public class FullScreenMessage : ValueChangedMessage<bool>
    {
        public FullScreenMessage(bool value) : base(value) { }
    }
}
