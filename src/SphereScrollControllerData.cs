/*
 * Holds the settings for a circular scroll value controller: callbacks for value changes, value
 * and text conversion and leaving, an input field switch and length, inner and outer radii,
 * rotation, start and end sectors with their textures and colors, fill area colors, radii and
 * sprite, display text and handle look. It has no behaviour of its own; callers fill an instance
 * through its properties and other code reads them back. Fields start from the defaults in their
 * initializers, several of them taken from Colors.
 */
using System;
using UnityEngine;

/// <summary>
/// Class representing ScrollValueController.
/// </summary>
public class SphereScrollControllerData
{
    /// <summary>
    /// These string constants are public so other code can match object and sprite names; within
    /// this class only CircleSpriteName is read, as the default background sprite name.
    /// </summary>
    public const string StartTextureName = "StartTexture";
    public const string EndTextureName = "EndTexture";
    public const string FillAreaName = "FillArea";
    public const string BackgroundCircleName = "BackgroundCircle";
    public const string FillCircleName = "FillCircle";
    public const string OverheadCircleName = "OverheadCircle";
    public const string DisplayTextName = "DisplayText";
    public const string HandleName = "Handle";
    public const string InputFieldName = "InputField";
    public const string CircleSpriteName = "circlefull";

    /// <summary>
    /// The four delegate fields start null and nothing here invokes them, so any code reading the
    /// delegate properties has to allow for an unset callback.
    /// </summary>
    private ScrollValueCallbackDelegate _scrollValueDelegate;
    private ConvertToScrollValueDelegate _convertToScrollValueDelegate;
    private ConvertToScrollTextDelegate _convertToScrollTextDelegate;
    private LeaveScrollControllerDelegate _leaveScrollControllerDelegate;
    private bool _showInputField;
    /// <summary>
    /// Id and the initial input text default to String.Empty rather than null.
    /// </summary>
    private string _id = String.Empty;
    private float _innerSphereRadius;
    /// <summary>
    /// Only the outer radius has a nonzero default (1.0); the inner radius stays 0 until set, and
    /// no setter checks that inner stays below outer.
    /// </summary>
    private float _outerSphereRadius = 1.0f;
    private float _rotation = 22.5f;
    private float _initScrollValue;
    private string _initInputText = String.Empty;
    private int _maximumInputFieldTextLength;
    /// <summary>
    /// Both positions start at SpherePosition.Undefined, the enum's zero value, until a caller sets
    /// them.
    /// </summary>
    private SpherePosition _startSpherePosition;
    private SpherePosition _endSpherePosition;
    /// <summary>
    /// The texture fields hold references to the Texture2D objects passed in; assigning shares the
    /// object and does not copy it.
    /// </summary>
    private Texture2D _startTexture;
    private Texture2D _endTexture;
    private float _textureSize = 52f;
    /// <summary>
    /// Color defaults are read from the Colors class when each instance is built; Color32 is a
    /// struct, so each setter stores its own copy of the value.
    /// </summary>
    private Color32 _startTextureColor = Colors.ScrollControllerBGColor;
    private Color32 _endTextureColor = Colors.ScrollControllerBGColor;
    private Color32 _fillAreaBackgroundColor = Colors.ScrollControllerBGColor;
    private Color32 _fillAreaFillColor = Colors.ScrollControllerFillColor;
    private Color32 _fillAreaOverheadColor = Colors.ScrollControllerOverheadColor;
    /// <summary>
    /// Backing field of FillAreaBackgroundCircleName; it holds a sprite name and defaults to
    /// CircleSpriteName.
    /// </summary>
    private string _fillAreaBackgroundSprite = CircleSpriteName;
    /// <summary>
    /// Background ring defaults are 200 outer and 160 inner, while the fill sphere radii and
    /// MaxFillAmount stay 0 until a caller sets them.
    /// </summary>
    private float _fillAreaBackgroundOuterRadius = 200f;
    private float _fillAreaBackgroundInnerRadius = 160f;
    private float _fillAreaSphereOuterRadius;
    private float _fillAreaSphereInnerRadius;
    private float _maxFillAmount;
    private string _displayText = String.Empty;
    private Color32 _displayTextColor = Colors.ScrollControllerBGColor;
    private float _handleRadius = 40;
    private string _handleSpriteName = "circlehandle";
    private Color32 _handleColor = Colors.ScrollControllerHandleColor;

    /// <summary>
    /// Enumeration of spherical sectors where sub buttons can be placed.
    /// </summary>
    public enum SpherePosition
    {
        /// <summary>
        /// Undefined comes first, so it is the default value, and the eight named sectors cast to
        /// the integers 1 (Top) through 8 (TopLeft), going clockwise.
        /// </summary>
        Undefined,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        BottomLeft,
        Left,
        TopLeft
    };

    /// <summary>
    /// Every property below is a plain get and set over its backing field with no validation,
    /// clamping or change notification, so values reach readers exactly as assigned.
    /// </summary>
    public ScrollValueCallbackDelegate ScrollValueDelegate
    {
        get { return _scrollValueDelegate;}
        set { _scrollValueDelegate = value; }
    }

    public ConvertToScrollValueDelegate ConvertToScrollValueDelegate
    {
        get { return _convertToScrollValueDelegate; }
        set { _convertToScrollValueDelegate = value; }
    }

    public ConvertToScrollTextDelegate ConvertToScrollTextDelegate
    {
        get { return _convertToScrollTextDelegate; }
        set { _convertToScrollTextDelegate = value; }
    }
    
    public LeaveScrollControllerDelegate LeaveScrollControllerDelegate
    {
        get { return _leaveScrollControllerDelegate; }
        set { _leaveScrollControllerDelegate = value; }
    }

    public bool ShowInputField
    {
        get { return _showInputField; }
        set { _showInputField = value; }
    }

    public string Id
    {
        get { return _id; }
        set { _id = value; }
    }

    public float InnerSphereRadius
    {
        get { return _innerSphereRadius; }
        set { _innerSphereRadius = value; }
    }

    public float OuterSphereRadius
    {
        get { return _outerSphereRadius; }
        set { _outerSphereRadius = value; }
    }

    public float Rotation
    {
        get { return _rotation; }
        set { _rotation = value; }
    }

    public float InitScrollValue
    {
        get { return _initScrollValue; }
        set { _initScrollValue = value; }
    }

    public string InitInputText
    {
        get { return _initInputText; }
        set { _initInputText = value; }
    }

    public int MaximumInputFieldTextLength
    {
        get { return _maximumInputFieldTextLength; }
        set { _maximumInputFieldTextLength = value; }
    }

    public SpherePosition StartSpherePosition
    {
        get { return _startSpherePosition; }
        set { _startSpherePosition = value; }
    }

    public SpherePosition EndSpherePosition
    {
        get { return _endSpherePosition; }
        set { _endSpherePosition = value; }
    }

    public Texture2D StartTexture
    {
        get { return _startTexture; }
        set { _startTexture = value; }
    }

    public Texture2D EndTexture
    {
        get { return _endTexture; }
        set { _endTexture = value; }
    }

    public float TextureSize
    {
        get { return _textureSize; }
        set { _textureSize = value; }
    }

    public Color32 StartTextureColor
    {
        get { return _startTextureColor;}
        set { _startTextureColor = value; }
    }

    public Color32 EndTextureColor
    {
        get { return _endTextureColor; }
        set { _endTextureColor = value; }
    }

    public Color32 FillAreaBackgroundColor
    {
        get { return _fillAreaBackgroundColor; }
        set { _fillAreaBackgroundColor = value; }
    }

    public Color32 FillAreaFillColor
    {
        get { return _fillAreaFillColor; }
        set { _fillAreaFillColor = value; }
    }

    public Color32 FillAreaOverheadColor
    {
        get { return _fillAreaOverheadColor; }
        set { _fillAreaOverheadColor = value; }
    }

    /// <summary>
    /// The property name says circle, but it reads and writes _fillAreaBackgroundSprite, the
    /// background sprite name.
    /// </summary>
    public string FillAreaBackgroundCircleName
    {
        get { return _fillAreaBackgroundSprite; }
        set { _fillAreaBackgroundSprite = value; }
    }

    public float FillAreaBackgroundOuterRadius
    {
        get { return _fillAreaBackgroundOuterRadius; }
        set { _fillAreaBackgroundOuterRadius = value; }
    }

    public float FillAreaBackgroundInnerRadius
    {
        get { return _fillAreaBackgroundInnerRadius; }
        set { _fillAreaBackgroundInnerRadius = value; }
    }

    public float FillAreaSphereOuterRadius
    {
        get { return _fillAreaSphereOuterRadius; }
        set { _fillAreaSphereOuterRadius = value; }
    }

    public float FillAreaSphereInnerRadius
    {
        get { return _fillAreaSphereInnerRadius; }
        set { _fillAreaSphereInnerRadius = value; }
    }

    public float MaxFillAmount
    {
        get { return _maxFillAmount; }
        set { _maxFillAmount = value; }
    }

    public string DisplayText
    {
        get { return _displayText; }
        set { _displayText = value; }
    }

    public Color32 DisplayTextColor
    {
        get { return _displayTextColor; }
        set { _displayTextColor = value; }
    }

    public float HandleRadius
    {
        get { return _handleRadius; }
        set { _handleRadius = value; }
    }

    public string HandleSpriteName
    {
        get { return _handleSpriteName; }
        set { _handleSpriteName = value; }
    }

    public Color32 HandleColor
    {
        get { return _handleColor; }
        set { _handleColor = value; }
    }
}
