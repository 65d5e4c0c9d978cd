/*
 * Moves a transform with the W, A, S and D keys: the latest press picks a single direction, and
 * the transform keeps moving that way until that key is released. RemoteInputManager holds one
 * keyboard mover and one VR controller helper. It reports whether that helper sees an active
 * remote, or whether an OpenVR controller appears among the joystick names.
 */
using UnityEngine;

public class KeyboardInputManager
{
	private bool _isLeftDown;
	private bool _isRightDown;
	private bool _isUpDown;
	private bool _isDownDown;
	/// <summary>
	/// Units per second; TransformHelper scales it by frame time.
	/// </summary>
	private float _speed = 200;

	public KeyboardInputManager()
	{
	}

	/// <summary>
	/// Within a frame, later key checks win, so pressing D and W together leaves only up active.
	/// The release checks run after the move, so the transform still moves on the frame its key is
	/// released.
	/// </summary>
	public void UpdateMovingTranslation(Transform transform)
	{
		if (Input.GetKeyDown(KeyCode.D))
		{
			_isRightDown = true;
			_isLeftDown = false;
			_isUpDown = false;
			_isDownDown = false;
		}

		if (Input.GetKeyDown(KeyCode.A))
		{
			_isRightDown = false;
			_isLeftDown = true;
			_isUpDown = false;
			_isDownDown = false;
		}

		if (Input.GetKeyDown(KeyCode.W))
		{
			_isRightDown = false;
			_isLeftDown = false;
			_isUpDown = true;
			_isDownDown = false;
		}

		if (Input.GetKeyDown(KeyCode.S))
		{
			_isRightDown = false;
			_isLeftDown = false;
			_isUpDown = false;
			_isDownDown = true;
		}

		if (_isRightDown)
		{
			TransformHelper.TranslateElementRight(transform, _speed);
		}

		if (_isLeftDown)
		{
			TransformHelper.TranslateElementLeft(transform, _speed);
		}

		if (_isUpDown)
		{
			TransformHelper.TranslateElementUp(transform, _speed);
		}

		if (_isDownDown)
		{
			TransformHelper.TranslateElementDown(transform, _speed);
		}

		//Make sure the keys are not active again

		if (Input.GetKeyUp(KeyCode.D))
		{
			// Releasing a key that is no longer the active direction changes nothing; after A then
			// W, releasing A leaves up moving.
			_isRightDown = false;
		}

		if (Input.GetKeyUp(KeyCode.A))
		{
			_isLeftDown = false;
		}

		if (Input.GetKeyUp(KeyCode.W))
		{
			_isUpDown = false;
		}

		if (Input.GetKeyUp(KeyCode.S))
		{
			_isDownDown = false;
		}
	}
}


public class RemoteInputManager : Singleton<RemoteInputManager>
{
	private KeyboardInputManager _keyboardInputManager = new KeyboardInputManager();

	private VRContollerInputManager _oculusInputManager = new VRContollerInputManager();

	// Use this for initialization
	private void Start ()
	{
	}

	public bool IsRemoteInputActive()
	{
		bool isActive = false;

		if (_oculusInputManager.IsOculusRemoteActive())
		{
			isActive = true;
		}

		return isActive;
	}

	/// <summary>
	/// Matches by substring and stops at the first joystick name that contains OpenVR Controller.
	/// </summary>
	public bool IsViveInputActive()
	{
		bool set = false;
		string[] devices = Input.GetJoystickNames();

		foreach (string device in devices)
		{
			if (device.Contains("OpenVR Controller"))
			{
				set = true;
				break;
			}
		}
		return set;
	}

}
