/*
 * A scene's player control surface. It sets up a player from a file path and name and cleans it up
 * again, and it drives playback, seeking, volume and mute. It also moves between rooms and
 * switches camera, material and projection or stereo layouts. Moving to the next or previous room
 * reports success as a bool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IPlayerManager
{
    void InitPlayer(string filePath, string fileName);
    void CleanUpPlayer();
    void InitVisibilityOfGameObjects();
    void UpdateSliderPosition();
    void PlayOrPausePlayer();
    void StopPlayer();
    /// <summary>
    /// The seek target is a 2D hit point rather than a time value.
    /// </summary>
    void SeekPlayer(Vector2 hitPoint);
    void SetVolume(float volume);
    void IncreaseVolume();
    void DecreaseVolume();
    void ChangeMuteState();
    bool OpenNextRoom();
    bool OpenLastRoom();
    void StartOpenNewRoom(Guid newRoomId, Guid connectorId);
    void SetPlaySceneControllerIcon();
    void OnShowMainMenu();
    void SetNetworkingMode(PlaySceneManager.NetworkingMode networkingMode);
    void UpdateCameraMode();
    void SwitchMaterial();
    void ToggleVisibilityOfTextQuickNavigation();
    bool IsTextQuickNavigationAvailable();
    /// <summary>
    /// Receives the scene's GameObjects keyed by name.
    /// </summary>
    void SetGameObjects(Dictionary<string, GameObject> gameObjects);
    void ActivateFullPlayer();
    void ActivateHalfPlayer();
    void ActivateFlatPlayer();
    void ActivateSideBySidePlayer();
    void ActivateTopBottomPlayer();
}
