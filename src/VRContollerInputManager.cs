/*
 * Answers VR controller questions by combining Unity's legacy Input, OVRInput and XR
 * InputTracking, keeping no state of its own. Device presence and controller type are found by
 * scanning the connected joystick names, and button checks read the current input values for this
 * frame. The OVRInput release checks depend on OVRInput being updated, which UpdateOculusRemote
 * forwards.
 */
using UnityEngine;
using Assets.SharedElements.Scripts.Helper;
using UnityEngine.XR;

public class VRContollerInputManager
{
	public enum eVRHand
	{
		right,
		left
	}

	public enum VRControllerType
	{
		Vive,
		Oculus,
		OculusMobile,
		None
	}

	public bool IsOculusRemoteDown()
	{
		if (IsOculusRemoteActive())
		{
			return Input.GetButton("Fire1");
		}
		return false;
	}

    public void UpdateOculusRemote()
    {
        OVRInput.Update();
    }

    public bool IsOculusRemoteDpadLeftUp()
    {
        
        // A release counts only while an Oculus Remote is among the joysticks, so the same D-pad
        // release from another device reports false.
        if (IsOculusRemoteActive() && OVRInput.GetUp(OVRInput.Button.DpadLeft, OVRInput.Controller.Active)) 
        {
            return true;
        }
        
        return false;
    }

    public bool IsOculusRemoteDpadRightUp()
    {
        
        if (IsOculusRemoteActive() && OVRInput.GetUp(OVRInput.Button.DpadRight, OVRInput.Controller.Active))
        {
            return true;
        }

        return false;
    }

    public bool IsAndroidHMDBackPressed()
	{
        // On an Android headset, a release of either Back or Button Two on the active controller
        // counts as back.
        return DeviceDetector.IsAndroidHMD && (OVRInput.GetUp(OVRInput.Button.Back,OVRInput.Controller.Active) || OVRInput.GetUp(OVRInput.Button.Two,OVRInput.Controller.Active)) ;
	}

    public bool IsOculusGoBack()
    {
        return IsOculusGoRemoteActive() && OVRInput.GetUp(OVRInput.Button.Back, OVRInput.Controller.Active);
    }

	public bool IsOculusRemoteActive()
	{
		string[] joynames = Input.GetJoystickNames();
		foreach (string joyname in joynames)
		{
			// The name must match exactly, ignoring case under the current culture, while the Go
			// remote check below uses a case-sensitive substring match.
			if (string.Equals(joyname, "Oculus Remote", System.StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	public bool IsOculusGoRemoteActive()
	{
		string[] joynames = UnityEngine.Input.GetJoystickNames();
		foreach (string joyname in joynames)
		{
			if (joyname.Contains("Oculus Tracked Remote"))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Oculus Touch returns at once, while an OpenVR match only records Vive and keeps scanning;
	/// for example, the names ["OpenVR Controller", "Oculus Touch"] give Oculus.
	/// </summary>
	public VRControllerType GetVRControllerType()
	{
		VRControllerType vrControllerType = VRControllerType.None;

		string[] joynames = UnityEngine.Input.GetJoystickNames();
		foreach (string joyname in joynames)
		{
			if (joyname.Contains("OpenVR Controller"))
			{
				vrControllerType = VRControllerType.Vive;
			}
			else if (joyname.Contains("Oculus Touch"))
			{
				return VRControllerType.Oculus;
			}
		}
		return vrControllerType;
	}

	public Vector3 GetHandPostion(eVRHand hand)
	{
        // Any value other than left falls back to the right hand node.
        XRNode node = XRNode.RightHand;
        if (hand == eVRHand.left)
        {
            node = XRNode.LeftHand;
        }

		// The position is local to the XR tracking space, not world space.
		return InputTracking.GetLocalPosition(node);
	}

	public Quaternion GetHandRotation(eVRHand hand)
	{
        XRNode node = XRNode.RightHand;
        if (hand == eVRHand.left)
        {
            node = XRNode.LeftHand;
        }
        return InputTracking.GetLocalRotation(node);
	}

	public bool IsVRControllerDown(eVRHand hand)
	{
		if (hand == eVRHand.left)
		{
			// The left hand counts as down when Fire3 is held or the left trigger axis exceeds
			// 0.5; a trigger value of 0.4 is up and 0.6 is down. The right hand follows the same
			// rule with Fire1 and the right trigger.
			bool keyDown = Input.GetButton("Fire3");
			if (!keyDown)
			{
				keyDown = Input.GetAxis("VRTouch_LeftTrigger") > .5f;
			}
			return keyDown;
		}
		else
		{
			bool keyDown = Input.GetButton("Fire1");
			if (!keyDown)
			{
                keyDown = Input.GetAxis("VRTouch_RightTrigger") > .5f;
            }
			return keyDown;
		}
	}
}
