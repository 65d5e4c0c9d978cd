/*
 * Attaches listeners and state to a room's player. Each method first resolves EnrichmentPlayer
 * from Experience by ID if it is missing. It stores the result on the shared CreationObject, so
 * later calls, and other builders that share that object, reuse it. The six event methods forward
 * a UnityAction to the matching IRoom hook. SetRoomPlayMachine links the player's play machine
 * into the room's state machine, and SetRoomName writes the enrichment's name to the overlay and
 * the scene controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RoomBuilder : Builder
{
    public RoomBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }
    
    public void AddOnLoadedEventListener(UnityAction call)
    {
        // Without an ID, there is nothing to look the player up by.
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            // Caching the result here means the Experience lookup runs at most once per
            // CreationObject once a player is found.
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        // The player is treated as an IRoom, and the callback is registered with it.
        IRoom room = _creationObject.EnrichmentPlayer as IRoom;
        room.AddOnLoaded(call);
    }

    public void AddOnPlayingEventListener(UnityAction call)
    {
        // Follows the same guard and lazy lookup as AddOnLoadedEventListener and registers on the
        // playing hook.
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        IRoom room = _creationObject.EnrichmentPlayer as IRoom;
        room.AddOnPlaying(call);
    }

    public void AddOnPausedEventListener(UnityAction call)
    {
        // Follows the same pattern as the other listener methods and registers on the paused hook.
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        IRoom room = _creationObject.EnrichmentPlayer as IRoom;
        room.AddOnPaused(call);
    }

    public void AddOnSeekedEventListener(UnityAction call)
    {
        // Follows the same pattern and registers on the seeked hook.
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        IRoom room = _creationObject.EnrichmentPlayer as IRoom;
        room.AddOnSeeked(call);
    }

    public void AddOnPlaybackCompletedEventListener(UnityAction call)
    {
        // Follows the same pattern and registers on the playback-completed hook.
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        IRoom room = _creationObject.EnrichmentPlayer as IRoom;
        room.AddOnPlaybackCompleted(call);
    }

    public void AddOnStoppedEventListener(UnityAction call)
    {
        // Follows the same pattern and registers on the stopped hook.
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        IRoom room = _creationObject.EnrichmentPlayer as IRoom;
        room.AddOnStopped(call);
    }

    public void SetRoomPlayMachine()
    {
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }
        
        if (_creationObject.EnrichmentPlayer == null)
        {
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId);
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        IRoom playerRoom = _creationObject.EnrichmentPlayer as IRoom;
        StateMachine roomStateMachine = playerRoom.StateMachine;

        // One player object serves two roles here: as an IRoom it provides the state machine, and
        // as a Player_Enrichment it provides the play machine assigned into it.
        roomStateMachine.RoomPlayMachine = ( _creationObject.EnrichmentPlayer as Player_Enrichment).GetPlayMachine();
    }

    /// <summary>
    /// Sets the room name of the showing overlay in the GUI.
    /// </summary>
    public void SetRoomName(PlaySceneControl playSceneController)
    {
        // Enrichment is required as well because the displayed name comes from it.
        if (_creationObject == null || _creationObject.Enrichment == null || _creationObject.EnrichmentId == Guid.Empty)
        {
            return;
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            _creationObject.EnrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId); 
        }

        if (_creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        // GameObject.Find with a slash path walks the hierarchy and finds only active objects, so
        // a hidden overlay counts as absent.
        var roomName = GameObject.Find("OverlayRoomName/Image/Text");

        // The method exits only when both targets are missing; if either one exists, it is updated
        // on its own.
        if (roomName == null && playSceneController == null)
        {
            return;
        }

        if (playSceneController != null)
        {
            playSceneController.SetTextRoomName(_creationObject.Enrichment.Name);
        }

        if (roomName == null)
        {
            return;
        }

        Text roomNameText = roomName.GetComponent<Text>();

        if (roomNameText == null)
        {
            return;
        }

        // The overlay text and the controller both receive the same Enrichment.Name.
        roomNameText.text = _creationObject.Enrichment.Name;
    }
}
