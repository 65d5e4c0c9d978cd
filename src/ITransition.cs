/// <summary>
/// A transition started at a speed defaulting to 0.5, with start, middle and end callbacks.
/// </summary>
public interface ITransition
{
    void StartIt(float Speed = 0.5f);

    void OnTransitionStart();

    void OnTransitionEnd();

    void OnTransitionMid();
}
