/// <summary>
/// Exposes the media type as a settable property.
/// </summary>
public interface IMediaType
{
    MediaType Type { get; set; }
}
