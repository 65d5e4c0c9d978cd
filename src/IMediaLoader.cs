/// <summary>
/// Exposes the loaded media file and the call that loads it.
/// </summary>
public interface IMediaLoader
{
    VRMediaFile MediaFile { get; }

    void Load();
}
