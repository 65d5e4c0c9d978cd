/*
 * Runs a ring-shaped slider whose value, 0 to 100, fills an arc between two of eight 45-degree
 * positions around a circle. A static factory builds the child objects, and Init or
 * ReInitSphereSubController styles them from a SphereScrollControllerData. Every method finds its
 * children again by name through GUIHelper, and each is a no-op when a child is missing. Input
 * comes in three ways: IsHit tests a raycast click on the handle or the arc, Update follows the
 * pointer while the handle is grabbed, and the input field validates and parses typed text. Each
 * path ends in SetScrollValue and the data object's ScrollValueDelegate. The _setScrollValue flag
 * keeps text that the code writes itself from being parsed back as user input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class SphereScrollController : MonoBehaviour
{
	/// <summary>
	/// Configuration shared by every method; Init and ReInitSphereSubController write clamped radii
	/// and InitScrollValue back into this object.
	/// </summary>
	private SphereScrollControllerData _scrollControllerData;
	/// <summary>
	/// Grab state of the handle: each handle hit flips it, Update drags the value while it is true,
	/// and Leave and OnHoverInputField clear it.
	/// </summary>
	private bool _isHandleHit = false;
	/// <summary>
	/// Receives tooltip visibility from Update; ReInitSphereSubController leaves it unchanged.
	/// </summary>
	private SphereButton _parent;

	/// <summary>
	/// The whole controller is turned by this angle in Start, which is half of one 45-degree
	/// position step. Placement, hit testing and handle math subtract or compensate for it.
	/// </summary>
	private float _internalRotation = 22.5f;
	/// <summary>
	/// Last hit point after CalculateHitPoint has rotated it into the FillArea's frame; IsHandleHit
	/// compares it with the handle's local position.
	/// </summary>
	private Vector2 _lastHitPoint = Vector2.zero;

	// When ScrollValue is set by Player via InputField.
	// E.g. Set this value to false, when the value is set by
	// script or Connection.
	private bool _setScrollValue = true;

	public Vector2 LastHitPoint
	{
		get
		{
			return _lastHitPoint;
		}

		private set
		{
			_lastHitPoint = value;
		}
	}

	/// <summary>
	/// Returns an empty string rather than null when no input field child exists, so Leave can test
	/// it without a null check.
	/// </summary>
	public string InputFieldText
	{
		get
		{
			var inputField = InputField;

			if (inputField != null)
			{
				return inputField.text;
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Looks the child up on every access, so callers always see the current object, or null after
	/// it is gone.
	/// </summary>
	private InputField InputField
	{
		get
		{
			var child = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "InputField");

			if (child != null)
			{
				return child.GetComponent<InputField>();
			}
			return null;
		}
	}

	/// <summary>
	/// A selection exists when the anchor and focus indices differ; a bare caret has equal indices
	/// and counts as no selection.
	/// </summary>
	private bool IsInputTextSelected
	{
		get
		{
			var inputField = InputField;

			if (inputField != null)
			{

				int startSelectionPos = inputField.selectionAnchorPosition;
				int endSelectionPos = inputField.selectionFocusPosition;

				int selectDiffAbs = System.Math.Abs(startSelectionPos - endSelectionPos);

				if (selectDiffAbs > 0)
				{
					return true;
				}
			}
			return false;
		}
	}

	private bool IsInputFieldFocused
	{
		get
		{
			var inputField = InputField;

			if (inputField != null)
			{
				return inputField.isFocused;
			}
			return false;
		}
	}

	private bool IsDragging
	{
		get
		{
			return Input.GetMouseButton(0);
		}
	}

	/// <summary>
	/// Builds the child hierarchy before adding the component, because Init looks the children up
	/// by name right away. Start later reads the data that Init stored.
	/// </summary>
	public static SphereScrollController CreateSphereSubScrollController(
		GameObject parent,
		SphereScrollControllerData initData,
		SphereButton buttonParent)
	{
		GameObject subController = new GameObject(initData.Id);

		CreateSubTextureGameObject(subController, "StartTexture");
		CreateSubTextureGameObject(subController, "EndTexture");
		CreateFillAreaGameObject(subController, "FillArea");
		CreateSubTextGameObject(subController, "DisplayText");
		// The input field is always created, but it is only activated when ShowInputField is set.
		CreateSubInputFieldGameObject(subController, "InputField", initData.ShowInputField);

		// Parented with unit scale and zero offset so that all radii in the data are in the
		// parent's local units.
		subController.transform.parent = parent.transform;
		subController.gameObject.transform.localScale = new Vector3(1, 1, 1);
		subController.gameObject.transform.localPosition = Vector3.zero;

		var scrollController = subController.AddComponent<SphereScrollController>();
		scrollController.Init(initData, buttonParent);
		return scrollController;
	}

	/// <summary>
	/// A null texture shrinks the image to size 0 instead of removing it, so a later call with a
	/// texture shows it again.
	/// </summary>
	public void SetStartTexture(Texture2D texture)
	{
		var startControlGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "StartTexture");

		if (startControlGameObject != null && texture != null)
		{
			SetTextureToRawImage(startControlGameObject, texture);
			PlaceGameObjectByPosition(startControlGameObject, _scrollControllerData.StartSpherePosition);
			SetSizeToRectTransform(startControlGameObject, _scrollControllerData.TextureSize);
		}
		else if (startControlGameObject != null)
		{
			// Hide image, when no texture is given.
			SetSizeToRectTransform(startControlGameObject, 0);
		}
	}

	public void SetEndTexture(Texture2D texture)
	{
		var endControlGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "EndTexture");

		if (endControlGameObject != null && texture != null)
		{
			SetTextureToRawImage(endControlGameObject, texture);
			PlaceGameObjectByPosition(endControlGameObject, _scrollControllerData.EndSpherePosition);
			SetSizeToRectTransform(endControlGameObject, _scrollControllerData.TextureSize);
		}
		else if (endControlGameObject != null)
		{
			// Hide image, when no texture is given.
			SetSizeToRectTransform(endControlGameObject, 0);
		}
	}

	public void SetTextureColors(Color color)
	{
		SetStartTextureColor(color);
		SetEndTextureColor(color);
	}

	public void SetStartTextureColor(Color color)
	{
		var startTextureGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "StartTexture");

		if (startTextureGameObject != null)
		{
			SetColorToRawImage(startTextureGameObject, color);
		}
	}
	

	public void SetEndTextureColor(Color color)
	{
		var endTextureGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "EndTexture");

		if (endTextureGameObject != null)
		{
			SetColorToRawImage(endTextureGameObject, color); 
		}
	}

	/// <summary>
	/// The same value sets both the RectTransform size and the sprite's pixels-per-unit.
	/// </summary>
	public void SetFillAreaBackgroundSprite(string spriteName, float circleSize)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			var backgroundCircleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "BackgroundCircle");
			if (backgroundCircleGameObject != null)
			{
				Singleton<GUIHelper>.Instance.SetSizesToRectTransform(backgroundCircleGameObject, new Vector2(circleSize, circleSize));
				SetSpriteToImage(backgroundCircleGameObject, spriteName, circleSize);
			}
		}
	}

	/// <summary>
	/// A background color with alpha 0 is ignored and the previous background color stays. Fill and
	/// overhead colors are always applied.
	/// </summary>
	public void SetFillAreaColors(Color backgroundColor, Color fillColor, Color overheadColor)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			// Only, if background color is not transparent (alpha == 0.0f)
			if (backgroundColor.a > 0.0f)
			{
				var backgroundCircleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "BackgroundCircle");
				if (backgroundCircleGameObject != null)
				{
					SetColorToImage(backgroundCircleGameObject, backgroundColor);
				}
			}

			var fillCircleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "FillCircle");
			if (fillCircleGameObject != null)
			{
				SetColorToImage(fillCircleGameObject, fillColor);
			}

			var overheadCircleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "OverheadCircle");
			if (overheadCircleGameObject != null)
			{
				SetColorToImage(overheadCircleGameObject, overheadColor);
			}
		}
	}

	/// <summary>
	/// With no arguments this sets the full value 100. The value is clamped before use. The text
	/// branch writes the given text, or, if setScrollText is set, text formatted from the value;
	/// otherwise the field is left alone.
	/// </summary>
	public void SetScrollValue(float scrollValue = 100.0f, string inputFieldText = "", bool setScrollText = false)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			var fillCircleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "FillCircle");
			if (fillCircleGameObject != null)
			{
				if (scrollValue > 100)
				{
					scrollValue = 100;
				}
				else if (scrollValue < 0)
				{
					scrollValue = 0;
				}

				// The value is scaled to the arc's share of the circle. For example, value 50 on
				// an arc of 0.75 gives a fill of 0.375, which drives both the FillCircle and the
				// handle.
				float maxCircleFillAmount = GetMaxCircleFillAmount(_scrollControllerData.StartSpherePosition, _scrollControllerData.EndSpherePosition);
				float newFillValue = (scrollValue / 100.0f) * maxCircleFillAmount;

				SetCircleFillAmount(fillCircleGameObject, newFillValue);
				SetHandlePosition(newFillValue);
			}
		}

		if (!string.IsNullOrEmpty(inputFieldText))
		{
			SetInputFieldText(inputFieldText);
		}
		else if (setScrollText)
		{
			// The conversion delegate may refuse a value; then the field keeps its old text.
			if (_scrollControllerData.ConvertToScrollTextDelegate != null)
			{
				string scrollText = string.Empty;
				bool success = _scrollControllerData.ConvertToScrollTextDelegate(scrollValue, out scrollText);

				if (success)
				{
					SetInputFieldText(scrollText);
				}
			}
			else
			{
				// Without a delegate the value is written with two decimals, e.g. 37.5 becomes
				// "37.50".
				SetInputFieldText(scrollValue.ToString("F2"));
			}
		}
	}

	public void SetDisplayText(string text)
	{
		var displayTextGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "DisplayText");

		if (displayTextGameObject != null)
		{
			if (text == null)
			{
				text = string.Empty;
			}

			var displayText = displayTextGameObject.GetComponent<Text>();

			// Assigns only on change, so repeated calls with the same text do not touch the Text
			// component.
			if (displayText != null && !displayText.text.Equals(text))
			{
				displayText.text = text;
			}
		}
	}

	/// <summary>
	/// Does nothing when the input field is hidden. A null text is treated as empty.
	/// </summary>
	public void SetInputFieldText(string text)
	{
		if (_scrollControllerData.ShowInputField)
		{
			if (text == null)
			{
				text = string.Empty;
			}

			var inputField = InputField;

			if (inputField != null && !inputField.text.Equals(text))
			{
				// Cleared only when the text really changes. The value-changed handler sees false,
				// skips parsing, and sets the flag back to true.
				_setScrollValue = false;

				inputField.text = text;
			}
		}
	}

	public void SetDisplayTextColors(Color color)
	{
		var displayTextGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "DisplayText");

		if (displayTextGameObject != null)
		{
			SetColorToText(displayTextGameObject, color);
		}
	}

	public void SetHandleColor(Color32 color)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			var handleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "Handle");

			if (handleGameObject != null)
			{
				SetColorToImage(handleGameObject, color);
			}
		}
	}

	/// <summary>
	/// Releases the handle and tidies the field text. The leave delegate may rewrite the text
	/// through its ref argument and is applied only when it returns true; without a delegate, empty
	/// text becomes "0".
	/// </summary>
	public void Leave()
	{
		_isHandleHit = false;

		if (_scrollControllerData.ShowInputField)
		{
			string inputText = InputFieldText;

			// Test, if a valid ScrollValue can be get from the InputField, with given delegate.
			if (_scrollControllerData.LeaveScrollControllerDelegate != null)
			{
				bool success = _scrollControllerData.LeaveScrollControllerDelegate(ref inputText);

				if (success)
				{
					SetInputFieldText(inputText);
				}
			}
			else if (string.IsNullOrEmpty(inputText))
			{
				SetInputFieldText("0");
			}
		}
	}

	/// <summary>
	/// The handle test runs first, and a handle hit flips the grab state. Only a click off the
	/// handle reaches the arc test, which may move the value right away.
	/// </summary>
	public bool IsHit()
	{
		bool isHit = false;
		// The raw controller-local point is kept for the arc test, which works with angles in the
		// controller frame. The rotated copy stored in LastHitPoint serves the handle test.
		Vector2 hitPoint = GetLocalHitPointFromRaycast();
		CalculateHitPoint(hitPoint);

		// Has player clicked on Handle?
		if (IsHandleHit())
		{
			isHit = true;
		}
		// Has player clicked in "Fill Area"?
		else if (IsFillAreaHit(hitPoint))
		{
			isHit = true;
		}

		return isHit;
	}

	/// <summary>
	/// Tests an axis-aligned square of side HandleRadius centered on the handle, with strict
	/// comparisons, so a point exactly on the edge misses.
	/// </summary>
	private bool IsHandleHit()
	{
		bool isHandleHit = false;
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			var handleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "Handle");

			if (handleGameObject != null)
			{
				Vector2 handlePosition = (Vector2)handleGameObject.transform.localPosition;
				float halfHandleRadius = _scrollControllerData.HandleRadius / 2;

				if ((handlePosition.x + halfHandleRadius) > LastHitPoint.x)
				{
					if ((handlePosition.x - halfHandleRadius) < LastHitPoint.x)
					{
						if ((handlePosition.y + halfHandleRadius) > LastHitPoint.y)
						{
							if ((handlePosition.y - halfHandleRadius) < LastHitPoint.y)
							{
								isHandleHit = true;
								// Toggling, rather than setting, means one click grabs the handle
								// and the next click on it releases it.
								_isHandleHit = !_isHandleHit;
							}
						}
					}
				}
			}
		}
		return isHandleHit;
	}

	/// <summary>
	/// The point must lie within the ring between the inner and outer radii. Its clockwise angle
	/// from straight up is then shifted by the internal rotation and tested against the arc's start
	/// and end angles.
	/// </summary>
	private bool IsFillAreaHit(Vector2 coord)
	{
		bool isFill = false;

		if (System.Math.Abs(coord.magnitude) >= _scrollControllerData.FillAreaSphereInnerRadius
			&& System.Math.Abs(coord.magnitude) <= _scrollControllerData.FillAreaSphereOuterRadius)
		{
			// Only the direction of this up vector matters to SignedAngle, not its length.
			Vector2 x = new Vector2(0, _scrollControllerData.FillAreaBackgroundInnerRadius);

			// From clock-wise angle to counter-clock-wise angle by multiply with -1.0f.
			float hitAngle = -1.0f * Vector2.SignedAngle(x, coord);
			hitAngle -= _internalRotation;
			hitAngle = ResetAngleToRange(hitAngle);

			// The arc starts at the start position's angle plus the data rotation. For example, a
			// start of 90 degrees with an arc of 0.5 ends at 270 degrees, and a start of 300 with
			// an arc of 0.25 wraps to 30.
			float rotationValue = GetRotationValueWithDataRotation(_scrollControllerData.StartSpherePosition);
			float circleFillAmount = GetMaxCircleFillAmount(_scrollControllerData.StartSpherePosition, _scrollControllerData.EndSpherePosition);
			float startAngle = rotationValue;

			startAngle = ResetAngleToRange(startAngle);
			float endAngle = startAngle + (360.0f * circleFillAmount);

			endAngle = ResetAngleToRange(endAngle);

			if (IsInAngleRange(startAngle, endAngle, hitAngle))
			{
				isFill = true;

				// The offset from the arc start is wrapped so that a hit past the 360-degree seam
				// still gives a positive angle, e.g. 20 - 300 = -280 becomes 80.
				float diffAngle = hitAngle - startAngle;
				diffAngle = ResetAngleToRange(diffAngle);

				OnClicked(diffAngle);
			}
		}
		return isFill;
	}

	/// <summary>
	/// Converts the InputManager's last raycast hit from world space into this controller's local
	/// space; the z part is dropped by the Vector2 return.
	/// </summary>
	private Vector2 GetLocalHitPointFromRaycast()
	{
		RaycastHit hit = Singleton<InputManager>.Instance.GetLastRaycastHit();
		Vector3 hitPoint = this.transform.InverseTransformPoint(hit.point);
		return hitPoint;
	}

	/// <summary>
	/// Rotates the point counter-clockwise by the internal rotation plus the start rotation. This
	/// undoes the rotation Start gives the FillArea, so the result is in the handle's frame.
	/// </summary>
	private void CalculateHitPoint(Vector2 hitPoint)
	{
		double angle = DegToRad(_internalRotation + GetRotationValueWithDataRotation(_scrollControllerData.StartSpherePosition));

		_lastHitPoint.x = hitPoint.x * (float)Math.Cos(angle) - hitPoint.y * (float)Math.Sin(angle);
		_lastHitPoint.y = hitPoint.x * (float)Math.Sin(angle) + hitPoint.y * (float)Math.Cos(angle);
	}

	/// <summary>
	/// When start is below end the arc is a plain interval. Otherwise it crosses 0 degrees, and the
	/// angle must be past start or before end, e.g. start 300, end 30 accepts 350 and 10.
	/// </summary>
	private bool IsInAngleRange(float startAngle, float endAngle, float checkAngle)
	{
		bool success = false;

		if (startAngle < endAngle)
		{
			if (checkAngle >= startAngle && checkAngle <= endAngle)
			{
				success = true;
			}
		}
		else
		{
			if (checkAngle >= startAngle || checkAngle <= endAngle)
			{
				success = true;
			}
		}

		return success;
	}

	/// <summary>
	/// Wraps by at most one turn, so only inputs from -360 to 720 land in 0 to 360. Exactly 360
	/// stays 360.
	/// </summary>
	private float ResetAngleToRange(float angle)
	{
		if (angle < 0.0f)
		{
			angle += 360.0f;
		}

		else if (angle > 360.0f)
		{
			angle -= 360.0f;
		}

		return angle;
	}

	/// <summary>
	/// The order matters. The ring radii are filled in first, because SetFillAreaRange places the
	/// handle with them. The handlers are registered before the initial text is written, and that
	/// write is not parsed back because SetInputFieldText clears _setScrollValue.
	/// </summary>
	private void Init(SphereScrollControllerData sphereScrollControllerData, SphereButton buttonParent)
	{
		_scrollControllerData = sphereScrollControllerData;
		_parent = buttonParent;

		// FillArea circle radius definition via background image.
		if (_scrollControllerData.FillAreaSphereInnerRadius <= 0.0f
			|| _scrollControllerData.FillAreaSphereOuterRadius <= 0.0f)
		{
			// When either ring radius is missing, both are taken as half the background sizes,
			// since those sizes are used as diameters.
			_scrollControllerData.FillAreaSphereInnerRadius = _scrollControllerData.FillAreaBackgroundInnerRadius / 2.0f;
			_scrollControllerData.FillAreaSphereOuterRadius = _scrollControllerData.FillAreaBackgroundOuterRadius / 2.0f;
		}

		// set sprites of start and end texture
		// Set sprites of background and fill texture
		SetStartTexture(_scrollControllerData.StartTexture);
		SetEndTexture(_scrollControllerData.EndTexture);

		// Set colors of start and end texture
		SetStartTextureColor(_scrollControllerData.StartTextureColor);
		SetEndTextureColor(_scrollControllerData.EndTextureColor);

		// The background and fill circles get the outer size, while the overhead circle gets the
		// inner size.
		SetFillAreaSprites(_scrollControllerData.FillAreaBackgroundCircleName,
						   _scrollControllerData.FillAreaBackgroundOuterRadius,
						   _scrollControllerData.FillAreaBackgroundOuterRadius,
						   _scrollControllerData.FillAreaBackgroundInnerRadius);

		// Set background fill color and fill color
		SetFillAreaColors(_scrollControllerData.FillAreaBackgroundColor,
						  _scrollControllerData.FillAreaFillColor,
						  _scrollControllerData.FillAreaOverheadColor);

		// Set start and end point of complete scroll range
		SetFillAreaRange(_scrollControllerData.StartSpherePosition, _scrollControllerData.EndSpherePosition);

		// Init and set color of display text
		InitText();
		SetDisplayText(_scrollControllerData.DisplayText);
		SetDisplayTextColors(_scrollControllerData.DisplayTextColor);

		InitInputField();
		SetInputFieldText(_scrollControllerData.InitInputText);

		InitHandle();
		SetHandleColor(_scrollControllerData.HandleColor);
	}

	/// <summary>
	/// Returns null when the object has no SphereScrollController. It repeats the Init sequence on
	/// the new data, but the parent button is kept from the first Init.
	/// </summary>
	public static SphereScrollController ReInitSphereSubController(GameObject scrollControllerObject, SphereScrollControllerData sphereScrollControllerData)
	{
		var scrollController = scrollControllerObject.GetComponent<SphereScrollController>();
		if (scrollController)
		{
			scrollController._scrollControllerData = sphereScrollControllerData;

			// FillArea circle radius definition via background image.
			if (sphereScrollControllerData.FillAreaSphereInnerRadius <= 0.0f
				|| sphereScrollControllerData.FillAreaSphereOuterRadius <= 0.0f)
			{
				sphereScrollControllerData.FillAreaSphereInnerRadius = sphereScrollControllerData.FillAreaBackgroundInnerRadius / 2.0f;
				sphereScrollControllerData.FillAreaSphereOuterRadius = sphereScrollControllerData.FillAreaBackgroundOuterRadius / 2.0f;
			}

			// set sprites of start and end texture
			// Set sprites of background and fill texture
			scrollController.SetStartTexture(sphereScrollControllerData.StartTexture);
			scrollController.SetEndTexture(sphereScrollControllerData.EndTexture);

			// Set colors of start and end texture
			scrollController.SetStartTextureColor(sphereScrollControllerData.StartTextureColor);
			scrollController.SetEndTextureColor(sphereScrollControllerData.EndTextureColor);

			scrollController.SetFillAreaSprites(sphereScrollControllerData.FillAreaBackgroundCircleName,
							   sphereScrollControllerData.FillAreaBackgroundOuterRadius,
							   sphereScrollControllerData.FillAreaBackgroundOuterRadius,
							   sphereScrollControllerData.FillAreaBackgroundInnerRadius);

			// Set background fill color and fill color
			scrollController.SetFillAreaColors(sphereScrollControllerData.FillAreaBackgroundColor,
							  sphereScrollControllerData.FillAreaFillColor,
							  sphereScrollControllerData.FillAreaOverheadColor);

			// Set start and end point of complete scroll range
			scrollController.SetFillAreaRange(sphereScrollControllerData.StartSpherePosition, sphereScrollControllerData.EndSpherePosition);

			// Init and set color of display text
			scrollController.InitText();
			scrollController.SetDisplayText(sphereScrollControllerData.DisplayText);
			scrollController.SetDisplayTextColors(sphereScrollControllerData.DisplayTextColor);

			scrollController.InitInputField();
			scrollController.SetInputFieldText(sphereScrollControllerData.InitInputText);

			scrollController.InitHandle();
			scrollController.SetHandleColor(sphereScrollControllerData.HandleColor);
		}

		return scrollController;
	}

	private void InitText()
	{
		var displayTextGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "DisplayText");

		if (displayTextGameObject != null)
		{
			// The display text always sits at the Bottom position slot on the ring.
			PlaceGameObjectByPosition(displayTextGameObject, SphereScrollControllerData.SpherePosition.Bottom);
		}
	}

	private void InitInputField()
	{
		if (_scrollControllerData.ShowInputField)
		{
			InputField inputField = InputField;

			if (inputField != null)
			{
				// Placed at a fixed local offset and turned back by the internal rotation, so the
				// field appears unrotated despite the controller's rotation in Start.
				inputField.transform.localScale = new Vector2(1, 1);
				inputField.transform.localPosition = new Vector3(-50, -120, 0);
				inputField.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, _internalRotation * -1.0f));

                InputField field = inputField.GetComponentInChildren<InputField>();
                field.inputType = UnityEngine.UI.InputField.InputType.Standard;
                field.contentType = UnityEngine.UI.InputField.ContentType.Standard;
				// The character limit comes from the data object; validation of each typed
				// character is done by OnInputFieldValidate.
				field.characterLimit = _scrollControllerData.MaximumInputFieldTextLength;
                	
				// Handlers are removed before being added, so calling
				// ReInitSphereSubController again does not add them twice.
				field.onValidateInput -= OnInputFieldValidate;
				field.onValidateInput += OnInputFieldValidate;
                field.onValueChanged.RemoveListener(OnInputFieldValueChanged);
                field.onValueChanged.AddListener(OnInputFieldValueChanged);

                // The hover listener clears the grab state, so moving onto the field stops any
                // handle drag.
                InputItem inputItem = base.GetComponentInChildren<InputItem>();
				inputItem.OnEnter.RemoveListener(OnHoverInputField);
				inputItem.OnEnter.AddListener(OnHoverInputField);
			}
		}
	}

	private void InitHandle()
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			var handleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "Handle");

			if (handleGameObject != null)
			{
				// A fill of 1 shows the handle image as a full disk rather than as an arc.
				SetCircleFillAmount(handleGameObject, 1.0f);

				Singleton<GUIHelper>.Instance.SetSizesToRectTransform(handleGameObject, new Vector2(_scrollControllerData.HandleRadius, _scrollControllerData.HandleRadius));
				SetSpriteToImage(handleGameObject, _scrollControllerData.HandleSpriteName, _scrollControllerData.HandleRadius);
			}
		}
	}

	/// <summary>
	/// Converts a fill amount to a point on the ring's middle circle, clockwise from the top. The
	/// internal rotation times four is 90 degrees, so fill 0 gives angle 90 at (0, r) and fill 0.25
	/// gives angle 0 at (r, 0). This matches the Radial360 fill from Top set up in
	/// CreateCircleGameObject.
	/// </summary>
	private void SetHandlePosition(float positionOnCircle)
	{
		double fillAngle = positionOnCircle * 360.0f - (4.0f * _internalRotation);

		fillAngle = DegToRad(fillAngle);

		// Invert to get counter-clock-wise numbers.
		fillAngle *= -1;

		// circle center radius = r = (r1 + r2) / 2
		float r = (_scrollControllerData.FillAreaSphereInnerRadius + _scrollControllerData.FillAreaSphereOuterRadius) / 2.0f;

		float x = r * (float)Math.Cos(fillAngle);
		float y = r * (float)Math.Sin(fillAngle);

		SetHandlePosition(new Vector2(x, y));
	}

	private void SetHandlePosition(Vector2 position)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			var handleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "Handle");

			if (handleGameObject != null)
			{
				handleGameObject.transform.localPosition = new Vector3(position.x, position.y, 0);
			}
		}
	}

	/// <summary>
	/// The fill and overhead circles always use the "circlefull" icon; only the background sprite
	/// name is configurable.
	/// </summary>
	private void SetFillAreaSprites(string backgroundCircleName, float backgroundCircleSize, float fillCircleSize, float overheadCircleSize)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			SetFillAreaBackgroundSprite(backgroundCircleName, backgroundCircleSize);

			var fillCircleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "FillCircle");
			if (fillCircleGameObject != null)
			{
				Singleton<GUIHelper>.Instance.SetSizesToRectTransform(fillCircleGameObject, new Vector2(fillCircleSize, fillCircleSize));
				SetSpriteToImage(fillCircleGameObject, "circlefull", fillCircleSize);
			}
			var overheadCircleGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "OverheadCircle");
			if (overheadCircleGameObject != null)
			{
				Singleton<GUIHelper>.Instance.SetSizesToRectTransform(overheadCircleGameObject, new Vector2(overheadCircleSize, overheadCircleSize));
				SetSpriteToImage(overheadCircleGameObject, "circlefull", overheadCircleSize);
			}
		}
	}

	/// <summary>
	/// The background and overhead circles are cut to the arc length. The clamped initial value
	/// then sets the fill circle and the handle.
	/// </summary>
	private void SetFillAreaRange(SphereScrollControllerData.SpherePosition startPosition, SphereScrollControllerData.SpherePosition endPosition)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			// Circle size
			float circleFillAmount = GetMaxCircleFillAmount(startPosition, endPosition);

			var backgroundCircle = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "BackgroundCircle");
			if (backgroundCircle != null)
			{
				SetCircleFillAmount(backgroundCircle, circleFillAmount);
			}

			// Init scroll value
			if (_scrollControllerData.InitScrollValue < 0)
			{
				// The clamped value is written back into the shared data object, not only used
				// locally.
				_scrollControllerData.InitScrollValue = 0;
			}
			else if (_scrollControllerData.InitScrollValue > 100)
			{
				_scrollControllerData.InitScrollValue = 100;
			}

			SetScrollValue(_scrollControllerData.InitScrollValue);

			var overheadCircle = Singleton<GUIHelper>.Instance.GetChildFromGameObject(fillAreaGameObject, "OverheadCircle");
			if (overheadCircle != null)
			{
				SetCircleFillAmount(overheadCircle, circleFillAmount);
			}
		}
	}

	/// <summary>
	/// Each child gets its own overriding Canvas so its sorting layer decides the draw order:
	/// textures on "BetweenUIAndInFront", circles on "UI", the handle on "InFrontOfUI" and the text
	/// on "TopMost".
	/// </summary>
	private static void CreateSubTextureGameObject(GameObject scrollControl, string name)
	{
		GameObject child = new GameObject(name);

		child.AddComponent<RawImage>();

		var canvas = child.AddComponent<Canvas>();
		canvas.overrideSorting = true;
		canvas.sortingLayerName = "BetweenUIAndInFront";

		child.transform.parent = scrollControl.transform;
	}

	/// <summary>
	/// The circles are created in this order under a child always named "FillArea", which is the
	/// name every lookup uses.
	/// </summary>
	private static void CreateFillAreaGameObject(GameObject scrollControl, string name)
	{
		GameObject child = new GameObject("FillArea");

		// Background circle
		CreateCircleGameObject(child, "BackgroundCircle", "UI");

		// Fill circle
		CreateCircleGameObject(child, "FillCircle", "UI");

		// Overhead circle
		CreateCircleGameObject(child, "OverheadCircle", "UI");

		// Handle
		CreateCircleGameObject(child, "Handle", "InFrontOfUI");

		child.transform.parent = scrollControl.transform;
	}

	private static GameObject CreateCircleGameObject(GameObject parent, string circleName, string sortingLayer)
	{
		GameObject child = new GameObject(circleName);

		// A Radial360 fill from Top, clockwise, makes fillAmount a share of the circle starting at
		// twelve o'clock.
		Image circleImage = child.AddComponent<Image>();
		circleImage.type = Image.Type.Filled;
		circleImage.fillMethod = Image.FillMethod.Radial360;
		circleImage.fillOrigin = (int)Image.Origin360.Top;
		circleImage.fillClockwise = true;

		var canvas = child.AddComponent<Canvas>();
		canvas.overrideSorting = true;
		canvas.sortingLayerName = sortingLayer;

		child.transform.parent = parent.transform;

		return child;
	}

	/// <summary>
	/// The text box is 160 by 80 and best-fit sizing shrinks text down to size 3 to fit it.
	/// </summary>
	private static void CreateSubTextGameObject(GameObject scrollControl, string name)
	{
		GameObject child = new GameObject(name);
		Text childText = child.AddComponent<Text>();
		childText.font = Resources.Load("Fonts/RobotoCondensed-Bold") as Font;
		childText.fontSize = 40;
		childText.resizeTextForBestFit = true;
		childText.resizeTextMinSize = 3;
		childText.resizeTextMaxSize = 40;
		childText.alignment = TextAnchor.MiddleCenter;

		var canvas = child.AddComponent<Canvas>();
		canvas.overrideSorting = true;
		canvas.sortingLayerName = "TopMost";

		Singleton<GUIHelper>.Instance.SetSizesToRectTransform(child, new Vector2(160, 80));

		child.transform.parent = scrollControl.transform;
	}

	/// <summary>
	/// Clones the "InputField" template and renames the clone, so name-based lookups find it. When
	/// the template is missing, no field exists and every input field method does nothing.
	/// </summary>
	private static void CreateSubInputFieldGameObject(GameObject scrollControl, string name, bool activate)
	{
		var inputField = Singleton<TemplateManager>.Instance.GetTemplate("InputField");

		if (inputField != null)
		{
			GameObject actInputField = GameObject.Instantiate(inputField);

			if (actInputField != null)
			{
				actInputField.transform.parent = scrollControl.transform;
				actInputField.name = name;

				actInputField.SetActive(activate);
			}
		}
	}

	/// <summary>
	/// Places the object on the middle circle between InnerSphereRadius and OuterSphereRadius. The
	/// angle falls 45 degrees per enum step from 112.5 degrees, e.g. value 0 gives 112.5 and value
	/// 1 gives 67.5.
	/// </summary>
	private void PlaceGameObjectByPosition(GameObject textureGameObject, SphereScrollControllerData.SpherePosition position)
	{
		textureGameObject.transform.localScale = new Vector3(1, 1, 1);
		Vector3 newPostion = textureGameObject.transform.localPosition;
		newPostion.z = 0;

		float r = _scrollControllerData.InnerSphereRadius + ((_scrollControllerData.OuterSphereRadius - _scrollControllerData.InnerSphereRadius) / 2);

		// Position North = North-West - 45/2 = 22.5 - 22.5 = 0.0
		// Angle + 90 because we want to start with 0 degree at "North" position N
		// and not "East" position.
		double angle = -(Math.PI / 4.0) * (int)position + (Math.PI / 8.0) + (Math.PI / 2.0);

		// r = Inner radius + half of extrusion radius
		newPostion.x = r * (float)Math.Cos(angle);
		newPostion.y = r * (float)Math.Sin(angle);

		textureGameObject.transform.localPosition = newPostion;

		// Turns the object back by the internal rotation, cancelling the rotation Start gives the
		// controller, so it appears upright.
		textureGameObject.transform.localEulerAngles = new Vector3(0f, 0f, -_internalRotation);
	}

	private void SetTextureToRawImage(GameObject imageGameObject, Texture2D texture)
	{
		RawImage rawImage = imageGameObject.GetComponent<RawImage>();

		if (rawImage != null)
		{
			rawImage.texture = texture;
		}
	}

	private void SetColorToRawImage(GameObject imageGameObject, Color newColor)
	{
		RawImage rawImage = imageGameObject.GetComponent<RawImage>();

		if (rawImage != null)
		{
			rawImage.color = newColor;
		}
	}

	private void SetSizeToRectTransform(GameObject rectGameObject, float size)
	{
		RectTransform rect = rectGameObject.GetComponent<RectTransform>();

		if (rect != null)
		{
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
		}
	}

	private void SetColorToImage(GameObject imageGameObject, Color backgroundColor)
	{
		Image image = imageGameObject.GetComponent<Image>();

		if (image != null)
		{
			image.color = backgroundColor;
		}
	}

	/// <summary>
	/// Builds a new sprite from the named icon on each call, centered, with the given size as
	/// pixels per unit.
	/// </summary>
	private void SetSpriteToImage(GameObject imageGameObject, string spriteName, float spriteSize)
	{
		Image image = imageGameObject.GetComponent<Image>();

		if (image != null)
		{
			Texture2D circleTexture = Singleton<ControllerManager>.Instance.GetIcon(spriteName);
			Rect circleRect = new Rect(0, 0, circleTexture.width, circleTexture.height);
			image.sprite = Sprite.Create(circleTexture, circleRect, new Vector2(0.5f, 0.5f), spriteSize);
		}
	}

	private void SetColorToText(GameObject textGameObject, Color color)
	{
		Text textComponent = textGameObject.GetComponent<Text>();

		if (textComponent != null)
		{
			textComponent.color = color;
		}
	}

	private void RotateFillAreaToStartPosition(SphereScrollControllerData.SpherePosition startPosition)
	{
		var fillAreaGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(this.gameObject, "FillArea");

		if (fillAreaGameObject != null)
		{
			// Turned clockwise by the internal rotation plus the start rotation. CalculateHitPoint
			// turns hit points back by the same sum.
			fillAreaGameObject.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -_internalRotation - GetRotationValueWithDataRotation(startPosition));
		}
	}

	private float GetRotationValueWithDataRotation(SphereScrollControllerData.SpherePosition startPosition)
	{
		float rotationValue = GetRotationValueByPosition(startPosition);

		rotationValue += _scrollControllerData.Rotation;

		return rotationValue;
	}

	/// <summary>
	/// Maps the eight positions to clockwise angles in 45-degree steps from Top. Any other value
	/// gives 0.
	/// </summary>
	private float GetRotationValueByPosition(SphereScrollControllerData.SpherePosition startPosition)
	{
		float rotationValue = 0.0f;

		switch (startPosition)
		{
		case SphereScrollControllerData.SpherePosition.Top:
			rotationValue = 0.0f;
			break;
		case SphereScrollControllerData.SpherePosition.TopRight:
			rotationValue = 45.0f;
			break;
		case SphereScrollControllerData.SpherePosition.Right:
			rotationValue = 90.0f;
			break;
		case SphereScrollControllerData.SpherePosition.BottomRight:
			rotationValue = 135.0f;
			break;
		case SphereScrollControllerData.SpherePosition.Bottom:
			rotationValue = 180.0f;
			break;
		case SphereScrollControllerData.SpherePosition.BottomLeft:
			rotationValue = 225.0f;
			break;
		case SphereScrollControllerData.SpherePosition.Left:
			rotationValue = 270.0f;
			break;
		case SphereScrollControllerData.SpherePosition.TopLeft:
			rotationValue = 315.0f;
			break;
		}

		return rotationValue;
	}

	/// <summary>
	/// A positive MaxFillAmount in the data overrides the calculation. Otherwise the arc spans one
	/// eighth for each step beyond the first between start and end, going forward with wrap-around.
	/// </summary>
	private float GetMaxCircleFillAmount(SphereScrollControllerData.SpherePosition startPosition, SphereScrollControllerData.SpherePosition endPosition)
	{
		float fillAmount = 0.0f;

		if (_scrollControllerData.MaxFillAmount > 0)
		{
			return  _scrollControllerData.MaxFillAmount;
		}

		int posStart = (int)startPosition;
		int posEnd = (int)endPosition;

		// Adding 8 makes the step count run forward through the wrap, e.g. start 6, end 2 becomes
		// end 10.
		if (posStart > posEnd)
		{
			posEnd += 8;
		}

		int circleFill = posEnd - posStart;

		// Continuing the example, 10 - 6 = 4 steps gives case 3 and a fill of 0.375. Equal start
		// and end give 0 steps, case -1 and 0.875, and adjacent positions give 0.
		switch (Math.Abs(circleFill) - 1)
		{
		case 0:
			fillAmount = 0.0f;
			break;
		case 1:
			fillAmount = 0.125f;
			break;
		case 2:
			fillAmount = 0.25f;
			break;
		case 3:
			fillAmount = 0.375f;
			break;
		case 4:
			fillAmount = 0.5f;
			break;
		case 5:
			fillAmount = 0.625f;
			break;
		case 6:
			fillAmount = 0.75f;
			break;
		case -1:
			fillAmount = 0.875f;
			break;
		}

		return fillAmount;
	}

	/// <summary>
	/// Clamps the value to 0..1, the range that Image.fillAmount accepts.
	/// </summary>
	private void SetCircleFillAmount(GameObject circleGameObject, float value = 1.0f)
	{
		Image image = circleGameObject.GetComponent<Image>();

		if (image != null)
		{
			if (value < 0.0f)
			{
				value = 0.0f;
			}
			else if (value > 1.0f)
			{
				value = 1.0f;
			}

			image.fillAmount = value;
		}
	}

	private float GetCircleFillAmount(GameObject circleGameObject)
	{
		Image image = circleGameObject.GetComponent<Image>();

		if (image != null)
		{
			return image.fillAmount;
		}
		return 0.0f;
	}

	/// <summary>
	/// Does nothing without a ScrollValueDelegate. Otherwise it turns the angle into a value,
	/// updates the visuals and the text, and then notifies the delegate.
	/// </summary>
	private void OnClicked(float hitAngle)
	{
		if (_scrollControllerData.ScrollValueDelegate != null)
		{
			float fillAmountNew = CalculateFillAmountFromHitAngle(hitAngle);

			// The share of the whole circle is divided by the arc's share. For example, 90 degrees
			// on an arc of 0.5 gives 0.25 / 0.5 * 100 = 50.
			float scrollValue = (fillAmountNew * 100.0f) / GetMaxCircleFillAmount(_scrollControllerData.StartSpherePosition, _scrollControllerData.EndSpherePosition);
			SetScrollValue(scrollValue, string.Empty, true);

			_scrollControllerData.ScrollValueDelegate(scrollValue);
		}
	}

	private float CalculateFillAmountFromHitAngle(float hitAngle)
	{
		float circleFillAmount = GetMaxCircleFillAmount(_scrollControllerData.StartSpherePosition, _scrollControllerData.EndSpherePosition);
		// The arc amount cancels out, so the result is hitAngle / 360.
		float newFillAmount = (hitAngle * circleFillAmount) / (360.0f * circleFillAmount);
		return newFillAmount;
	}

	private double DegToRad(double angle)
	{
		return (Math.PI / 180.0) * angle;
	}

	/// <summary>
	/// Used by validation to build the text the field would hold after typing over a selection. For
	/// example, "45.5" with anchor 1 and focus 3 plus '0' becomes "405".
	/// </summary>
	private string ReplaceSelectedText(string text, int charIndex, char addedChar)
	{
		var inputField = InputField;

		if (inputField != null)
		{
			int startSelectionPos = inputField.selectionAnchorPosition;
			int endSelectionPos = inputField.selectionFocusPosition;

			int selectDiffAbs = Math.Abs(startSelectionPos - endSelectionPos);
			int selectMin = Math.Min(startSelectionPos, endSelectionPos);

			// Removes the selection first, then inserts where it began, as the field itself does.
			text = text.Remove(selectMin, selectDiffAbs).Insert(selectMin, "" + addedChar);
		}

		return text;
	}

	private void OnHoverInputField()
	{
		_isHandleHit = false;
	}

	/// <summary>
	/// Parses text only when the user changed it. Text written by SetInputFieldText arrives with
	/// the flag cleared and is skipped, and the flag is restored at the end in every case.
	/// </summary>
	private void OnInputFieldValueChanged(string value)
	{
		float scrollValue = 0;
		bool success = false;

		if (_scrollControllerData.ConvertToScrollValueDelegate != null && _setScrollValue)
		{
			success = _scrollControllerData.ConvertToScrollValueDelegate(value, out scrollValue);
		}
		
		else if (_setScrollValue)
		{
			// Without a conversion delegate, an empty field counts as 0.
			if (string.IsNullOrEmpty(value))
			{
				value = "0";
			}
			success = Single.TryParse(value, out scrollValue);
		}

		if (success)
		{
			// Called without text arguments, so the field the user is typing in is not rewritten.
			SetScrollValue(scrollValue);

			if (_scrollControllerData.ScrollValueDelegate != null)
			{
				_scrollControllerData.ScrollValueDelegate(scrollValue);
			}
		}

		_setScrollValue = true;
	}

	/// <summary>
	/// Builds the text as it would read with the typed character and accepts the character only if
	/// that text converts. Returning '\0' makes the InputField drop the character.
	/// </summary>
	private char OnInputFieldValidate(string scrollText, int charIndex, char addedChar)
	{
		char validationChar = addedChar;

		if (IsInputTextSelected)
		{
			scrollText = ReplaceSelectedText(scrollText, charIndex, addedChar);
		}
		else if (scrollText.Length > charIndex)
		{
			// Without a selection, the character is inserted at its index, or appended when the
			// index is at or past the end.
			scrollText = scrollText.Insert(charIndex, "" + addedChar);
		}
		else
		{
			scrollText += addedChar;
		}

		if (_scrollControllerData.ConvertToScrollValueDelegate != null)
		{
			
			// Test, if a valid ScrollValue can be get from the InputField, with given delegate.
			float convertedValue;
			bool success = _scrollControllerData.ConvertToScrollValueDelegate(scrollText, out convertedValue);

			if (!success)
			{
				// The conversion delegate, when set, decides validity on its own, and the built-in
				// pattern is not used.
				validationChar = '\0';
			}
		}

		// Test, if a valid ScrollValue can be get from the InputField
		else if (Regex.IsMatch(scrollText, @"^((100|[1-9][0-9]|[0-9])([/.,][0-9]*)?)$"))
		{
			// Replace "," to "."
			if (scrollText.Contains(","))
			{
				// A comma is swapped for a dot and the whole text is written directly. The typed
				// character is then dropped, because the written text already contains it.
				scrollText = scrollText.Replace(",", ".");
				SetInputFieldText(scrollText);
				return '\0';
			}

			float scrollValue = 0;

			// The pattern allows 100 followed by decimals, so this range check is still needed:
			// "100.5" matches the pattern but is rejected here.
			if (!Single.TryParse(scrollText, out scrollValue) || scrollValue < 0.0f || scrollValue > 100.0f)
			{
				validationChar = '\0';
			}
		}
		else
		{
			// Text outside the pattern, such as a leading minus or letters, drops the character.
			validationChar = '\0';
		}

		return validationChar;
	}
#region EVENTS
	void Start()
	{
		// Runs after Init has stored the data. The whole control is turned by the internal
		// rotation, and the FillArea is turned to its start position inside it.
		gameObject.transform.localEulerAngles = new Vector3(0, 0, _internalRotation);

		RotateFillAreaToStartPosition(_scrollControllerData.StartSpherePosition);
	}

	// Update is called once per frame
	void Update()
	{
		// While the handle is grabbed, each frame's hit point is projected onto the ring's middle
		// circle. The radius test then always passes, and only the angle decides whether the value
		// moves.
		if (_isHandleHit)
		{
			Vector2 hitPoint = GetLocalHitPointFromRaycast();
			// Refreshes LastHitPoint so a later handle test uses the current pointer position.
			CalculateHitPoint(hitPoint);

			float circleMidRadius = (_scrollControllerData.FillAreaSphereInnerRadius + _scrollControllerData.FillAreaSphereOuterRadius) / 2.0f;

			hitPoint.Normalize();
			hitPoint *= circleMidRadius;

			IsFillAreaHit(hitPoint);
		}

		if (_parent != null)
		{
			// The parent's tooltip is hidden while the handle is grabbed and shown otherwise.
			_parent.SetToolTippVisible(!_isHandleHit);
		}
	}
#endregion
}
