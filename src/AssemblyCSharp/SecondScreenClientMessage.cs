/*
 * Plain data holder for the message type, client identifier, device model and timestamp that the
 * client serializer converts to JSON.
 */
namespace AssemblyCSharp
{
    public class SecondScreenClientMessage
    {
        public SecondScreenClientMessage()
        {

        }
        public SecondScreenClientMessageType MessageType { get; set; }
        public string ClientIdentificator { get; set;}
        public string ClientDeviceModel { get; set; }
        public long MessageTimestamp { get; set; }

    }
}
