/// <summary>
/// Holds the path of the media that should be loaded.
/// </summary>
public interface IMediaLoaderProps
{
    string MediaPath { get; set; }
}
