/*
 * Base component for UI items placed by a controller: it keeps a creator-assigned id, a type, a
 * layout-exclusion flag and a click event, with virtual reset and positioning hooks for
 * subclasses.
 */
using UnityEngine;
using System;
using UnityEngine.Events;


[RequireComponent (typeof(RectTransform))]
public class ControllerItem : MonoBehaviour {
    #region fields
	private bool _ignoreForLayout = false;
    /// <summary>
    /// Stays NotDefined (0) unless a subclass assigns it, since only subclasses can write it.
    /// </summary>
    protected ItemType _type;
    private string _id = string.Empty;
    #endregion
    #region UnityEvents
    // OnClick() is an event that can be subscribed to as with any UnityEvent
    public UnityEvent OnClick = new UnityEvent();
    #endregion

    // Called by the creator of the item, as a UID
    public void SetId(string id) {
        _id = id;
    }
    #region Properties
    public ItemType Type
    { 
        get { return _type; } 
    }
    public string Id
    {
        get { return _id; }
    }
    public virtual void Reset() {}

	public bool IgnoreForLayout
	{
		get { return _ignoreForLayout; }
		set { _ignoreForLayout = value; }
	}

    #endregion
    #region Function_Movement
    // Used to adjust local position
    public virtual void SetLocalPosition(Vector3 newPos) 
    {
        transform.localPosition = newPos;
        return;
    }

    // Used to adjust world position of item
    public virtual void SetPosition(Vector3 newPos,bool HardReset){
        transform.position = newPos;

        // Turns the item to face along the vector from the world origin to its new position, so an
        // item at (0,0,5) looks down +z, away from the origin.
        transform.rotation = Quaternion.LookRotation (transform.position);

        return;
    }
    #endregion
    #region Helper_Methods
    public int GetItemWidth() {
        // The int cast applies before the multiplication, so a width of 300.7 becomes 300, then
        // 300*2/3 = 200; 250 is returned when no RectTransform is found.
        return (GetComponent<RectTransform>() != null) ?
            (int)GetComponent<RectTransform>().rect.width * 2 / 3 : 250;
    }

    public void SetActive(bool active) {
        gameObject.SetActive (active);
    }
    #endregion
    protected void Update() {

    }
    #region Internal
    public enum ItemType {
        NotDefined = 0,
        Button,
        VRX,
        Room,
        RoomEdit,
        Enrichment,
        Separator,
        MediaFile,
        PlaySceneControl,
        EnrichmentControl,
        SettingsControl
    }
    #endregion
}
