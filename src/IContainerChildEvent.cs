/*
 * Callbacks a container's child receives when its media, markers, playback, volume, colors,
 * transparency or rotation are clicked or changed.
 */
using UnityEngine;

public interface IContainerChildEvent
{
    void OnChangeMediaClicked();
    void OnStartMarkerPositionClicked(string position);
    void OnEndMarkerPositionClicked(string position);
    void OnArrangerStartOffsetClicked(string position);
    void OnPlayClicked();
    void OnPauseClicked();
    void OnShowPlayCtrlsClicked();
    void OnAutoplayClicked();
    void OnVolumeChangedClicked(float value);
    void OnContainerBackgroundColorChangedClicked(Color value);
    void OnContainerBackgroundTransparentValueChangedClicked(float value);
    /// <summary>
    /// Both arguments default to NaN, so a caller can pass only a percentage or only a rotation,
    /// and the receiver can detect the omitted one with float.IsNaN.
    /// </summary>
    void OnBackgroundRotationValueChangedClicked(float percentageValue = float.NaN, float rotationValue = float.NaN);
    void OnTransparentValueChangedClicked(float value);
    void OnColorChangedClicked(Color resultColor);
}
