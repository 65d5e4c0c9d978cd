/*
 * Sound properties extended with a play position and a play-at-center switch.
 */
using UnityEngine;

public interface IAudioProps : ISoundProps
{
    Vector3 PositionToPlaySoundAt { get; }

    bool PlayAtCenter { get; set; }
}
