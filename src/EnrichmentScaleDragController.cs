/*
 * Turns a scale knob into a drag handle. While dragging, the knob moves along the input ray's
 * direction at the distance from the origin it had when the drag began, and onMoved reports the
 * knob type, the start position and the current position. On drag end the knob snaps back to its
 * start pose and onMovedEnd reports the final position.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnrichmentScaleDragController : MonoBehaviour  {
    public enum DragKnobType {
        None = 0,
        Center,
        AspectratioCenter
    }

    public class ScaleDragControllerEvent : UnityEvent<DragKnobType, Vector3, Vector3> { }
    public ScaleDragControllerEvent onMoved = new ScaleDragControllerEvent();
    public ScaleDragControllerEvent onMovedEnd = new ScaleDragControllerEvent();

    public DragKnobType DragKnobTypeValue;

    private Vector3 _position = Vector3.zero;
    private Quaternion _rotation;

    private SphereButton _buttonParent;

    public void Start() {
        foreach(Renderer meshRenderer in gameObject.GetComponentsInChildren<Renderer>()) {
            meshRenderer.sortingLayerName = "BetweenUIAndInFront";
        }
    }

    public void SetEnchrimentControlSphereButton(SphereButton sphereButton) {
        _buttonParent = sphereButton;
    }

    public void OnDrag() {
        // A zero start position means no drag is in progress, so the first OnDrag of each drag
        // records the start pose.
        if (_position == Vector3.zero)
        {
            _position = gameObject.transform.position;
            _rotation = gameObject.transform.rotation;
        }

        // The knob stays on a sphere around the origin: a start at (0,0,2) keeps it 2 units out
        // along each new ray direction.
        var fDistanceToMarker = Vector3.Distance(Vector3.zero, _position);

        // Red Line to the controler
        Ray ray = Singleton<InputManager>.Instance.GetCurrentRay();
        Vector3 dir = Vector3.Normalize(ray.direction);
        Vector3 newIntendedPos = dir * fDistanceToMarker;

        transform.position = newIntendedPos;
        onMoved.Invoke(DragKnobTypeValue, _position, newIntendedPos);

        if (_buttonParent != null) {
            _buttonParent.SetToolTippVisible(false);   
        }
    }

    public void OnDragEnd() {
        Vector3 endPosition = transform.position;
        // The knob itself returns to where it started; only the events carry the drag result.
        transform.position = _position;
        transform.rotation = _rotation;
        onMovedEnd.Invoke(DragKnobTypeValue, _position, endPosition);
        // Reset after the event, so the next drag records a fresh start pose.
        _position = Vector3.zero;

        if (_buttonParent != null) {
            _buttonParent.SetToolTippVisible(true);
        }
    }
}
