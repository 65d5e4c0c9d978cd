// Stand-in for UnityEngine.Networking.MessageBase and NetworkSystem.StringMessage (the old high-level networking's message payloads): a message writes itself to bytes and reads itself back.
using System.IO;

namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        internal abstract void Serialize(BinaryWriter writer);
        internal abstract void Deserialize(BinaryReader reader);
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;

        public StringMessage() { }

        public StringMessage(string v)
        {
            value = v;
        }

        internal override void Serialize(BinaryWriter writer)
        {
            writer.Write(value ?? string.Empty);
        }

        internal override void Deserialize(BinaryReader reader)
        {
            value = reader.ReadString();
        }
    }
}
