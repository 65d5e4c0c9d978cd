namespace AssemblyCSharp
{
    /// <summary>
    /// Message that goes ahead of a file transfer; DeliverFileInfo carries the file's name and size.
    /// </summary>
    public class DataTransferServerMessage
    {
        public DataTransferServerMessageType MessageType = DataTransferServerMessageType.None;
        public DataTransferFileInfo FileInfo;
    }
}
