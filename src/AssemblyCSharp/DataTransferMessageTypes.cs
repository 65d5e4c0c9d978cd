/*
 * File-transfer message codes; the client values (299–300) and server values (399–400) never
 * overlap.
 */
namespace AssemblyCSharp
{
    public enum DataTransferClientMessageType
    {
        None = 299,
        RequestFile = 300
    }

    public enum DataTransferServerMessageType
    {
        None = 399,
        DeliverFileInfo = 400
    }
}
