using UnityEngine;

/// <summary>
/// ActiveIfWebVR is exposed in the inspector and has no effect in Awake.
/// </summary>
public class WebVRGameObjectSwitch : MonoBehaviour {

	[SerializeField]
	public bool ActiveIfWebVR;

    // Use this for initialization
    void Awake() {
	}
}
