namespace AssemblyCSharp
{
    /// <summary>
    /// What a second-screen server tells about itself in DeliverIdentification (idata.hstapp).
    /// </summary>
    public class IdentificationData
    {
        public AppInfo ApplicationInfo;
    }
}
