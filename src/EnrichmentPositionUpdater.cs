/*
 * Defers persisting a dragged container's pose. Start subscribes a flag-setting handler to the
 * onMoved event of a drag controller among its children, and the next Update calls UpdatePosition
 * on this object's attributes manager and clears the flag.
 */
using UnityEngine;

public class EnrichmentPositionUpdater : MonoBehaviour {
    private System.Guid _enrichmentID;
    private bool _positionChanged;

    public System.Guid EnrichmentID {
        get {
            return _enrichmentID;
        }

        set {
            _enrichmentID = value;
        }
    }

    private void TogglePositionChanged() {
        _positionChanged = true;
    }

    // Etwas holzig weil ich
    // ein Update Methode haben möchte.
    private void Start() {
        var dragController = gameObject.GetComponentInChildren<EnrichmentContainerDragController>();
        if(dragController) {
            dragController.onMoved.AddListener(TogglePositionChanged);
        }
    }

    private void Update() {
        if(_positionChanged) {
            if(gameObject.GetComponent<EnrichmentAttributesManager>()) {
                gameObject.GetComponent<EnrichmentAttributesManager>().UpdatePosition();
            }
            _positionChanged = false;
        }
    }
}
