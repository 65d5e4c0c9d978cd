/*
 * Second-screen message codes: the client asks for identification, and the server delivers or
 * rejects it or starts or stops a presentation. Client and server ranges don't overlap.
 */
namespace AssemblyCSharp
{
    public enum SecondScreenClientMessageType
    {
        None = 99,
        RequestIdentification = 100
    }

    public enum SecondScreenServerMessageType
    {
        None = 199,
        DeliverIdentification = 200,
        RejectIdentification = 201,
        StartPresentation = 202,
        StopPresentation = 203
    }
}
