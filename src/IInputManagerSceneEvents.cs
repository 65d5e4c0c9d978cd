/// <summary>
/// Scene callbacks for releasing the right and left D-pad.
/// </summary>
public interface IInputManagerSceneEvents
{
    void OnDpadRightUp();
    void OnDpadLeftUp();
}
