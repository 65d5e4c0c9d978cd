/// <summary>
/// Pairs a projection surface mode with a stereo layout mode.
/// </summary>
public interface IMediaDisplayMode
{
    MediaCanvasMode CanvasMode { get; set; }

    MediaCameraMode CameraMode { get; set; }
}
