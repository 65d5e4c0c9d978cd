using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Moves the parent container across a sphere of radius ContainerDistance centred at the origin,
/// following the pointer ray.
/// </summary>
public class EnrichmentContainerDragController : MonoBehaviour {
    public UnityEvent onMoved;
    private MediaType _enrichmentType;
    public void SetEnrichmentType(MediaType type) {
        _enrichmentType = type;
    }

    public void OnDrag() {

        float fContainerDistance = Experience.ContainerDistance;

        /// Red Line to the controler or mouse pointer
        Ray ray = Singleton<InputManager>.Instance.GetCurrentRay();
        Vector3 dir = Vector3.Normalize(ray.direction);
        // Projects the ray to this knob's own distance from the origin, so the offset is measured
        // on the knob's sphere.
        Vector3 newIntendedPos = dir * ((transform.position).magnitude);
        GameObject MediaContainer = GUIHelper.Instance.GetParentFromGameObject(this.gameObject);
        if (MediaContainer != null) {
            Vector3 pos = newIntendedPos - transform.position;
            if (_enrichmentType == MediaType.OrientationMarker) {
                // Orientation markers may only move horizontally.
                pos.y = 0;
            }
            var newPos = MediaContainer.transform.position + pos;

            newPos = newPos.normalized * Experience.ContainerDistance;
            // A move is kept only if the container's height changes the same way as the drag, so
            // normalising never flips the vertical direction. Horizontal orientation marker moves are always kept.
            if (pos.y <= 0) {
                if (newPos.y <= MediaContainer.transform.position.y || _enrichmentType == MediaType.OrientationMarker) {
                    MediaContainer.transform.position = newPos;
                    MediaContainer.transform.rotation = Quaternion.LookRotation(MediaContainer.transform.position);
                }
                else {
                }
            }
            else if(pos.y > 0) {
                if(newPos.y > MediaContainer.transform.position.y) {
                    MediaContainer.transform.position = newPos;
                    MediaContainer.transform.rotation = Quaternion.LookRotation(MediaContainer.transform.position);
                }
                else {
                }
            }
        }
        // Fires even when the move was rejected or no container was found.
        onMoved.Invoke();
    }
}
