/// <summary>
/// A settable volume for props that carry sound.
/// </summary>
public interface ISoundProps
{
    float Volume { get; set; }
}
