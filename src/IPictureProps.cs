/// <summary>
/// A display mode plus the cubemap faces used for a picture.
/// </summary>
public interface IPictureProps : IMediaDisplayMode
{
    CubemapFaces CubeFaces { get; set; }
}
