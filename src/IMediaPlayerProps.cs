/// <summary>
/// Switches for autoplay, looping and showing the player controls.
/// </summary>
public interface IMediaPlayerProps
{
    bool IsAutoplay { get; set; }

    bool IsLoop { get; set; }

    bool ShowPlayerControls { get; set; }
}
