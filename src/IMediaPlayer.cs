/// <summary>
/// Play, pause, stop and seek; a seek can name the play state to enter afterwards, defaulting to
/// Undefined.
/// </summary>
public interface IMediaPlayer
{
    void Play();

    void Pause();

    void Stop();

    void Seek(double Position, PlayMachine.PlayState actionToBeExecutedAfter = PlayMachine.PlayState.Undefined);
}
