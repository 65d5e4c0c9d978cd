/*
 * Drives a UI element through default, over, down, dragging and disabled visual states by swapping
 * a sprite, a raw texture or a tint, depending on AnimationModeValue. Callers feed pointer input
 * through Invoke_Over, Invoke_Drag, Invoke_Leave and Invoke_ClickExtern, which fire the matching
 * UnityEvents and move the state with SetState. SetState redraws only when the state changes,
 * while SetStateInternal always recomputes the visuals. Start must run InitComponents before the
 * first SetStateInternal so the Image or RawImage reference exists. A lock-down flag paints the
 * down visuals over every state, and offscreen-marker mode replaces sprite and texture and makes
 * the item non-interactable until it is left.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class InputItem : OffscreenMarker
{
    /// <summary>
    /// Image changes only the sprite, RawImage only the texture and Color32 only the tint;
    /// MixedMode changes texture and tint but never the sprite.
    /// </summary>
    public enum AnimationMode { Image, RawImage, Color32, MixedMode }

    /// <summary>
    /// Dragging is entered only through Invoke_Drag, and Invoke_Over ignores input while it lasts.
    /// </summary>
    private enum InputItemState { Default, Over, Down, Disabled, Dragging }

    /// <summary>
    /// Dragging ist aktiv bei einem OnDrag
    /// </summary>
    public bool DraggingActive = false;

    /// <summary>
    /// Bei OnClick oder OnDragEnd wird OnClick triggered
    /// </summary>
    public bool VRAutoFire = false;

    /// <summary>
    /// Bestimmt, welche Werte geändert werden sollen.
    /// </summary> 
    public AnimationMode AnimationModeValue = AnimationMode.Image;

    public Sprite SpriteDefault; ///< Sprite, wenn nichts getriggert ist.
    public Sprite SpriteOver; ///< Sprite, wenn OnOver getriggert ist.
    public Sprite SpriteDown; ///< Sprite, wenn OnDown getriggert ist.
    public Sprite SpriteActivated; ///< Sprite, wenn das Item aktiviert ist (nur für Toggles).
    public Sprite SpriteDisabled; ///< Sprite, wenn das Item deaktiviert ist.
    
    public Texture RawTextureDefault = null; ///< RawTexture, wenn nichts getriggert ist.
    public Texture RawTextureOver = null; ///< RawTexture, wenn OnOver getriggert ist.
    public Texture RawTextureDown = null; ///< RawTexture, wenn OnDown getriggert ist.
    public Texture RawTextureActivated = null; ///< RawTexture, wenn das Item aktiviert ist (nur für Toggles).
    public Texture RawTextureDisabled = null; ///< RawTexture, wenn das Item deaktiviert ist.

    public Color32 ColorDefault; ///< Color, wenn nichts getriggert ist.
    public Color32 ColorOver; ///< Color, wenn OnOver getriggert ist.
    public Color32 ColorDown; ///< Color, wenn OnDown getriggert ist.
    public Color32 ColorActivated; ///< Color, wenn das Item aktiviert ist (nur für Toggles).
    public Color32 ColorDisabled; ///< Color, wenn das Item deaktiviert ist.

    //States
    /// <summary>
    /// OnClick wird ansonsten nur zwischen OnDown und OnUp aufgerufen. OnEndOfClick wird beim OnUp nach OnClick aufgerufen.
    /// </summary>
    public UnityEvent OnClick = null; ///< Wird ein einen Toggle geändert oder ein Button ausgelöst. OnEndOfClick wird beim OnUp nach OnClick aufgerufen.
    public UnityEvent OnEnter = null; ///< Wird aufgerufen, wenn beim Hovern ein Item das erste Mal berührt wird (Pointer-Enter). 
    public UnityEvent OnLeave = null; ///< Wird aufgerufen, wenn ein Item beim Hovern verlassen wird (Pointer-Exit).
    public UnityEvent OnDown = null; ///< Wird aufgerufen, wenn das Item gedrückt wird in OnPointerDown.
    public UnityEvent OnDragBegin = null; ///< Wird aufgerufen, wenn das Item gedraggt wird das erste Mal.
    public UnityEvent OnDragMove = null; ///< Wird aufgerufen, wenn das Item bewegt wird. 
    public UnityEvent OnDragEnd = null; ///< Wird aufgerufen, wenn das Item nicht mehr gedraggt wird. 
    public UnityEvent OnEndOfClick = null; ///< Wird aufgerufen, wenn das Item losgelassen wird. OnClick wird dabei auch aufgerufen.
    public UnityEvent OnMove = null; ///< Wird aufgerufen, wenn das Item gehovert wird. Entspircht OnMouseOver.

    private Image _MainImage = null;
    private RawImage _MainRawImage = null;
    /// <summary>
    /// Fetched in Start; when the object has no Selectable it stays null and ClickBaseSelectable
    /// does nothing.
    /// </summary>
    private Selectable _BaseSelectable;

    /// <summary>
    /// In the Default state this picks the activated visuals, and in other states it serves as the
    /// fallback when a state's own sprite or texture is null.
    /// </summary>
    private bool _isActivated = false; ///< Ist das Item aktiv? (Bool) Kann auch auf false gesetzt werden von außen.
    private InputItemState _State = InputItemState.Default;
    /// <summary>
    /// Kept apart from _State because offscreen-marker mode sets it without switching the state to
    /// Disabled.
    /// </summary>
    private bool _notInteractable = false;
    /// <summary>
    /// Overwritten on every interactable Invoke_Drag call, including the one that ends the drag, so
    /// GetDragItem afterwards returns the item passed to that last call.
    /// </summary>
    private InputItem _dragItem = null;
    private bool _lockDown = false;
    private bool _onLeaveIfDisabled = false;

    /// <summary>
    /// Snapshot taken when offscreen-marker mode starts and restored through SetInteractable when
    /// it ends.
    /// </summary>
    private bool _wasInteractableBeforeOffscreenMarkerMode = true;

    public bool Interactable
    {
        get { return IsInteractable(); }
        set { SetInteractable(value); }
    }

    public bool IsActivated
    {
        get { return _isActivated; }

        // Redraws with the unchanged state, because SetState would skip a redraw when only the
        // flag changed.
        set
        {
            _isActivated = value;
            SetStateInternal(_State);
        }
    }

    public bool SendOnLeaveEvenIfDisabled
    {
        get { return _onLeaveIfDisabled; }
        set { _onLeaveIfDisabled = value; }
    }

    protected override void Start()
    {
        base.Start();
        InitComponents();

        _BaseSelectable = GetComponent<Selectable>();

        // SetStateInternal instead of SetState: _State already starts as Default, so SetState
        // would skip the first draw.
        SetStateInternal(_State);
    }

    /// <summary>
    /// Enabling leaves only the Disabled state; an item in Over or Down stays there. Disabling
    /// always switches to Disabled.
    /// </summary>
    public void SetInteractable(bool Interactable, bool Recursive = false)
    {
        _notInteractable = !Interactable;
        if(Interactable && _State == InputItemState.Disabled)
        {
            SetState(InputItemState.Default);
        }
        else if(!Interactable)
        {
            SetState(InputItemState.Disabled);
        }

        if(Recursive)
        {
            // GetComponentsInChildren also returns the component on this object and already covers
            // every active descendant at any depth, so the loop skips this and calls the others
            // without recursion.
            var items = gameObject.GetComponentsInChildren<InputItem>();
            foreach(var c in items)
            {
                if(c != this)
                {
                    c.SetInteractable(Interactable);
                }
            }
        }
    }

    public void ActivateCollider(bool activate = true)
    {
        // Looks only for a 3D Collider; nothing happens when none is attached.
        if(gameObject.GetComponent<Collider>())
        {
            gameObject.GetComponent<Collider>().enabled = activate;
        }
    }

    public bool IsInteractable()
    {
        return !_notInteractable;
    }

    public bool IsDraggingActive()
    {
        return DraggingActive;
    }

    public bool IsDragging()
    {
        return (_State == InputItemState.Dragging);
    }

    /// <summary>
    /// Works even when the item is not interactable, and toggles the activated flag where a release
    /// in Invoke_Over always sets it to true.
    /// </summary>
    public void Invoke_ClickExtern()
    {
        _isActivated = !_isActivated;

        if(OnClick != null)
        {
            OnClick.Invoke();
        }

        ClickBaseSelectable();

        SetState(InputItemState.Default);
    }

    /// <summary>
    /// Down tells whether the pointer is pressed. For example, a Default item called with true
    /// fires OnEnter and OnDown and becomes Down. A following call with false fires OnClick, the
    /// selectable click and OnEndOfClick, and returns the item to Default.
    /// </summary>
    public void Invoke_Over(bool Down)
    {
        if(IsInteractable())
        {
            // OnEnter fires on every call made while the item is in Default. If OnMove is null the
            // item never leaves Default, so OnEnter repeats on each hover.
            if(_State == InputItemState.Default)
            {
                if(OnEnter != null)
                {
                    OnEnter.Invoke();
                }
            }

            if(_State == InputItemState.Dragging)
            {
                return;
            }

            // While in Down, a call with Down still true does nothing, so holding the press keeps
            // the item in Down.
            if(_State == InputItemState.Down)
            {
                if(!Down)
                {
                    if(OnClick != null && OnEndOfClick != null)
                    {
                        _isActivated = true;
                        OnClick.Invoke();
                        ClickBaseSelectable();

                        // An OnClick handler may have disabled the item; this check keeps Disabled
                        // from being overwritten by Default.
                        if(_State != InputItemState.Disabled)
                        {
                            SetState(InputItemState.Default);
                        }

                        // Runs after the state has been reset, so handlers see Default unless the
                        // item was disabled.
                        OnEndOfClick.Invoke();
                    }
                }
            }
            else if(Down && OnDown != null)
            {
                OnDown.Invoke();
                SetState(InputItemState.Down);
            }
            else
            {
                if(OnMove != null)
                {
                    // The state is set before OnMove runs, so its handlers already see Over.
                    SetState(InputItemState.Over);
                    OnMove.Invoke();
                }
            }
        }
    }

    public InputItem GetDragItem()
    {
        return _dragItem;
    }

    /// <summary>
    /// Returns true while a drag continues. The first call with Down true enters Dragging and fires
    /// OnDragBegin and OnDragMove; later Down calls fire only OnDragMove. A call with Down false
    /// fires OnDragEnd, whether or not a drag began, and returns to Default. A non-interactable
    /// item returns false and leaves _dragItem alone.
    /// </summary>
    public bool Invoke_Drag(bool Down, InputItem HitItem)
    {
        if(IsInteractable())
        {
            _dragItem = HitItem;

            // Starting a drag needs both the begin and move handlers to be non-null; otherwise the
            // item stays out of Dragging and is handled by the branches below.
            if(!IsDragging() && Down && OnDragBegin != null && OnDragMove != null)
            {
                SetState(InputItemState.Dragging);

                OnDragBegin.Invoke();
                OnDragMove.Invoke();

                return true;
            }

            if(Down && OnDragMove != null)
            {
                OnDragMove.Invoke();

                return true;
            }

            if(OnDragEnd != null)
            {
                OnDragEnd.Invoke();
                SetState(InputItemState.Default);
                return false;
            }
        }

        return false;
    }

    public void SetItemStateDefault()
    {
        // The IsActivated setter redraws in the current state first; SetState then redraws again
        // only if the state was not already Default.
        IsActivated = false;
        SetState(InputItemState.Default);
    }

    /// <summary>
    /// The else branch is taken both when the item is not interactable and when OnLeave is null, so
    /// either case ends in Disabled.
    /// </summary>
    public void Invoke_Leave(bool Recursive = false)
    {
        if(IsInteractable() && OnLeave != null)
        {
            OnLeave.Invoke();
            SetState(InputItemState.Default);
        }
        else
        {
            if(SendOnLeaveEvenIfDisabled)
            {
                if(OnLeave != null)
                {
                    OnLeave.Invoke();
                }
            }

            SetState(InputItemState.Disabled);
        }

        if(Recursive)
        {
            // Same traversal as in SetInteractable; the children leave without recursion because
            // the list already holds every active descendant.
            var items = gameObject.GetComponentsInChildren<InputItem>();
            foreach(var c in items)
            {
                if(c != this)
                {
                    c.Invoke_Leave();
                }
            }
        }
    }

    public void ReInitState()
    {
        // InitComponents copies the sprite or texture currently on screen into SpriteDefault or
        // RawTextureDefault, so whatever is shown when this runs becomes the new default.
        InitComponents();
        SetStateInternal(_State);
    }

    public void LockDown(bool lockDown)
    {
        if (_lockDown != lockDown)
        {
            _lockDown = lockDown;
            // Redraws only on a real change; SetStateInternal puts the lock's down visuals over
            // those of every state.
            SetStateInternal(_State);
        }   
    }

    public bool IsLockedDown()
    {
        return _lockDown;
    }

    public override void OnActivateOffscreenMarker()
    {
        _wasInteractableBeforeOffscreenMarkerMode = IsInteractable();
        // Sets the flag directly instead of calling SetInteractable, so the state is not switched
        // to Disabled and can be restored afterwards.
        _notInteractable = true;
        // Forces a redraw so the offscreen-marker branch of SetStateInternal applies while
        // IsInOffscreenMarkerMode reports true.
        SetStateInternal(_State);
    }

    public override void OnDeActivateOffscreenMarker()
    {
        // If the snapshot was false this switches to Disabled; the explicit redraw below runs even
        // when SetState skipped its own.
        SetInteractable(_wasInteractableBeforeOffscreenMarkerMode);
        SetStateInternal(_State);
    }

    //************************************* Private methods ************************************
    private void InitComponents()
    {
        // An Image takes priority; when one exists, _MainRawImage is never looked up, so texture
        // changes have no target.
        _MainImage = GetComponent<Image>();
        if(_MainImage != null)
        {
            // Replaces any SpriteDefault set in the inspector with the sprite the Image currently
            // shows.
            SpriteDefault = _MainImage.sprite;
        }
        else
        {
            _MainRawImage = GetComponent<RawImage>();
            if(_MainRawImage != null)
            {
                RawTextureDefault = _MainRawImage.texture;
            }
        }

        // If any one event is null, all nine are replaced with new UnityEvents, which drops the
        // listeners of those that were already set.
        if(OnClick == null || OnEnter == null || OnLeave == null || OnDown == null || OnDragBegin == null || OnDragMove== null || OnDragEnd == null || OnEndOfClick == null || OnMove == null)
        {
            OnClick = new UnityEvent();
            OnEnter = new UnityEvent();
            OnLeave = new UnityEvent();
            OnDown = new UnityEvent();
            OnDragBegin = new UnityEvent();
            OnDragMove = new UnityEvent();
            OnDragEnd = new UnityEvent();
            OnEndOfClick = new UnityEvent();
            OnMove = new UnityEvent();
        }
    }

    /// <summary>
    /// A null texture falls back to RawTextureActivated when activated and set, otherwise to
    /// RawTextureDefault; the result can still be null, and SetTextureToRawImage then leaves the
    /// current texture in place.
    /// </summary>
    private Texture CheckForDefaultRawTexture(Texture texture)
    {
        if(texture == null)
        {
            if(_isActivated && RawTextureActivated != null)
            {
                texture = RawTextureActivated;
            }
            else if(RawTextureDefault != null)
            {
                texture = RawTextureDefault;
            }
        }

        return texture;
    }

    /// <summary>
    /// Same fallback for sprites: in Over with SpriteOver null, an activated item with
    /// SpriteActivated set shows SpriteActivated, otherwise SpriteDefault.
    /// </summary>
    private Sprite CheckForDefaultSprite(Sprite sprite)
    {
        if(sprite == null)
        {
            if(_isActivated && SpriteActivated != null)
            {
                sprite = SpriteActivated;
            }
            else if(SpriteDefault != null)
            {
                sprite = SpriteDefault;
            }
        }

        return sprite;
    }

    private void ClickBaseSelectable()
    {
        if(_BaseSelectable != null)
        {
            _BaseSelectable.Select();

            Toggle toggle = _BaseSelectable as Toggle;
            if(toggle)
            {
                // Flips the toggle's value, so a Toggle changes state on each click that reaches
                // it.
                toggle.isOn = !toggle.isOn;
            }

            Button button = _BaseSelectable as Button;
            if(button)
            {
                button.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Starts from the default visuals and lets each state replace them; Dragging reuses the Down
    /// visuals. Colors have no fallback, so each state's color is used as it is set.
    /// </summary>
    private void SetStateInternal(InputItemState NewState)
    {
        Sprite TempSprite = SpriteDefault;
        Texture TempRawTexture = RawTextureDefault;
        Color32 TempColor = ColorDefault;
        
        switch(NewState)
        {
            case InputItemState.Disabled:
                _State = InputItemState.Disabled;
                TempSprite = CheckForDefaultSprite(SpriteDisabled);
                TempRawTexture = CheckForDefaultRawTexture(RawTextureDisabled);
                TempColor = ColorDisabled;
                break;

            case InputItemState.Over:
                _State = InputItemState.Over;
                TempSprite = CheckForDefaultSprite(SpriteOver);
                TempRawTexture = CheckForDefaultRawTexture(RawTextureOver);
                TempColor = ColorOver;
			    break;

            case InputItemState.Down:
                _State = InputItemState.Down;
			    TempSprite = CheckForDefaultSprite(SpriteDown);
                TempRawTexture = CheckForDefaultRawTexture(RawTextureDown);
			    TempColor = ColorDown;
                break;

            case InputItemState.Dragging:
                _State = InputItemState.Dragging;
                TempSprite = CheckForDefaultSprite(SpriteDown);
                TempRawTexture = CheckForDefaultRawTexture(RawTextureDown);
                TempColor = ColorDown;
                break;

            default:
                // An activated item with SpriteActivated null resolves through
                // CheckForDefaultSprite to SpriteDefault, since the activated fallback is also
                // null.
                if(_isActivated)
                {
                    TempSprite = CheckForDefaultSprite(SpriteActivated);
                    TempRawTexture = CheckForDefaultRawTexture(RawTextureActivated);
                    TempColor = ColorActivated;
                }
                _State = InputItemState.Default;
                break;
        }

        // The lock takes precedence over offscreen-marker mode and uses the raw down values
        // without fallback; a null sprite or texture then leaves the current one shown.
        if(_lockDown)
        {
            TempSprite = SpriteDown;
            TempRawTexture = RawTextureDown;
            TempColor = ColorDown;
        }
        else if(IsInOffscreenMarkerMode)
        {
            TempSprite = OffScreenMarkerSprite;
            TempRawTexture = OffScreenMarkerRawTexture;
        }

        switch(AnimationModeValue)
        {
            case AnimationMode.Image:
                {
                    if(_MainImage != null)
                    {
                        // A null sprite keeps the one already on the Image rather than clearing
                        // it.
                        if(TempSprite != null)
                        {
                            _MainImage.sprite = TempSprite;
                        }
                    }
                    break;
                }
            case AnimationMode.RawImage:
                {
                    SetTextureToRawImage(TempRawTexture);
                    break;
                }
            case AnimationMode.Color32:
                {
                    SetColorToImage(TempColor);
                    break;
                }
            case AnimationMode.MixedMode:
                {
                    SetTextureToRawImage(TempRawTexture);
                    SetColorToImage(TempColor);
                    break;
                }
        }
    }

    private void SetTextureToRawImage(Texture texture)
    {
        if(_MainRawImage != null)
        {
            if(texture != null)
            {
                _MainRawImage.texture = texture;
            }
        }
    }

    private void SetColorToImage(Color32 color)
    {
        // A RawImage is tinted first; an Image is tinted only when no RawImage was found.
        if(_MainRawImage)
        {
            _MainRawImage.color = color;
        }
        else if(_MainImage)
        {
            // The Image is switched to Filled with a full fill amount before the color is set, so
            // the whole image shows in that color.
            _MainImage.type = Image.Type.Filled;
            _MainImage.fillAmount = 1.0f;
            _MainImage.color = color;
        }
    }

    private void SetState(InputItemState NewState)
    {
        // Repeated calls with the same state do nothing; code that changes a flag affecting the
        // visuals calls SetStateInternal directly instead.
        if(NewState != _State)
        {
            SetStateInternal(NewState);
        }
    }
}
