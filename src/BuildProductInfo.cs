/// <summary>
/// The build's constants: which product this build is and the names it reports.
/// </summary>
public static class BuildProductInfo
{
    public enum eProductType
    {
        photostoryvr,
        vrstudio,
        vrxplayer
    }

    public const eProductType ProductType = eProductType.vrstudio;

    public const string ShortName = "vrstudio";

    public const string ProductName = "VR Studio";

    public const string PatchId = "vrstudio";

    public const string UAId = "UA-00000000-0";

    public static bool IsStudioProduct()
    {
        return ProductType == eProductType.vrstudio;
    }
}
