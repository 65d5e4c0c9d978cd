using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

/// <summary>
/// Class representing a sub button placed in the corners of SphereController.
/// </summary>
public class SphereSubButton : MonoBehaviour {

    public string Id
    {
        get { return _id; }
    }

    string _id = String.Empty;
    /// <summary>
    /// An explicit callback takes precedence over the OnClick listeners in InvokeCallback.
    /// </summary>
    UnityAction _callBack;

    UnityEvent OnClick = new UnityEvent();

    /// <summary>
    /// Starts at -1 so that IsHit matches nothing until Init sets a sector.
    /// </summary>
    int _spherePosition = -1;

    /// <summary>
    /// Default ring is 90 to 200, so the icon centre sits at radius 145.
    /// </summary>
    const float InnerSphereRadius = 90;
    const float OuterSphereRadius = 200;
    float _innerSphereRadius = InnerSphereRadius;
    float _outerSphereRadius = OuterSphereRadius;

    Image _sphereButtonBackgroundImage;

    /// <summary>
    /// Create a new sub button.
    /// </summary>
    /// <param name="parent"> Parent GameObject.</param>
    /// <param name="id"> Button ID.</param>
    /// <param name="spherePosition"> The position of the button on a sphere.
    /// Range: < 1,8 > where <br>
    /// 1 - 45 degrees
    /// 2 - 90 degrees
    /// 3 - 135 degrees
    /// 4 - 180 degrees
    /// 5 - 225 degrees
    /// 6 - 270 degrees
    /// 7 - 315 degrees
    /// 8 - 360 degrees.<para></para>
    /// Note: It is recommended to use standardized sphere sectors as described.</param>
    /// <param name="texture"> An icon shown on button.</param>
    /// <param name="callBack"> A callback function where actions will is applied.</param>
    /// <param name="backgroundImage"> A background of button.</param>
    /// <param name="subButtonSize"> Button size. Range: < 0,256 > .</param>
    /// <param name="innerSphereRadius"> An inner radius of button.</param>
    /// <param name="outerSphereRadius"> An outer radius of button.</param>
    /// <returns></returns>
    public static SphereSubButton CreateSphereSubButton(GameObject parent, string id, int spherePosition, Texture2D texture,
        UnityAction callBack, Image backgroundImage, float subButtonSize = 64, float innerSphereRadius = InnerSphereRadius, float outerSphereRadius = OuterSphereRadius)
    {
        // The new object is named after the id and carries a RawImage, which SetTexture needs
        // before Init runs.
        GameObject sphereGameObject = new GameObject(id);
        sphereGameObject.transform.parent = parent.transform;
        sphereGameObject.AddComponent<RawImage>();

        RectTransform thisRectTransform = sphereGameObject.GetComponent<RectTransform>();
        thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, subButtonSize);

        thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, subButtonSize);

        // The radii have to be set before Init, because Init calls PlaceIcon, which reads them.
        SphereSubButton newButton = sphereGameObject.AddComponent<SphereSubButton>();
        newButton._innerSphereRadius = innerSphereRadius;
        newButton._outerSphereRadius = outerSphereRadius;

        newButton.Init(id, spherePosition, texture, callBack, backgroundImage);
        return newButton;
    }

    /// <summary>
    /// Reuses an existing button object. The object must already have a RectTransform and a
    /// SphereSubButton, or the lookups return null.
    /// </summary>
    public static SphereSubButton ReInitSphereSubButton(GameObject button, string id, int spherePosition, Texture2D texture,
        UnityAction callBack, Image backgroundImage, float subButtonSize = 64, float innerSphereRadius = InnerSphereRadius, float outerSphereRadius = OuterSphereRadius)
    {
        RectTransform thisRectTransform = button.GetComponent<RectTransform>();
        thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, subButtonSize);
        thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, subButtonSize);

        SphereSubButton sphereSubButton = button.GetComponent<SphereSubButton>();
        // The radii are updated before Init so that PlaceIcon uses the new values.
        sphereSubButton._innerSphereRadius = innerSphereRadius;
        sphereSubButton._outerSphereRadius = outerSphereRadius;

        sphereSubButton.Init(id, spherePosition, texture, callBack, backgroundImage);
        return sphereSubButton;
    }

    private void Init(string id, int spherePosition, Texture2D texture, UnityAction callBack, Image backgroundImage)
    {
        _id = id;
        _spherePosition = (spherePosition == 8) ? 0 : spherePosition;
        SetTexture(texture);
        _callBack = callBack;
        _sphereButtonBackgroundImage = backgroundImage;

        PlaceIcon();
    }

    /// <summary>
    /// Initial position of the button.
    /// </summary>
    private void PlaceIcon()
    {
        // Place icon to the center of clock sector
        Vector3 scale = new Vector3(1, 1, 1);
        // The scale is reset because reparenting can leave a non-unit local scale.
        gameObject.transform.localScale = scale;

        Vector3 pos = gameObject.transform.localPosition;
        pos.z = 0;

        // Midpoint of the ring. With the defaults, 90 + (200 - 90) / 2 = 145.
        float sectorCenterRadius = _innerSphereRadius + (_outerSphereRadius - _innerSphereRadius) / 2;

        // GetSphereSector returns 0 for the top-left sector, and here 0 maps to sector 8, the same
        // angle as that sector.
        int sectorCoefficient = _spherePosition;
        // spherePosition range <1,8>, because number can't start with zero and 0 is the number of undefined sector
        // If position is 0 set position to sector 8
        if (sectorCoefficient == 0)
        {
            sectorCoefficient = 8;
        }
        // Angle of the sector centre, counting clockwise from 12 o'clock. Sector 1 gives -45 +
        // 22.5 + 90 = 67.5 degrees, the middle of the first clockwise octant. Sector 8 gives 112.5
        // degrees.
        double rad = -Math.PI / 4 * sectorCoefficient + Math.PI / 8 + Math.PI / 2;

        pos.x = sectorCenterRadius * (float)Math.Cos(rad);
        pos.y = sectorCenterRadius * (float)Math.Sin(rad);
        gameObject.transform.localPosition = pos;
    }

    /// <summary>
    /// Checks whether the handle is in the sphere sector of this button.
    /// </summary>
    /// <param name="x"> X coordinate of handle's position.</param>
    /// <param name="y"> Y coordinate of handle's position.</param>
    /// <returns> True if the handle is in the sector of this button.</returns>
    public bool IsHit(float x, float y)
    {
        // This compares against GetSphereSector's 0 to 7 result. A button created with position 8
        // is stored as 0 by Init, which covers the top-left octant.
        if (_spherePosition == GetSphereSector(x, y))
        {
            return true;
        }
        return false;
    }

    public void OnHover()
    {
        FillSphereSector(_spherePosition, Colors.HoverBGColor);
    }

    public void OnHoverDown()
    {
        FillSphereSector(_spherePosition, Colors.PressedBGColor);
    }

    /// <summary>
    /// Clears the shared sector highlight by setting the fill to zero. The image is shared, so this
    /// also clears the highlight of any other button.
    /// </summary>
    public void ResetHover()
    {
        if (_sphereButtonBackgroundImage != null)
        {
            _sphereButtonBackgroundImage.fillAmount = 0f;
        }
    }

    public void InvokeCallback()
    {
        if (_callBack != null)
        {
            _callBack.Invoke();
        }
        else
        {
            // Falls back to the listeners added through SetCallback when no direct callback was
            // given.
            OnClick.Invoke();
        }
    }

    /// <summary>
    /// Sets the icon texture of the button.
    /// </summary>
    /// <param name="texture"> An icon shown on button.</param>
    public void SetTexture(Texture2D texture)
    {
        RawImage rawImage = gameObject.GetComponent<RawImage>();
        if (rawImage != null)
        {
            // Assigning a texture also resets the tint to the default icon colour.
            rawImage.color = Colors.DefaultIconColor;
            rawImage.texture = texture;
        }
    }

    public void SetColor(Color newColor)
    {
        RawImage rawImage = gameObject.GetComponent<RawImage>();
        if (rawImage != null)
        {
            rawImage.color = newColor;
        }
    }

    public void SetCallback(UnityAction callback)
    {
        // Replaces, rather than adds to, any earlier listener.
        OnClick.RemoveAllListeners();
        OnClick.AddListener(callback);
    }

    /// <summary>
    /// Get the sector of sphere where point P(x, y) is.
    /// </summary>
    /// <param name="x"> X coordinate of point P.</param>
    /// <param name="y"> Y coordinate of point P.</param>
    /// <returns> Sphere sector range(0, 7). Undefined sector is (-1).</returns>
    private int GetSphereSector(float x, float y)
    {
        Vector2 pointP = new Vector2(x, y);
        // The ring bounds are exclusive, so points exactly on either radius count as undefined
        // (-1).
        if (Math.Abs(pointP.magnitude) > _innerSphereRadius && Math.Abs(pointP.magnitude) < _outerSphereRadius)
        {
            // Octants go clockwise from the top: 1 is top-right, up to 0 at top-left. Ties where
            // |x| equals |y| fall to the horizontal-side octant.
            if (x < 0)
            {
                if (y < 0)
                {
                    if (Math.Abs(x) >= Math.Abs(y))
                    {
                        return 6;
                    }
                    return 5;
                }
                if (Math.Abs(x) >= Math.Abs(y))
                {
                    return 7;
                }
                return 0;
            }
            if (y < 0)
            {
                if (Math.Abs(x) >= Math.Abs(y))
                {
                    return 3;
                }
                return 4;
            }
            if (Math.Abs(x) >= Math.Abs(y))
            {
                return 2;
            }
            return 1;
        }
        return -1;
    }

    private void FillSphereSector(int sector, Color color)
    {
        if (_sphereButtonBackgroundImage != null)
        {
            // Highlights one eighth (0.125) of a Radial360 fill. Each pair of octants shares an
            // origin edge, and the fill direction picks which side of that edge is filled.
            _sphereButtonBackgroundImage.fillMethod = Image.FillMethod.Radial360;
            _sphereButtonBackgroundImage.color = color;
            _sphereButtonBackgroundImage.fillAmount = 0.125f;
            // Negative sectors, including the unset -1, clear the highlight instead of showing
            // one.
            if (sector < 0)
            {
                _sphereButtonBackgroundImage.fillAmount = 0f;
                return;
            }
            else if (sector >= 0 && sector <= 1)
            {
                // Sector 1 fills clockwise from the top, toward the right. Sector 0 fills
                // counter-clockwise, toward the left.
                _sphereButtonBackgroundImage.fillClockwise = (sector == 1) ? true : false;
                _sphereButtonBackgroundImage.fillOrigin = (int)Image.Origin360.Top;
            }
            else if (sector <= 3)
            {
                _sphereButtonBackgroundImage.fillClockwise = (sector == 3) ? true : false;
                _sphereButtonBackgroundImage.fillOrigin = (int)Image.Origin360.Right;
            }
            else if (sector <= 5)
            {
                _sphereButtonBackgroundImage.fillClockwise = (sector == 5) ? true : false;
                _sphereButtonBackgroundImage.fillOrigin = (int)Image.Origin360.Bottom;
            }
            else if (sector <= 7)
            {
                _sphereButtonBackgroundImage.fillClockwise = (sector == 7) ? true : false;
                _sphereButtonBackgroundImage.fillOrigin = (int)Image.Origin360.Left;
            }
            else
            {
                // Sectors above 7, such as position 8, get no highlight.
                _sphereButtonBackgroundImage.fillAmount = 0f;
            }
        }
    }
}
