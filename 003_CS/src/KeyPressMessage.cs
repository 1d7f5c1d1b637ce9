/*
 * Messenger message carrying a single pressed character as value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TorteFen
{
    public class KeyPressMessage : ValueChangedMessage<char>
    {
        public KeyPressMessage(char value) : base(value) { }
    }
}
