namespace AssemblyCSharp
{
    /// <summary>
    /// Name and size of the file a DeliverFileInfo message announces.
    /// </summary>
    public class DataTransferFileInfo
    {
        public string FileName;
        public long FileSize;
    }
}
