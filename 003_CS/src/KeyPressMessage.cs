using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TorteFen
{
    public class KeyPressMessage : ValueChangedMessage<char>
    {
        public KeyPressMessage(char r) : base(r) { }
    }
}
