/*
 * Drives a floating mode button that in mobile touch mode is split in two: a tap on its right half
 * toggles the gyro, and a tap on its left half switches the mobile mode. In any other input mode
 * the whole button switches the mode. Start caches the button size, finds the two child images by
 * name and builds gyro on and off sprites from ControllerManager icons. After that, ReInitImages
 * brings the visuals in line with InputManager state, and OnClick runs it again after every
 * change. Update keeps the button placed in front of the main camera each frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MobileSwitchButton : MonoBehaviour
{
    private float _width;
    private float _height;

    private GameObject _imageGyro;
    private GameObject _imageVRSwitch;

    private Sprite _spriteGyroOn;
    private Sprite _spriteGyroOff;

    // Use this for initialization
    void Start()
    {
        if (this.gameObject.GetComponent<RectTransform>() != null)
        {
            // The height later sets the screen offset in Update, and a zero size from a missing
            // RectTransform turns that placement off.
            _width = this.gameObject.GetComponent<RectTransform>().rect.width;
            _height = this.gameObject.GetComponent<RectTransform>().rect.height;
        }

        if (_imageGyro == null)
        {
            _imageGyro = GameObject.Find("GyroImage");
        }

        if (_imageVRSwitch == null)
        {
            _imageVRSwitch = GameObject.Find("VRImage");
        }

        if (_spriteGyroOn == null)
        {
            Texture iconGyroOn = ControllerManager.Instance.GetIcon("ic_gyro-on_white");
            // The sprite covers the whole texture with a centred pivot; it is built once and
            // reused when the gyro state flips.
            _spriteGyroOn = Sprite.Create(iconGyroOn as Texture2D, new Rect(0, 0, iconGyroOn.width, iconGyroOn.height), new Vector2(0.5f, 0.5f));
        }

        if (_spriteGyroOff == null)
        {
            Texture iconGyroOff = ControllerManager.Instance.GetIcon("ic_gyro-off_white");
            _spriteGyroOff = Sprite.Create(iconGyroOff as Texture2D, new Rect(0, 0, iconGyroOff.width, iconGyroOff.height), new Vector2(0.5f, 0.5f));
        }

        ReInitImages();
    }

    // Called by the OnClick-Event
    public void OnClick()
    {
        if (InputManager.Instance.GetInputMode() == InputManager.InputMode.MobileTouchMode)
        {
            RaycastHit hit = InputManager.Instance.GetLastRaycastHit();
            // The hit point is moved into the button's local space, so the sign of x tells which
            // side of the pivot was touched; for example, local x of 12 selects the gyro half.
            Vector3 local = this.gameObject.transform.InverseTransformPoint(hit.point);
            if (local.x > 0f)
            {
                InputManager.Instance.SetGyroActive(!InputManager.Instance.IsGyroActive());
            }
            else
            {
                InputManager.Instance.SwitchMobileMode();
            }
        }
        else
        {
            InputManager.Instance.SwitchMobileMode();
        }

        ReInitImages();
    }

    private void ReInitImages()
    {
        if (InputManager.Instance.GetInputMode() == InputManager.InputMode.MobileTouchMode)
        {
            _imageGyro.SetActive(true);
            // The VR image moves to -75 and the gyro image to +75, matching the left and right
            // halves that OnClick tells apart.
            _imageVRSwitch.transform.localPosition = new Vector3(-75, _imageVRSwitch.transform.localPosition.y, _imageVRSwitch.transform.localPosition.z);
            _imageGyro.transform.localPosition = new Vector3(75, _imageGyro.transform.localPosition.y, _imageGyro.transform.localPosition.z);

            if (InputManager.Instance.IsGyroActive())
            {
                _imageGyro.GetComponent<Image>().sprite = _spriteGyroOn;
            }
            else
            {
                _imageGyro.GetComponent<Image>().sprite = _spriteGyroOff;
            }
        }
        else
        {
            _imageGyro.SetActive(false);
            // With the gyro image hidden, the VR image is centred, so the whole button stands for
            // the mode switch.
            _imageVRSwitch.transform.localPosition = new Vector3(0, _imageVRSwitch.transform.localPosition.y, _imageVRSwitch.transform.localPosition.z);
        }
    }

    private void Update()
    {
        if (_width > 0.0f && _height > 0.0f && Camera.main != null)
        {
            // The screen point is centred horizontally, _height pixels above the bottom edge and 5
            // units in front of the camera; for a height of 80 this is 80 pixels above the bottom.
            this.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2.0f, _height, 5.0f));
            // The forward axis is aimed along the direction from the world origin to the button's
            // new position.
            this.gameObject.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.position);
        }
    }
}
