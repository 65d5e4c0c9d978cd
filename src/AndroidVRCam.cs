using UnityEngine;
#if (UNITY_ANDROID || UNITY_IPHONE)
#endif

public class AndroidVRCam : MonoBehaviour {

	InputManager.InputMode _currentMode = InputManager.InputMode.MobileTouchMode;
	bool _reset = true;
	

	// Use this for initialization
	void Start () {
		_reset = true;
	}

	void Update()
	{

	}
}
