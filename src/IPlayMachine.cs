/// <summary>
/// Internal load, play, pause, stop and seek operations, with queries for background, manual,
/// autoplay and loop status and for the arranger offset and start and end markers.
/// </summary>
public interface IPlayMachine
{
    void LoadIntern(string mediaPath);

    void LoadIntern();

    void PlayIntern();

    void PauseIntern();

    void StopIntern();

    void SeekIntern(double seekPosition);

    bool IsBackgroundMedia();

    bool IsManualPlayer();

    bool IsAutoplay();

    bool IsLoop();

    double GetArrangerStartOffset();

    double GetStartMarkerPosition();

    double GetEndMarkerPosition();
}
