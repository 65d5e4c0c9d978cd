/// <summary>
/// Notifications for turning an offscreen marker on and off.
/// </summary>
public interface IOffscreenMarker
{
    void OnActivateOffscreenMarker();

    void OnDeActivateOffscreenMarker();
}
