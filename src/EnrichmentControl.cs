/*
 * Runs the sphere-shaped control that edits one enrichment (audio, picture, video, text, room
 * connector or orientation marker) in the scene editor. Init connects the drag controller and
 * hover handlers and builds a ring of sub-buttons for the media type. Each sub-button opens a
 * deeper menu by hiding the ring and adding new buttons, a scroll controller or a URL input; while
 * a submenu is open the centre button shows a back icon, its click returns to the parent menu, and
 * dragging is off until OpenEnrichmentMainMenu restores it. Edits go into the enrichment props
 * looked up in Experience by ID or pass through the container view model. The shared fields _axis
 * and _scrollController tie the open scroller to the conversion delegates that turn stored angles,
 * alphas, volumes and colors into a 0..100 scroll range and back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.SharedElements.Scripts.Helper;

    public class EnrichmentControl : SphereButton
    {
        /// <summary>
        /// Set from outside through the ContainerViewModel property. The scroll callbacks check it
        /// for null, but the enter, leave, collider, edit-menu and reset handlers call it directly,
        /// so it has to be assigned before the control is used.
        /// </summary>
        private ContainerViewModel _containerViewModel;
        /// <summary>
        /// Guid.Empty until Init runs. This is the enrichment being edited, and it is the key for
        /// every Experience lookup made by this control.
        /// </summary>
        private Guid _enrichmentID = Guid.Empty;
        /// <summary>
        /// Container enrichment that holds this enrichment. Visibility, background color and
        /// transparency, the autoplay rules and sorting read the container through this ID, and
        /// DeleteEnrichment removes it along with the enrichment.
        /// </summary>
        private Guid _containerID = Guid.Empty;
        /// <summary>
        /// Filled from EditSceneManager in Start. It is used to seek and pause the room, to delete
        /// from it, and to read or write the room's orientation.
        /// </summary>
        private Guid _roomID = Guid.Empty;
        /// <summary>
        /// The 'Ctrls_Scale' object found among the parent's children in Start. Its activeSelf
        /// decides which way ScaleEnrichment switches and whether OpenEnrichmentMainMenu ends scale
        /// mode.
        /// </summary>
        private GameObject _scaleButtons;
        /// <summary>
        /// Set by Init and again each time ArrangeSubButtons runs. The enter, leave and collider
        /// handlers branch on it without another lookup.
        /// </summary>
        private MediaType _enrichmentType;
        /// <summary>
        /// The scroll controller added most recently. The rotation and color delegates write
        /// corrected text into its input field, and the color callbacks read its text and last hit
        /// point, so it must be the scroller that is currently open.
        /// </summary>
        private SphereScrollController _scrollController;
        /// <summary>
        /// Centre icon shown while any submenu is open; every opener sets it together with a back
        /// callback.
        /// </summary>
        private readonly string _backIcon = "ic_arrow_left";

        /// <summary>
        /// Centre icon names, one per media type, chosen in ArrangeSubButtons.
        /// </summary>
        private readonly string _picIcon = "ic_image";
        private readonly string _videoIcon = "ic_video";
        private readonly string _audioIcon = "ic_music";
        private readonly string _textIcon = "ic_text";
        private readonly string _connectorIcon = "ic_map";
        private readonly string _orientationMarkerIcon = "ic_view_scene";

        /// <summary>
        /// Passed as the inner and outer radius of the text color ring. GetColorFromTexture and
        /// InitLookupTableForColorGraphic also use them to place points on the color texture, where
        /// their sum 360, mean 180 and half-mean 90 appear.
        /// </summary>
        private readonly int ColorChangeInnerDiameter = 160;
        private readonly int ColorChangeOuterDiameter = 200;

        /// <summary>
        /// Start pose that ResetViewPort writes back to the parent transform. Init sets the
        /// position to ContainerDistance along z.
        /// </summary>
        private Vector3 _initialPosition = new Vector3();
        private Quaternion _initialRotation = new Quaternion();

        /// <summary>
        /// Axis of the open rotation scroller: 'x', 'y', 'z', or empty for the background rotation.
        /// The conversion methods switch on it, and any value other than x or y is converted like
        /// z.
        /// </summary>
        private string _axis = string.Empty;

        /// <summary>
        /// Ids of the sub scroll controllers. OnColorScrollValueChangedCallback tells the two color
        /// scrollers apart by comparing against these ids.
        /// </summary>
        private readonly string TextColorScrollerId = "sub_scroller_textcolor";
        private readonly string BackgroundColorScrollerId = "sub_scroller_backgroundcolor";
        private readonly string TransparencyScrollerId = "sub_scroller_transparent";
        private readonly string BackgroundTransparencyScrollerId = "sub_scroller_background_transparent";
        /// <summary>
        /// Prefix only: ArrangeRotateScrollControl appends the axis letter, so each axis gets its
        /// own id, such as sub_scroller_rotate_x.
        /// </summary>
        private readonly string RotateScrollerId = "sub_scroller_rotate_";
        private readonly string BackgroundRotationScrollerId = "sub_scroller_background_rotation";
        private readonly string VolumeSettingsScrollerId = "sub_scroller_volume";
        /// <summary>
        /// Name of the color-ring texture. It is used as the fill background of both color
        /// scrollers and is also fetched through GetIcon for pixel sampling and the lookup table.
        /// </summary>
        private readonly string ColorGraphic = "vrstudio_colorscheme2";
        /// <summary>
        /// Id of the URL input that BuildClickActionURLSubInput adds and SetClickActionNone hides.
        /// </summary>
        private readonly string ClickActionURLSubInputId = "sub_input_clickActionURL";

        public ContainerViewModel ContainerViewModel 
        {
			get { return this._containerViewModel; }
			set { this._containerViewModel = value; }
        }

        /// <summary>
        /// Overrides the base Reset with an empty body, so calling Reset on this control has no
        /// effect.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Makes the centre sphere either a drag handle or a plain button. A null callback turns
        /// dragging on and leaves OnClick empty. A non-null callback turns dragging off and becomes
        /// the only click listener. Every submenu passes its parent menu here, which is how the
        /// centre acts as the back button.
        /// </summary>
        public void SetButtonCallback(UnityAction callback)
        {
            SetDragable(callback == null);
            // Clearing first keeps a single back target. Without it, each menu change would add
            // another listener and one click would open several menus.
            OnClick.RemoveAllListeners();
            if (callback != null)
            {
                OnClick.AddListener(callback);
            }
        }


        /// <summary>
        /// Restores the state for when the pointer leaves: the container's child input items are
        /// reset, the top and bottom description labels are hidden, and an orientation marker drops
        /// back to the dimmed alpha that InternalOnEnter had raised to 1.
        /// </summary>
        protected override void InternalOnLeave()
        {
            // Runs before the base leave handler, so the child items are usable again by the time
            // the base logic finishes.
            this._containerViewModel.ResetAllChildContainerInputItems();
            base.InternalOnLeave();
            GUIHelper.Instance.HideGameObject(this.ButtonDescriptionTopGameObject);
            GUIHelper.Instance.HideGameObject(this.ButtonDescriptionBottomGameObject);

            if (this._enrichmentType == MediaType.OrientationMarker)
            {
                this.SetAlpha(Player_OrientationMarker.EnrichmentControlAlpha);
            }
        }

        /// <summary>
        /// Keeps the container's child input items in step with this control's collider. Disabling
        /// deactivates them only for text, video and connector enrichments; enabling resets them
        /// for every type.
        /// </summary>
        protected override void EnableCollider(bool Enable)
        {
            base.EnableCollider(Enable);

            if (!Enable)
            {
                if (this._enrichmentType == MediaType.Text ||
                    this._enrichmentType == MediaType.Video ||
                    this._enrichmentType == MediaType.RoomConnector)
                {
                    this._containerViewModel.DeactivateAllChildContainerInputItems();
                }
            }
            else
            {
                this._containerViewModel.ResetAllChildContainerInputItems();
            }
        }

        /// <summary>
        /// Mirror of InternalOnLeave. The marker becomes fully opaque, and for text, video and
        /// connector enrichments the container's child input items stay deactivated while the
        /// pointer is on the control.
        /// </summary>
        protected override void InternalOnEnter()
        {
            base.InternalOnEnter();

            if (this._enrichmentType == MediaType.OrientationMarker)
            {
                this.SetAlpha(1.0f);
            }

            if (this._enrichmentType == MediaType.Text ||
                this._enrichmentType == MediaType.Video ||
                this._enrichmentType == MediaType.RoomConnector)
            {
                this._containerViewModel.DeactivateAllChildContainerInputItems();
            }
        }

        /// <summary>
        /// A press that lands on an open scroll controller is left entirely to that controller.
        /// Otherwise a hit sub-button receives OnHoverDown, and a press on the centre alone
        /// triggers nothing here.
        /// </summary>
        protected override void InternalOnDown()
        {
            if (this.IsHitSubScrollController())
            {
                return;
            }

            SphereSubButton subButton = this.GetSubButtonIfHit();

            if (subButton != null)
            {
                subButton.OnHoverDown();
            }
            else
            {
                if (this.InnerSphere.ComponentMaterial != null)
                {
                }
            }
        }

        /// <summary>
        /// Gives the inner and border sphere materials one alpha, skipping any part that is
        /// missing. The icon gets a + (1 - a) * a, which equals 2a - a². For example, 0.5 gives
        /// 0.75, 0 stays 0 and 1 stays 1, so the icon is always at least as opaque as the spheres.
        /// </summary>
        private void SetAlpha(float alpha)
        {
            if (this.InnerSphere != null && this.InnerSphere.ComponentMaterial != null)
            {
                this.InnerSphere.ComponentMaterial.color = new Color(this.InnerSphere.ComponentMaterial.color.r, this.InnerSphere.ComponentMaterial.color.g, this.InnerSphere.ComponentMaterial.color.b, alpha);
            }

            if (this.BorderSphere != null && this.BorderSphere.ComponentMaterial != null)
            {
                this.BorderSphere.ComponentMaterial.color = new Color(this.BorderSphere.ComponentMaterial.color.r, this.BorderSphere.ComponentMaterial.color.g, this.BorderSphere.ComponentMaterial.color.b, alpha);
            }

            if (this.InnerSphereIcon != null && this.InnerSphereIcon.ComponentRawImage != null)
            {
                this.InnerSphereIcon.ComponentRawImage.color = new Color(this.InnerSphereIcon.ComponentRawImage.color.r, this.InnerSphereIcon.ComponentRawImage.color.g, this.InnerSphereIcon.ComponentRawImage.color.b, alpha + (1.0f - alpha) * alpha);
            }
        }

        /// <summary>
        /// Replaces the centre icon and resets its color to the default icon color. This also
        /// overwrites the icon's alpha, which is why the orientation marker calls SetAlpha after
        /// SetIcon. A null texture leaves the icon as it was.
        /// </summary>
        private void SetIcon(Texture2D iconTexture)
        {
            if (this.InnerSphereIcon.ComponentRawImage != null && iconTexture != null)
            {
                this.InnerSphereIcon.ComponentRawImage.texture = iconTexture;
                this.InnerSphereIcon.ComponentRawImage.color = Colors.DefaultIconColor;
            }
        }

        /// <summary>
        /// Searches the parent's children including inactive ones, so the scale controls are found
        /// even while hidden. It also reads the current room from the edit scene manager.
        /// </summary>
        private void Start()
        {
            this._scaleButtons = GUIHelper.Instance.FindInactiveObject(this.transform.parent.gameObject, "Ctrls_Scale");

            this._roomID = EditSceneManager.Instance.CurrentRoomID;
        }

        /// <summary>
        /// Hides the base Update with new and forwards to it, so the sphere button's per-frame
        /// behaviour still runs.
        /// </summary>
        private new void Update()
        {
            base.Update();
        }


        /// <summary>
        /// Binds the control to one enrichment and its container and builds the first ring. The IDs
        /// are set before InitSpheres and ArrangeSubButtons read them. An
        /// EnrichmentContainerDragController must already sit on the same GameObject, because its
        /// type and OnDrag are wired here. Sizes are fixed before the sub-buttons are laid out.
        /// </summary>
        public void Init(Guid enrichmentID, Guid containerID)
        {
            this._enrichmentID = enrichmentID;
            this._containerID = containerID;
            this._sortingManagerId = this._enrichmentID;
            this.InitSpheres(true);

            // The base tooltip handler is added first. Orientation markers add a second one
            // further down, and the submenus swap these handlers in and out.
            this.OnHover.AddListener(OnHoverEnrichmentControl);

            EnrichmentPropsImpl enrichmentPropsImpl = (Experience.Instance.GetEnrichment(enrichmentID) as EnrichmentPropsImpl);

            if (enrichmentPropsImpl != null)
            {
                // The drag controller receives the media type only when the props are an
                // EnrichmentPropsImpl.
                this.GetComponent<EnrichmentContainerDragController>().SetEnrichmentType(enrichmentPropsImpl.Type);
            }

            this.OnDragMove.AddListener(this.GetComponent<EnrichmentContainerDragController>().OnDrag);
            this._handleDrag = false;

            // Fixed before ArrangeSubButtons lays out the ring. Every scroll controller this class
            // creates copies InnerSphereRadius and OuterSphereRadius from here.
            this.InnerSphereRadius = 50.0f;
            this.OuterSphereRadius = 125.0f;
            this.SubButtonSize = 52.0f;

            // Assigned through the type name, so this is a static member of SphereButton and the
            // setting applies to every sphere button, not only this one.
            SphereButton.DefineButtonFollowActiveMovementZ = false;

            // Builds the main ring and also sets _enrichmentType. The next lines set that field
            // again from the same props.
            this.ArrangeSubButtons(enrichmentID);
            this.OnHoverSubButton.AddListener(OnHoverSubButtons);

            IMediaLoaderProps enrichmentMediaLoaderProps = (enrichmentPropsImpl as IMediaLoaderProps);
            this._enrichmentType = enrichmentPropsImpl.Type;

            // Audio and video count as having no media only when both the clip and the media path
            // are empty; a picture needs only a media path. In those cases OpenEnrichment pauses
            // the room at 0 and calls the view model's ChangeMedia straight away.
            switch (this._enrichmentType)
            {
                case MediaType.Audio:
                    if (enrichmentPropsImpl.Clip.IsEmpty() && string.IsNullOrEmpty(enrichmentMediaLoaderProps.MediaPath))
                    {
                        this.OpenEnrichment();
                    }
                    break;
                case MediaType.Picture:
                    if (string.IsNullOrEmpty(enrichmentMediaLoaderProps.MediaPath))
                    {
                        this.OpenEnrichment();
                    }
                    break;
                case MediaType.Video:
                    if (enrichmentPropsImpl.Clip.IsEmpty() && string.IsNullOrEmpty(enrichmentMediaLoaderProps.MediaPath))
                    {
                        this.OpenEnrichment();
                    }
                    break;
                case MediaType.OrientationMarker:
                    // Markers get a second hover handler next to OnHoverEnrichmentControl, and
                    // SetViewPort runs when a drag ends, so the room's orientation follows the
                    // marker's new place.
                    this.OnHover.AddListener(OnHoverOrientationMarker);
                    this.OnDragEnd.AddListener(SetViewPort);
                    break;
            }
            // Remembered for ResetViewPort, which moves the marker back to ContainerDistance on
            // the z axis.
            this._initialPosition = new Vector3(0, 0, Experience.ContainerDistance);
            this._initialRotation = new Quaternion(0, 0, 0, 0);

            // VRAutoFire is switched on only when this object carries an InputItem.
            if (this.GetComponent<InputItem>() != null)
            {
                this.GetComponent<InputItem>().VRAutoFire = true;
            }
        }

        /// <summary>
        /// Builds the first ring of sub-buttons for the enrichment's type and sets the matching
        /// centre icon. The first AddSubButton argument is the id that GetSubButton finds later;
        /// the second is the slot. Studio builds, checked by BuildProductInfo.IsStudioProduct, get
        /// extra buttons that push later ones outward. Where a type has a Remove button it takes
        /// the last slot: audio uses 3 in studio builds and 2 otherwise. Connectors and orientation
        /// markers have no Remove button.
        /// </summary>
        private void ArrangeSubButtons(Guid enrichmentID)
        {
            EnrichmentPropsImpl enrichment = (Experience.Instance.GetEnrichment(enrichmentID) as EnrichmentPropsImpl);
            Texture2D icon = null;

            if (enrichment.VisibilityMode == VisibilityMode.Visible)
            {
                icon = ControllerManager.Instance.GetIcon("ic_view_hidden");
            }
            else
            {
                icon = ControllerManager.Instance.GetIcon("ic_view_show");
            }

            // Refreshed whenever the ring is rebuilt, including the rebuild in
            // OpenEnrichmentMainMenu.
            this._enrichmentType = enrichment.Type;
            switch (this._enrichmentType)
            {
                case MediaType.Audio:
                    this.SetIcon(ControllerManager.Instance.GetIcon(this._audioIcon));
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_AUDIO_Choose", 0, ControllerManager.Instance.GetIcon("ic_folder"), OpenEnrichment);
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_AUDIO_Play", 1, ControllerManager.Instance.GetIcon("ic_trako_play"), PlayOrPauseEnrichment);

                    // In studio builds audio gets a play-options button in slot 2, and Remove
                    // moves to slot 3.
                    if (BuildProductInfo.IsStudioProduct())
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions", 2, ControllerManager.Instance.GetIcon("ic_settings"), OpenSubButtonsPlayOptions);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 3, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    else
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 2, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    break;
                case MediaType.Picture:
                    this.SetIcon(ControllerManager.Instance.GetIcon(this._picIcon));
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_FOTO_Choose", 0, ControllerManager.Instance.GetIcon("ic_folder"), OpenEnrichment);
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Edit", 1, ControllerManager.Instance.GetIcon("ic_edit_black"), OpenEditSettings);

                    if (BuildProductInfo.IsStudioProduct())
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility", 2, ControllerManager.Instance.GetIcon("ic_view_show_white"), OpenSubVisibilitySettings);
                        this.AddSubButton("RoomEdit_CT_RoomEnrichment_COMMON_ClickAction", 3, ControllerManager.Instance.GetIcon("ic_clickaction_white"), OpenClickActions);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 4, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    else
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 2, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    break;
                case MediaType.RoomConnector:
                    this.SetIcon(ControllerManager.Instance.GetIcon(this._connectorIcon));
                    // Connectors open transition settings from slot 0. Studio builds follow with
                    // visibility, scale, color and sorting in slots 1 to 4; other builds put color
                    // and sorting in slots 1 and 2.
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Settings", 0, ControllerManager.Instance.GetIcon("ic_blend_switch"), OpenTransitionSettings);

                    if (BuildProductInfo.IsStudioProduct())
                    {
                        ContainerEnrichment ContainerEnrichment = (Experience.Instance.GetEnrichment(this._containerID) as ContainerEnrichment);
                        string iconName = "ic_view_hidden";
                        Color iconColor = Colors.DefaultIconColor;

                        // The visibility button shows the action rather than the state. A visible
                        // connector shows the hide icon in the default color; any other mode shows
                        // the show icon in the pressed color. OnVisibleChange flips the same icon
                        // and color when the mode changes.
                        if (enrichment.VisibilityMode == VisibilityMode.Visible)
                        {
                            iconColor = Colors.DefaultIconColor;
                            iconName = "ic_view_hidden";
                        }
                        else
                        {
                            iconColor = Colors.PressedBGColor;
                            iconName = "ic_view_show";
                        }
                        SphereSubButton subButton = this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V2", 1, ControllerManager.Instance.GetIcon(iconName), OnVisibleChange);
                        subButton.SetColor(iconColor);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Scale", 2, ControllerManager.Instance.GetIcon("ic_crop"), ScaleEnrichment);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Edit", 3, ControllerManager.Instance.GetIcon("ic_paintbrush_color"), OpenColorSettings);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Sorting", 4, ControllerManager.Instance.GetIcon("ic_sorting_front_white"), this.OpenSortingOptions);
                    }
                    else
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Edit", 1, ControllerManager.Instance.GetIcon("ic_paintbrush_color"), OpenColorSettings);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Sorting", 2, ControllerManager.Instance.GetIcon("ic_sorting_front_white"), this.OpenSortingOptions);
                    }
                    break;
                case MediaType.Text:
                    this.SetIcon(ControllerManager.Instance.GetIcon(this._textIcon));
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Edit", 0, ControllerManager.Instance.GetIcon("ic_edit_black"), OpenEditSettings);

                    if (BuildProductInfo.IsStudioProduct())
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility", 1, ControllerManager.Instance.GetIcon("ic_view_show_white"), OpenSubVisibilitySettings);
                        this.AddSubButton("RoomEdit_CT_RoomEnrichment_COMMON_ClickAction", 2, ControllerManager.Instance.GetIcon("ic_clickaction_white"), OpenClickActions);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 3, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    else
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 1, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    break;
                case MediaType.Video:
                    this.SetIcon(ControllerManager.Instance.GetIcon(this._videoIcon));
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_Choose", 0, ControllerManager.Instance.GetIcon("ic_folder"), OpenEnrichment);
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Edit", 1, ControllerManager.Instance.GetIcon("ic_edit_black"), OpenEditSettings);

                    if (BuildProductInfo.IsStudioProduct())
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Settings", 2, ControllerManager.Instance.GetIcon("ic_settings"), this.OpenFunctionalSettings);
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 3, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    else
                    {
                        this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 2, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    }
                    break;
                // Markers have no media. The icon is dimmed to
                // Player_OrientationMarker.EnrichmentControlAlpha, which InternalOnEnter and
                // InternalOnLeave switch between, and the ring offers a viewport reset and
                // background rotation.
                case MediaType.OrientationMarker:
                    this.SetIcon(ControllerManager.Instance.GetIcon(this._orientationMarkerIcon));
                    // SetAlpha must come after SetIcon, because SetIcon resets the icon color and
                    // its alpha.
                    this.SetAlpha(Player_OrientationMarker.EnrichmentControlAlpha);
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_VIEWPORT_Reset", 0, ControllerManager.Instance.GetIcon("ic_undo"), ResetViewPort);
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_VIEWPORT_Rotation", 1, ControllerManager.Instance.GetIcon("ic_rotate_z_axis"), OpenBackgroundRotationSettings);
                    break;
                // Any other type gets the 'new' icon and only a Remove button.
                default:
                    this.SetIcon(ControllerManager.Instance.GetIcon("ic_new"));
                    this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Remove", 0, ControllerManager.Instance.GetIcon("ic_delete"), DeleteEnrichment);
                    break;
            }
        }

        /// <summary>
        /// Highlights 'no click action', hides the URL input and stores ClickAction.None. The
        /// stored URL is kept as it is. Nothing happens if the enrichment is not found.
        /// </summary>
        private void SetClickActionNone()
        {
            IEnrichmentProps enrichmentProps = Experience.Instance.GetEnrichment(this._enrichmentID);

            if (enrichmentProps != null)
            {
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_Default").SetColor(Colors.ActiveColor);
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_OpenWebsite").SetColor(Colors.DefaultIconColor);
                this.HideSubInputController(ClickActionURLSubInputId);
                enrichmentProps.ClickAction = ClickAction.None;
            }
        }

        /// <summary>
        /// Stores ClickAction.URL and shows the URL input; BuildClickActionURLSubInput also moves
        /// the highlight to the website button.
        /// </summary>
        private void SetClickActionOpenWebsite()
        {
            IEnrichmentProps enrichmentProps = Experience.Instance.GetEnrichment(this._enrichmentID);

            if (enrichmentProps != null)
            {
                enrichmentProps.ClickAction = ClickAction.URL;
                this.BuildClickActionURLSubInput(enrichmentProps);
            }
        }

        /// <summary>
        /// Leave handler of the URL input. Empty text clears the stored URL, falls back to no click
        /// action and returns false; any other text is stored and accepted. Together with
        /// LeaveClickActionMenu, this stops a URL click action from staying with an empty URL on
        /// these paths.
        /// </summary>
        private bool InternalOnURLChangeLeave(ref string scrollText)
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);

            if(string.IsNullOrEmpty(scrollText))
            {
                enrichment.ClickActionURL = string.Empty;
                this.SetClickActionNone();
                return false;
            }

            enrichment.ClickActionURL = scrollText;

            return true;
        }

        /// <summary>
        /// Enter handler of the URL input. When no URL is stored yet, or the field still holds the
        /// default URL that BuildClickActionURLSubInput shows for an empty one, the text becomes
        /// the bare scheme so typing starts after it. It always accepts.
        /// </summary>
        private bool InternalOnEnterInputfield(ref string scrollText)
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);

            // Reads ClickActionURL from the props, so the enrichment must exist when the input
            // gains focus.
            if (string.IsNullOrEmpty(enrichment.ClickActionURL) || scrollText.Equals("http://vendor.example"))
            {
                scrollText = "http://";
            }
            return true;
        }

        /// <summary>
        /// Validation delegate that writes every edit straight into ClickActionURL and accepts it.
        /// The cursor position is left unchanged.
        /// </summary>
        private bool InternalOnURLChanged(ref string scrollText, ref int cursorPosition)
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);
            enrichment.ClickActionURL = scrollText;
            return true;
        }

        /// <summary>
        /// Toggles the container between Minimized and Visible and updates the V1 button's icon and
        /// color; any mode other than Minimized becomes Minimized. Minimizing also forces every
        /// contained enrichment to show player controls and turn autoplay off. OnAutoPlayChange and
        /// OnShowControlsChange keep the same rule from the other side. Nothing happens if the
        /// container is not found.
        /// </summary>
        private void SetMinimized()
        {
            IEnrichmentProps containerProps = Experience.Instance.GetEnrichment(this._containerID);

            if (containerProps != null)
            {
                if (containerProps.VisibilityMode == VisibilityMode.Minimized)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1").SetTexture(ControllerManager.Instance.GetIcon("ic_view_scene_white"));
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1").SetColor(Colors.DefaultIconColor);
                    containerProps.VisibilityMode = VisibilityMode.Visible;
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1").SetTexture(ControllerManager.Instance.GetIcon("ic_view_object_white"));
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1").SetColor(Colors.PressedBGColor);

                    containerProps.VisibilityMode = VisibilityMode.Minimized;

                    // The container props must also implement IContainerProps. A null or empty
                    // list leaves the contained enrichments unchanged.
                    IContainerProps containerPropsInterface = (containerProps as IContainerProps);
                    List<Guid> containedEnrichments = containerPropsInterface.ContainedEnrichments;

                    if (containedEnrichments != null && containedEnrichments.Count > 0)
                    {
                        foreach (Guid enrichmentGuid in containedEnrichments)
                        {
                            IEnrichmentProps containdeEnrichment = Experience.Instance.GetEnrichment(enrichmentGuid);

                            // For each video, the Controls and AutoPlay buttons are recolored to
                            // match the forced flags. This relies on those buttons being present
                            // in the open menu.
                            if (containdeEnrichment.Type == MediaType.Video)
                            {
                                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.ActiveColor);
                                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.DefaultIconColor);
                            }
                            containdeEnrichment.ShowPlayerControls = true;
                            containdeEnrichment.IsAutoplay = false;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Flips this enrichment between Visible and Disabled, passes the mode to its player, and
        /// swaps the V2 button's icon and color to match the choice made in ArrangeSubButtons. Any
        /// mode other than Visible becomes Visible.
        /// </summary>
        private void OnVisibleChange()
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);
            Player_Enrichment enrichmentPlayer = (Experience.Instance.GetEnrichmentPlayer(this._enrichmentID) as Player_Enrichment);

            if (enrichment.VisibilityMode == VisibilityMode.Visible)
            {
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V2").SetTexture(ControllerManager.Instance.GetIcon("ic_view_show"));
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V2").SetColor(Colors.PressedBGColor);
                enrichment.VisibilityMode = VisibilityMode.Disabled;
                enrichmentPlayer.SetDisabledMode(VisibilityMode.Disabled);
            }
            else
            {
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V2").SetTexture(ControllerManager.Instance.GetIcon("ic_view_hidden"));
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V2").SetColor(Colors.DefaultIconColor);
                enrichment.VisibilityMode = VisibilityMode.Visible;
                enrichmentPlayer.SetDisabledMode(VisibilityMode.Visible);
            }

            // Connectors then build a RoomConnectorViewModel for this enrichment and call
            // SetBackground after the new mode has been stored.
            if (this._enrichmentType == MediaType.RoomConnector)
            {
                RoomConnectorViewModel roomConnectorViewModel = new RoomConnectorViewModel(this._enrichmentID);
                roomConnectorViewModel.SetBackground();
            }
        }

        /// <summary>
        /// Toggles looping and colors the Loop button by media type. The enrichment is passed to
        /// EditSceneManager.SetEnrichmentDuration only after the flag has changed, so that call
        /// sees the new loop setting.
        /// </summary>
        private void OnLoopChange()
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);
            Player_Enrichment enrichmentPlayer = (Experience.Instance.GetEnrichmentPlayer(this._enrichmentID) as Player_Enrichment);
            string buttonName = string.Empty;

            // The button id is chosen by media type; for any other type it stays empty.
            if (enrichment.Type == MediaType.Audio)
            {
                buttonName = "RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions_Loop";
            }
            else if (enrichment.Type == MediaType.Video)
            {
                buttonName = "RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Loop";
            }

            if (!enrichment.IsLoop)
            {
                this.GetSubButton(buttonName).SetColor(Colors.ActiveColor);
                enrichment.IsLoop = true;
            }
            else
            {
                IEnrichmentProps room = Experience.Instance.GetEnrichment(this._roomID);

                this.GetSubButton(buttonName).SetColor(Colors.DefaultIconColor);
                enrichment.IsLoop = false;
            }

            EditSceneManager.Instance.SetEnrichmentDuration(enrichment);
        }

        /// <summary>
        /// Toggles autoplay. Turning it on also makes the container Visible and resets the V1
        /// button, because under SetMinimized's rule a minimized container has autoplay off.
        /// Turning it off forces player controls on and highlights the Controls button.
        /// </summary>
        private void OnAutoPlayChange()
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);
            Player_Enrichment enrichmentPlayer = (Experience.Instance.GetEnrichmentPlayer(this._enrichmentID) as Player_Enrichment);
            IEnrichmentProps containerEnrichment = Experience.Instance.GetEnrichment(this._containerID);

            // Autoplay on: the AP button is highlighted and the container leaves Minimized in the
            // same step.
            if (!enrichment.IsAutoplay)
            {
                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.ActiveColor);
                enrichment.IsAutoplay = true;
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1").SetTexture(ControllerManager.Instance.GetIcon("ic_view_scene_white"));
                this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1").SetColor(Colors.DefaultIconColor);
                containerEnrichment.VisibilityMode = VisibilityMode.Visible;
            }
            else
            {
                // Autoplay off: controls are forced on, so through these buttons autoplay and
                // controls are never both off.
                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.DefaultIconColor);
                enrichment.IsAutoplay = false;
                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.ActiveColor);
                enrichment.ShowPlayerControls = true;
            }
        }

        /// <summary>
        /// Toggles player controls. Turning them on always works. Turning them off is refused while
        /// the container is Minimized; otherwise autoplay is switched on at the same time. Example:
        /// with controls on and the container Visible, a press turns controls off and autoplay on;
        /// the same press with the container Minimized changes nothing.
        /// </summary>
        private void OnShowControlsChange()
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);
            Player_Enrichment enrichmentPlayer = (Experience.Instance.GetEnrichmentPlayer(this._enrichmentID) as Player_Enrichment);
            IEnrichmentProps containerEnrichment = Experience.Instance.GetEnrichment(this._containerID);

            if (!enrichment.ShowPlayerControls)
            {
                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.ActiveColor);
                enrichment.ShowPlayerControls = true;
            }
            else if (containerEnrichment.VisibilityMode != VisibilityMode.Minimized)
            {
                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.DefaultIconColor);
                this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.ActiveColor);
                enrichment.ShowPlayerControls = false;
                enrichment.IsAutoplay = true;
            }
        }

        /// <summary>
        /// Opens the volume scroller at the bottom position, starting at the stored volume scaled
        /// to 0..100; a volume of 0.35 starts at 35. Enrichments that are not audio or video, or
        /// whose props are not the expected class, start at 100. The new controller replaces
        /// _scrollController.
        /// </summary>
        private void ArrangeVolumeSettingsScrollControl()
        {
            SphereScrollControllerData scrollControllerData = new SphereScrollControllerData
            {
                Id = VolumeSettingsScrollerId,
                StartSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                EndSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                InnerSphereRadius = this.InnerSphereRadius,
                OuterSphereRadius = this.OuterSphereRadius,
                StartTexture = ControllerManager.Instance.GetIcon("ic_speaker"),
                InitScrollValue = 100,
                ScrollValueDelegate = OnVolumeSettingsChangedCallback
            };

            // The start value depends on the concrete props class, so it is read after the data
            // object has been built with the default of 100.
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);

            if (enrichment.Type == MediaType.Audio)
            {
                AudioEnrichment audioEnrichment = (enrichment as AudioEnrichment);

                if (audioEnrichment != null)
                {
                    scrollControllerData.InitScrollValue = audioEnrichment.Volume * 100;
                }
                else
                {
                    scrollControllerData.InitScrollValue = 100;
                }
            }
            else if (enrichment.Type == MediaType.Video)
            {
                MPMPVideoPlayerEnrichment videoEnrichment = (enrichment as MPMPVideoPlayerEnrichment);

                if (videoEnrichment != null)
                {
                    scrollControllerData.InitScrollValue = videoEnrichment.Volume * 100;
                }
                else
                {
                    scrollControllerData.InitScrollValue = 100;
                }
            }

            this._scrollController = this.AddSubScrollController(scrollControllerData);
        }

        /// <summary>
        /// Opens the background rotation scroller for orientation markers. It reads the room's z
        /// rotation and turns it into a scroll value and a shown angle using the same mapping as
        /// the default branch of ConvertScrollValueToAngle, which applies because _axis is empty
        /// here. A z of exactly 0 keeps the centre value 50 and input 0.
        /// </summary>
        private void ArrangeBackgroundRotationScrollControl()
        {
            SphereScrollControllerData scrollControllerData = new SphereScrollControllerData
            {
                Id = BackgroundRotationScrollerId,
                StartSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                EndSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                InnerSphereRadius = this.InnerSphereRadius,
                OuterSphereRadius = this.OuterSphereRadius,
                ShowInputField = true,

                StartTexture = ControllerManager.Instance.GetIcon("ic_rotate_z_axis"),
                ScrollValueDelegate = OnBackgroundRotationChangedCallback,
                ConvertToScrollValueDelegate = this.OnConvertToScrollValue_Rotation,
                ConvertToScrollTextDelegate = this.OnConvertToScrollText_Rotation,
                LeaveScrollControllerDelegate = this.OnLeaveScrollController_Rotation
            };

            float initScrollValue = 50;
            float initInputValue = 0;

            IEnrichmentProps room = Experience.Instance.GetEnrichment(this._roomID);

            if (room != null)
            {
                if (room.Orientation.eulerAngles.z != 0)
                {
                    float angle = room.Orientation.eulerAngles.z;

                    initScrollValue = angle - 360;

                    // The shown angle is the negated z folded into -180..180: z = 90 shows -90,
                    // and z = 270 shows 90.
                    initInputValue = (angle >= 180) ? -(angle - 360) : -angle;
                    // Trace for z = 90: (360 - 90 + 180) * 100 / 360 = 125, and % 100 gives 25,
                    // which converts back as 25 * 3.6 - 180 = -90. For z = 270 the result is 270 *
                    // 100 / 360 = 75, matching the shown 90.
                    initScrollValue = (-initScrollValue + 180) * 100 / 360;
                    initScrollValue %= 100;             

                 }
             }

             scrollControllerData.InitScrollValue = initScrollValue;
             scrollControllerData.InitInputText = initInputValue.ToString("F2");

             this._scrollController = this.AddSubScrollController(scrollControllerData);
         }

        /// <summary>
        /// Opens the transparency scroller with the stored Transparency scaled to 0..100. Text,
        /// picture, video and connector props are checked in that order; anything else starts at
        /// 100. The input shows the same number with two decimals, so 0.4 gives 40 and 40.00.
        /// OnTransparentChangedCallback divides by 100 again on the way back.
        /// </summary>
        private void ArrangeTransparentScrollControl()
        {
            SphereScrollControllerData scrollControllerData = new SphereScrollControllerData
            {
                Id = TransparencyScrollerId,
                StartSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                EndSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                InnerSphereRadius = this.InnerSphereRadius,
                OuterSphereRadius = this.OuterSphereRadius,
                StartTexture = ControllerManager.Instance.GetIcon("ic_opacity_white"),
                ShowInputField = true,

                ScrollValueDelegate = OnTransparentChangedCallback,
            };

            float initScrollValue = 100;

            if (Experience.Instance.GetEnrichment(this._enrichmentID) is TextEnrichment)
            {
                TextEnrichment textEnrichment = Experience.Instance.GetEnrichment(this._enrichmentID) as TextEnrichment;
                initScrollValue = textEnrichment.Transparency * 100;
            }
            else if (Experience.Instance.GetEnrichment(this._enrichmentID) is PictureEnrichment)
            {
                PictureEnrichment pictureEnrichment = Experience.Instance.GetEnrichment(this._enrichmentID) as PictureEnrichment;
                initScrollValue = pictureEnrichment.Transparency * 100;
            }
            else if (Experience.Instance.GetEnrichment(this._enrichmentID) is MPMPVideoPlayerEnrichment)
            {
                MPMPVideoPlayerEnrichment videoEnrichment = Experience.Instance.GetEnrichment(this._enrichmentID) as MPMPVideoPlayerEnrichment;
                initScrollValue = videoEnrichment.Transparency * 100;
            }
            else if (Experience.Instance.GetEnrichment(this._enrichmentID) is RoomConnectorEnrichment)
            {
                RoomConnectorEnrichment roomConnectorEnrichment = Experience.Instance.GetEnrichment(this._enrichmentID) as RoomConnectorEnrichment;
                initScrollValue = roomConnectorEnrichment.Transparency * 100;
            }

            scrollControllerData.InitScrollValue = initScrollValue;
            scrollControllerData.InitInputText = initScrollValue.ToString("F2");

            this._scrollController = this.AddSubScrollController(scrollControllerData);
        }

        /// <summary>
        /// Opens the background transparency scroller. A room connector reads the alpha of its
        /// Color; otherwise the container's BackgroundTransparency is used; with neither, the value
        /// is 100. An alpha of 0.25 starts at 25, and changes leave through
        /// OnBackgroundTransparentChangedCallback divided by 100.
        /// </summary>
        private void ArrangeBackgroundTransparentScrollControl()
        {
            SphereScrollControllerData scrollControllerData = new SphereScrollControllerData
            {
                Id = BackgroundTransparencyScrollerId,
                StartSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                EndSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                InnerSphereRadius = this.InnerSphereRadius,
                OuterSphereRadius = this.OuterSphereRadius,

                StartTexture = ControllerManager.Instance.GetIcon("ic_bg_opacity_white"),
                ShowInputField = true,

                ScrollValueDelegate = this.OnBackgroundTransparentChangedCallback
            };
            RoomConnectorEnrichment RoomConnectorEnrichment = Experience.Instance.GetEnrichment(this._enrichmentID) as RoomConnectorEnrichment;
            ContainerEnrichment ContainerEnrichment = Experience.Instance.GetEnrichment(this._containerID) as ContainerEnrichment;


            // The connector check comes first, so a connector's own color alpha takes precedence
            // over the container's background transparency.
            if (RoomConnectorEnrichment != null && RoomConnectorEnrichment.Type == MediaType.RoomConnector)
            {
                scrollControllerData.InitScrollValue = RoomConnectorEnrichment.Color.a * 100;
            }
            else if (ContainerEnrichment != null)
            {
                scrollControllerData.InitScrollValue = ContainerEnrichment.BackgroundTransparency * 100;
            }
            else
            {
                scrollControllerData.InitScrollValue = 100;
            }

            scrollControllerData.InitInputText = scrollControllerData.InitScrollValue.ToString("F2");

            this._scrollController = this.AddSubScrollController(scrollControllerData);
        }

        /// <summary>
        /// Opens the rotation scroller for the current _axis, so OpenRotateX, OpenRotateY or
        /// OpenRotateZ must set _axis first. The id and icon follow the axis, and the start value
        /// comes from the container's current Euler angle; an angle of exactly 0 keeps the centre
        /// 50 and input 0. Each branch folds the angle into a signed range so that
        /// ConvertScrollValueToAngle returns the shown angle.
        /// </summary>
        private void ArrangeRotateScrollControl()
        {
            EnrichmentPropsImpl enrichmentPropsImpl = (Experience.Instance.GetEnrichment(this._enrichmentID) as EnrichmentPropsImpl);
             SphereScrollControllerData scrollControllerData = new SphereScrollControllerData
             {
                 Id = RotateScrollerId + this._axis,
                 StartSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                 EndSpherePosition = SphereScrollControllerData.SpherePosition.Bottom,
                 InnerSphereRadius = this.InnerSphereRadius,
                 OuterSphereRadius = this.OuterSphereRadius,
                 ShowInputField = true,

                 InitScrollValue = 50,
                 InitInputText = "0",

                 ScrollValueDelegate = OnRotateChangedCallback,
                 ConvertToScrollValueDelegate = this.OnConvertToScrollValue_Rotation,
                 ConvertToScrollTextDelegate = this.OnConvertToScrollText_Rotation,
                 LeaveScrollControllerDelegate = this.OnLeaveScrollController_Rotation
             };

            // Any other _axis value matches no case and keeps the plain defaults with no icon.
            switch (this._axis)
             {
                 case "x":
                     scrollControllerData.StartTexture = ControllerManager.Instance.GetIcon("ic_rotate_x_axis");
                     float angleX = this._containerViewModel.GetRotateValues().eulerAngles.x;

                     if (angleX != 0)
                     {
                         angleX = (angleX >= 270) ? -(angleX - 360) : -angleX;
                         scrollControllerData.InitScrollValue = angleX / 1.8f;
                         // The 50 centre offset is added, as for y and z. Example: x = 300 gives
                         // 60 / 1.8 = 33.3, then 83.3. x = 30 gives -16.7, then 33.3.
                         scrollControllerData.InitScrollValue = scrollControllerData.InitScrollValue + 50;
                         scrollControllerData.InitInputText = angleX.ToString("F2");
                     }

                     break;
                 case "y":
                     scrollControllerData.StartTexture = ControllerManager.Instance.GetIcon("ic_rotate_y_axis");
                     float angleY = this._containerViewModel.GetRotateValues().eulerAngles.y;

                     if (angleY != 0)
                     {
                         // y keeps its sign: y = 300 becomes -60, scroll -60 / 1.8 + 50 = 16.7,
                         // and 16.7 * 1.8 - 90 gives -60 again.
                         angleY = (angleY >= 270) ? angleY - 360 : angleY;
                         scrollControllerData.InitScrollValue = angleY / 1.8f;
                         scrollControllerData.InitScrollValue = scrollControllerData.InitScrollValue + 50;
                         scrollControllerData.InitInputText = angleY.ToString("F2");
                     }

                     break;
                 case "z":
                     scrollControllerData.StartTexture = ControllerManager.Instance.GetIcon("ic_rotate_z_axis");
                     float angleZ = this._containerViewModel.GetRotateValues().eulerAngles.z;

                     if (angleZ != 0)
                     {
                         // z uses 3.6 per step and flips the sign: z = 90 becomes -90, scroll -90
                         // / 3.6 + 50 = 25, and 25 * 3.6 - 180 gives -90.
                         angleZ = (angleZ >= 180) ? -(angleZ - 360) : -angleZ;
                         scrollControllerData.InitScrollValue = angleZ / 3.6f;
                         scrollControllerData.InitScrollValue = scrollControllerData.InitScrollValue + 50;
                         scrollControllerData.InitInputText = angleZ.ToString("F2");
                     }

                     break;
             }

             this._scrollController = this.AddSubScrollController(scrollControllerData);
         }

        /// <summary>
        /// Passes the raw scroll value to the view model. Unlike the transparency callbacks, it is
        /// not divided by 100.
        /// </summary>
        private void OnVolumeSettingsChangedCallback(float value)
        {
            if (this._containerViewModel != null)
            {
                this._containerViewModel.ChangeVolumeValue(value);
            }
        }

        /// <summary>
        /// The background rotation value is passed on unconverted; ChangeBackgroundRotationValue
        /// receives the raw scroll number.
        /// </summary>
        private void OnBackgroundRotationChangedCallback(float value)
        {
            if (this._containerViewModel != null)
            {
                this._containerViewModel.ChangeBackgroundRotationValue(value);
            }
        }

        /// <summary>
        /// Scales the scroll value back to the 0..1 range it was built from, so 40 becomes 0.4.
        /// Nothing happens while no view model is set.
        /// </summary>
        private void OnTransparentChangedCallback(float value)
        {
            if (this._containerViewModel != null)
            {
                this._containerViewModel.ChangeTransperentValue(value / 100f);
            }
        }

        private void OnBackgroundTransparentChangedCallback(float value)
        {
            if (this._containerViewModel != null)
            {
                this._containerViewModel.ChangeBackgroundTransparentValue(value / 100f);
            }
        }

        /// <summary>
        /// Turns the raw scroll value 0..100 into a rotation and hands it to the view model. The
        /// offsets here are not the same as in ConvertScrollValueToAngle. For scroll 75: x gives
        /// 90 - 135 = -45 degrees, y gives 135 - 90 = 45 degrees, and z gives 135 * 2 - 180 = 90,
        /// applied as Euler z = -90. Like z, x is applied with the sign of its shown angle flipped.
        /// </summary>
        private void OnRotateChangedCallback(float value)
        {
            // Multiplying by 1.8 first turns 0..100 into 0..180, and each axis then applies its
            // own offset.
            value *= 1.8f;

            if (this._containerViewModel != null)
            {
                Quaternion quaternion = Quaternion.Euler(0, 0, 0);

                switch (this._axis)
                {
                    case "x":
                        value = 90 - value;
                        quaternion = Quaternion.Euler(value, 0, 0);
                        break;
                    case "y":
                        value -= 90;
                        quaternion = Quaternion.Euler(0, value, 0);
                        break;
                    case "z":
                        value = value * 2 - 180;
                        quaternion = Quaternion.Euler(0, 0, -value);
                        break;
                }

                this._containerViewModel.SetRotateValues(quaternion, this._axis);
            }
        }

        /// <summary>
        /// Turns typed text into a scroll value for the rotation scrollers and reports whether it
        /// can be applied. Empty text is accepted with the centre value 50. The pattern allows a
        /// lone minus, or a signed whole number from 0 to 360 optionally followed by '/', '.' or
        /// ',' and digits; anything else is rejected.
        /// </summary>
        private bool OnConvertToScrollValue_Rotation(string scrollText, out float scrollValue)
        {
            bool valueValid = false;
            scrollValue = 50;

            if (!string.IsNullOrEmpty(scrollText))
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(scrollText, @"^(-|-?(360|[3][0-5][0-9]|[1-2][0-9]{2}|[1-9][0-9]|[0-9])([/.,][0-9]*)?)$"))
                {
                    // A comma is rewritten to a dot in the input field and this text is rejected,
                    // so the value is taken from the dotted text instead.
                    if (scrollText.Contains(","))
                    {
                        scrollText = scrollText.Replace(",", ".");
                        this._scrollController.SetInputFieldText(scrollText);
                        return false;
                    }
                    // The angle is mapped onto 0..100 for the current axis and rejected outside
                    // that range. On x or y, -90 gives 0 and 90 gives 100, while 120 gives 116.7
                    // and fails; on z the whole of -180..180 fits, and -90 gives 25.
                    if (float.TryParse(scrollText, out scrollValue))
                    {
                        scrollValue = this.ConvertScrollAngleToValue(scrollValue);
                        if (this.CheckForScrollValueRange(scrollValue))
                        {
                            valueValid = true;
                        }
                    }
                    else
                    {
                        // Text that the pattern allows but float.TryParse cannot read, such as a
                        // lone '-', is accepted as the centre value 50.
                        scrollValue = 50;
                        valueValid = true;
                    }
                }
            }
            else
            {
                valueValid = true;
            }

            return valueValid;
        }

        /// <summary>
        /// Shows the scroll value as an angle for the current axis, rounded to two decimals. Scroll
        /// 33.333 on x gives 33.333 * 1.8 - 90 = -30.0006, which is shown as -30.
        /// </summary>
        private bool OnConvertToScrollText_Rotation(float scrollValue, out string scrollText)
        {
            scrollValue = this.ConvertScrollValueToAngle(scrollValue);
            double newValue = System.Math.Round(scrollValue, 2);
            scrollText = newValue.ToString();
            return true;
        }

        /// <summary>
        /// On leaving, an empty field or a lone minus is replaced with 0, and the field is
        /// rewritten either way.
        /// </summary>
        private bool OnLeaveScrollController_Rotation(ref string scrollText)
        {
            if (string.IsNullOrEmpty(scrollText) || scrollText.Equals("-"))
            {
                scrollText = "0";
            }

            this._scrollController.SetInputFieldText(scrollText);
            return true;
        }

        /// <summary>
        /// On leaving a color field, a missing '#' is added and the text is padded with zeros to
        /// seven characters, so 'abc' becomes '#abc000'.
        /// </summary>
        private bool OnLeaveScrollController_Color(ref string scrollText)
        {
            if (!scrollText.StartsWith("#"))
            {
                scrollText = "#" + scrollText;
            }

            GetHexStringFromScrollText(ref scrollText);
            this._scrollController.SetInputFieldText(scrollText);

            return true;
        }

        /// <summary>
        /// Inverse of ConvertScrollAngleToValue. x and y span -90..90 at 1.8 degrees per step; z
        /// and the empty background axis span -180..180 at 3.6. Scroll 50 is 0 degrees in every
        /// branch, while scroll 25 is -45 on x or y and -90 on z.
        /// </summary>
        private float ConvertScrollValueToAngle(float scrollValue)
        {
            float newScrollValue = 0;

            switch (this._axis)
            {
                case "x":
                    newScrollValue = (scrollValue * 1.8f) - 90;
                    break;
                case "y":
                    newScrollValue = (scrollValue * 1.8f) - 90;
                    break;
                case "z":
                    newScrollValue = (scrollValue * 3.6f) - 180;
                    break;
                default:
                    newScrollValue = (scrollValue * 3.6f) - 180;
                    break;
            }

            return newScrollValue;
        }

        /// <summary>
        /// Maps an angle back to 0..100 for the axis: 45 on x or y gives (45 + 90) / 1.8 = 75, and
        /// 90 on z gives (90 + 180) / 3.6 = 75. Results are not clamped; CheckForScrollValueRange
        /// rejects any that fall outside.
        /// </summary>
        private float ConvertScrollAngleToValue(float scrollAngle)
        {
            float newScrollValue = 0;

            switch (this._axis)
            {
                case "x":
                    newScrollValue = (scrollAngle + 90) / 1.8f;
                    break;
                case "y":
                    newScrollValue = (scrollAngle + 90) / 1.8f;
                    break;
                case "z":
                    newScrollValue = (scrollAngle + 180) / 3.6f;
                    break;
                default:
                    newScrollValue = (scrollAngle + 180) / 3.6f;
                    break;
            }

            return newScrollValue;
        }

        /// <summary>
        /// Inclusive at both ends: 0 and 100 pass, while 100.1 or -0.1 fail.
        /// </summary>
        private bool CheckForScrollValueRange(float scrollValue)
        {
            if ((scrollValue < 0) || (scrollValue > 100))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Opens the text color scroller from the color menu; back returns to OpenColorSettings.
        /// </summary>
        public void ChangeTextColor()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenColorSettings);
            this.OnHover.RemoveListener(OnHoverEditSubMenu);
            this.HideAllSubButtons();
            this.ArrangeTextColorScrollControl();
        }

        /// <summary>
        /// Opens the background color ring at the top position. The color texture is the fill
        /// background with no fill color, and there is a hex input field with the color conversion
        /// delegates. Unlike the text color scroller, it sets no ring radii and no handle radius.
        /// </summary>
        private void ArrangeBackgroundColorScrollControl()
        {
            SphereScrollControllerData scrollControllerData = new SphereScrollControllerData
            {
                Id = BackgroundColorScrollerId,
                StartSpherePosition = SphereScrollControllerData.SpherePosition.Top,
                EndSpherePosition = SphereScrollControllerData.SpherePosition.Top,
                InnerSphereRadius = this.InnerSphereRadius,
                OuterSphereRadius = this.OuterSphereRadius,

                FillAreaFillColor = new Color32(0, 0, 0, 0),
                FillAreaBackgroundColor = new Color32(0, 0, 0, 0),
                FillAreaBackgroundCircleName = this.ColorGraphic,
                MaxFillAmount = 1.0f,

                Rotation = 0,
                ShowInputField = true,

                ScrollValueDelegate = (float ScrollValue) =>
                {
                    this.OnColorScrollValueChangedCallback(ScrollValue, BackgroundColorScrollerId);
                },
                ConvertToScrollValueDelegate = OnConvertToScrollValue_Color,
                ConvertToScrollTextDelegate = OnConvertToScrollText_Color,
                LeaveScrollControllerDelegate = this.OnLeaveScrollController_Color
            };

            // With neither a connector nor a container found, the ring starts at position 0 with
            // the text '#000000'.
            float initScrollValue = 0;
            Color initColor = Color.black;
            RoomConnectorEnrichment RoomConnectorEnrichment = Experience.Instance.GetEnrichment(this._enrichmentID) as RoomConnectorEnrichment;
            ContainerEnrichment ContainerEnrichment = Experience.Instance.GetEnrichment(this._containerID) as ContainerEnrichment;
            if (RoomConnectorEnrichment != null && RoomConnectorEnrichment.Type == MediaType.RoomConnector)
            {
                // The lookup table must be built before GetColorPositionOnTexture queries it, so
                // it is initialised in each branch first.
                this.InitLookupTableForColorGraphic();
                initColor = RoomConnectorEnrichment.Color;
                initScrollValue = this.GetColorPositionOnTexture(initColor, 10);
            }
            else if (ContainerEnrichment != null)
            {
                this.InitLookupTableForColorGraphic();
                initColor = ContainerEnrichment.BackgroundColor;
                initScrollValue = this.GetColorPositionOnTexture(initColor, 10);
            }

            scrollControllerData.InitScrollValue = initScrollValue;
            // Color converts implicitly to Color32 here, and the hex text leaves out alpha, so
            // black gives '#000000'.
            scrollControllerData.InitInputText = this.ConvertColorToHexString(initColor);

            this._scrollController = this.AddSubScrollController(scrollControllerData);
        }

        /// <summary>
        /// Same as the background color scroller but for a text enrichment's Color. The ring is
        /// drawn between radii 160 and 200 with a handle radius of 40.
        /// </summary>
        private void ArrangeTextColorScrollControl()
        {
            SphereScrollControllerData scrollControllerData = new SphereScrollControllerData
            {
                Id = TextColorScrollerId,
                StartSpherePosition = SphereScrollControllerData.SpherePosition.Top,
                EndSpherePosition = SphereScrollControllerData.SpherePosition.Top,
                InnerSphereRadius = this.InnerSphereRadius,
                OuterSphereRadius = this.OuterSphereRadius,

                FillAreaFillColor = new Color32(0, 0, 0, 0),
                FillAreaBackgroundColor = new Color32(0, 0, 0, 0),
                FillAreaBackgroundCircleName = this.ColorGraphic,
                FillAreaBackgroundInnerRadius = ColorChangeInnerDiameter,
                FillAreaBackgroundOuterRadius = ColorChangeOuterDiameter,

                HandleRadius = 40,

                MaxFillAmount = 1.0f,

                Rotation = 0,
                ShowInputField = true,

                ScrollValueDelegate = (float ScrollValue) =>
                {
                    this.OnColorScrollValueChangedCallback(ScrollValue, TextColorScrollerId);
                },
                ConvertToScrollValueDelegate = OnConvertToScrollValue_Color,
                ConvertToScrollTextDelegate = OnConvertToScrollText_Color,
                LeaveScrollControllerDelegate = this.OnLeaveScrollController_Color
            };

            float initScrollValue = 0;
            Color initColor = Color.black;
            TextEnrichment textEnrichment = Experience.Instance.GetEnrichment(this._enrichmentID) as TextEnrichment;
            if (textEnrichment != null)
            {
                this.InitLookupTableForColorGraphic();
                initColor = textEnrichment.Color;
                initScrollValue = this.GetColorPositionOnTexture(initColor, 10);
            }

            scrollControllerData.InitScrollValue = initScrollValue;
            scrollControllerData.InitInputText = this.ConvertColorToHexString(initColor);

            this._scrollController = this.AddSubScrollController(scrollControllerData);
        }

        /// <summary>
        /// Applies a color from the scroller by reading the hex text in the input field rather than
        /// Value. The scroller id then decides whether the container background or the active
        /// child's text color changes. Nothing happens without both a view model and a scroller.
        /// </summary>
        private void OnColorScrollValueChangedCallback(float Value, string ScrollerId)
        {
            if (this._containerViewModel != null && this._scrollController != null)
            {
                Color32 targetColor = new Color32();
                string hexValue = this._scrollController.InputFieldText;
                // Empty text means black; any other text is padded to seven characters first, so
                // '#f' becomes '#f00000'.
                if (string.IsNullOrEmpty(hexValue))
                {
                    hexValue = "#000000";
                }
                else
                {
                    GetHexStringFromScrollText(ref hexValue);
                }

                targetColor = this.HexToColor(hexValue);

                if (ScrollerId.Equals(BackgroundColorScrollerId))
                {
                    // Hintergrund
                    this._containerViewModel.ChangeBackgroundColorValue(targetColor);
                }
                else if (ScrollerId.Equals(TextColorScrollerId))
                {
                    // Textfarbe
                    this._containerViewModel.ActiveChild.OnColorChangedClicked(targetColor);
                }
            }
        }

        /// <summary>
        /// Turns typed hex into a ring position. The pattern allows an optional '#' and up to six
        /// hex digits, so partial input such as '#f' passes and is read after padding as '#f00000'.
        /// Text without '#' is rewritten with it and rejected this time. Empty text maps to the
        /// position of black.
        /// </summary>
        private bool OnConvertToScrollValue_Color(string scrollText, out float scrollValue)
        {
            bool valueValid = false;
            scrollValue = 0;

            if (!string.IsNullOrEmpty(scrollText))
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(scrollText, @"^#{0,1}[0-9a-fA-F]{0,6}$"))
                {
                    if (!scrollText.StartsWith("#"))
                    {
                        scrollText = "#" + scrollText;
                        this._scrollController.SetInputFieldText(scrollText);
                        return false;
                    }

                    GetHexStringFromScrollText(ref scrollText);
                    Color32 colorValue = this.HexToColor(scrollText);
                    scrollValue = this.GetColorPositionOnTexture(colorValue, 10);
                    valueValid = true;
                }
            }
            else 
            {
                scrollValue = GetColorPositionOnTexture(Color.black, 10);
                valueValid = true;
            }

            return valueValid;
        }

        /// <summary>
        /// Shows the color under the controller's last hit point as '#RRGGBB'; the color is sampled
        /// from the texture rather than computed from scrollValue.
        /// </summary>
        private bool OnConvertToScrollText_Color(float scrollValue, out string scrollText)
        {
            Color32 color = new Color32();

            this.GetColorFromTexture(ref color);
            scrollText = this.ConvertColorToHexString(color);

            return true;
        }

        /// <summary>
        /// Two upper-case hex digits per channel with alpha left out, so (255, 128, 0) gives
        /// '#FF8000'.
        /// </summary>
        private string ConvertColorToHexString(Color32 Color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", Color.r, Color.g, Color.b);
        }

        /// <summary>
        /// Appends zeros until the text is seven characters long; longer text stays as it is.
        /// </summary>
        private static void GetHexStringFromScrollText(ref string scrollText)
        {
            while (scrollText.Length < 7)
            {
                scrollText += "0";
            }
        }

        /// <summary>
        /// Asks the lookup table for a color's ring position. It starts at the given tolerance and
        /// widens by 5 up to 360 until a match is found, so the default 10 allows at most 71 tries.
        /// If none matches, the position from the last attempt is returned.
        /// </summary>
        private float GetColorPositionOnTexture(Color32 Color, int Variance = 10)
        {
            float ColorPosition = 0f;
            for (int tolerance = Variance; tolerance <= 360; tolerance += 5)
            {
                if (Singleton<LookUpTableHelper>.Instance.TryGetScrollerPositionFromLUTTexture(Color, tolerance, out ColorPosition))
                {
                    break;
                }
            }

            return ColorPosition;
        }

        /// <summary>
        /// Reads the ring texture pixel under the scroller's last hit point. The hit point is
        /// scaled to length 89, one under the mean radius 90, shifted so the ring centre sits at
        /// (90, 90), divided by the mean diameter 180 and stretched to the texture size. Example:
        /// hit (30, 40) has length 50 and becomes (53.4, 71.2), then (143.4, 161.2), then (0.797,
        /// 0.896), which on a 256-pixel texture is pixel (203, 229). Returns false without the
        /// texture or a scroller.
        /// </summary>
        private bool GetColorFromTexture(ref Color32 ResultColor)
        {
            Texture2D textureColor = ControllerManager.Instance.GetIcon(this.ColorGraphic);

            if (textureColor != null && this._scrollController != null)
            {
                int DefaultDiameter = (this.ColorChangeOuterDiameter + this.ColorChangeInnerDiameter) / 2;
                int DefaultRadius = DefaultDiameter / 2;

                Vector2 HitPoint = this._scrollController.LastHitPoint;
                float CurrentLength = System.Math.Abs(HitPoint.magnitude);
                float Factor = (DefaultRadius - 1) / CurrentLength;

                // move hitpoint x,y to left bottom corner
                HitPoint.x *= Factor;
                HitPoint.y *= Factor;
                // After scaling, the point lies on a circle of radius 89 around the origin; adding
                // 90 keeps both coordinates between 1 and 179.
                HitPoint += new Vector2(DefaultRadius, DefaultRadius);

                Vector2 ScaledPosition = new Vector2
                {
                    x = HitPoint.x / DefaultDiameter,
                    y = HitPoint.y / DefaultDiameter
                };

                Vector2 DestinationPixel = new Vector2
                {
                    x = ScaledPosition.x * textureColor.width,
                    y = ScaledPosition.y * textureColor.height,
                };

                ResultColor = textureColor.GetPixel((int)DestinationPixel.x, (int)DestinationPixel.y);

                return true;
            }

            return false;
        }

        private void InitLookupTableForColorGraphic()
        {
            Texture2D textureColor = ControllerManager.Instance.GetIcon(this.ColorGraphic);
            if (textureColor != null)
            {
                // Takes a quarter of the summed radii, 360 / 4 = 90, and scales it from the
                // 200-unit outer radius to texture pixels. A 256-pixel wide texture gives 90 * 256
                // / 200 = 115 after integer division. The table is centred on the texture.
                int DefaultDiameter = (this.ColorChangeOuterDiameter + this.ColorChangeInnerDiameter) / 4;
                int LUTRadius = (DefaultDiameter * textureColor.width) / this.ColorChangeOuterDiameter;
                Vector2 LUTPosition = new Vector2
                {
                    x = textureColor.width / 2,
                    y = textureColor.height / 2
                };

                Singleton<LookUpTableHelper>.Instance.Init(textureColor, LUTRadius, LUTPosition);
            }
        }

        /// <summary>
        /// Reads the first three pairs of hex digits found anywhere in the text, so a leading '#'
        /// is skipped: '#1A2B3C' gives r 26, g 43 and b 60. If there are not three pairs, the
        /// default Color32 is returned.
        /// </summary>
        private Color32 HexToColor(string HexValue)
        {
            Color32 color = new Color32();

            System.Text.RegularExpressions.Match MatchResult = System.Text.RegularExpressions.Regex.Match(HexValue, "([0-9a-fA-F]{2})([0-9a-fA-F]{2})([0-9a-fA-F]{2})");
            if (MatchResult.Success && MatchResult.Groups.Count == 4)
            {
                color.r = Byte.Parse(MatchResult.Groups[1].ToString(), System.Globalization.NumberStyles.HexNumber);
                color.g = Byte.Parse(MatchResult.Groups[2].ToString(), System.Globalization.NumberStyles.HexNumber);
                color.b = Byte.Parse(MatchResult.Groups[3].ToString(), System.Globalization.NumberStyles.HexNumber);
            }

            return color;
        }

        private void OnHoverEnrichmentControl()
        {
            // GetString falls back to a single space, which Trim turns into an empty string, so a
            // missing key gives empty tooltip text. The hover handlers below follow the same
            // pattern.
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Base_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Base_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        private void OnHoverEditSubMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Edit_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Edit_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        private void OnHoverRotateSubMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Rotate_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Rotate_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        private void OnHoverClickActionsSubMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_ClickAction_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_ClickAction_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        /// <summary>
        /// Picks the audio or video tooltip keys; for other types the tooltip is left unchanged.
        /// </summary>
        private void OnHoverPlayOptionsSubMenu()
        {
            EnrichmentPropsImpl enrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as EnrichmentPropsImpl);

            if (enrichment.Type == MediaType.Audio)
            {
                string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions_HEADER", " ");
                title = title.Trim();

                string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions_TEXT", " ");
                description = description.Trim();

                this.SetToolTippText(title, description);
            }
            else if (enrichment.Type == MediaType.Video)
            {
                string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_HEADER", " ");
                title = title.Trim();

                string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_TEXT", " ");
                description = description.Trim();

                this.SetToolTippText(title, description);
            }
        }

        

        private void OnHoverTransitionSubMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        private void OnHoverBackgroundRotateSubMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_VIEWPORT_Rotation_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_VIEWPORT_Rotation_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        private void OnHoverVolumeSubMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_Player_CT_Volume_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_Player_CT_Volume_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        private void OnHoverOrientationMarker()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_VIEWPORT_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_VIEWPORT_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        /// <summary>
        /// Builds tooltip keys from the hovered id, so an id X reads TT_X_HEADER and TT_X_TEXT.
        /// When sub-button ids arrive here, the ids given to AddSubButton therefore also serve as
        /// key stems.
        /// </summary>
        private void OnHoverSubButtons(string id)
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        /// <summary>
        /// Falls back to string.Empty instead of a space; both trim to empty text.
        /// </summary>
        private void OnHoverVisibilitySubMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Visibility_HEADER", string.Empty);
            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Visibility_TEXT", string.Empty);
            title = title.Trim();
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        private void OnHoverSortingMenu()
        {
            string title = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Sorting_HEADER", " ");
            title = title.Trim();

            string description = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_RoomEnricht_COMMON_Sorting_TEXT", " ");
            description = description.Trim();

            this.SetToolTippText(title, description);
        }

        /// <summary>
        /// Deletes the enrichment together with its container. The play machine is removed from the
        /// room's state machine first, while the player can still be looked up. Then both IDs are
        /// removed from the experience, the parent object holding this control is destroyed, and a
        /// separate object named '&lt;enrichment id&gt;_Player' is destroyed if one is found.
        /// </summary>
        private void DeleteEnrichment()
        {
            Player_Room roomPlayer = Experience.Instance.GetEnrichmentPlayer(this._roomID) as Player_Room;

            if (roomPlayer != null)
            {
                Player_Enrichment enrichmentPlayer = Experience.Instance.GetEnrichmentPlayer(this._enrichmentID) as Player_Enrichment;

                if (enrichmentPlayer != null && enrichmentPlayer.GetPlayMachine() != null)
                {
                    roomPlayer.StateMachine.RemovePlayer(enrichmentPlayer.GetPlayMachine());
                }
            }

            Experience.Instance.RemoveEnrichment(this._roomID, this._enrichmentID);
            Experience.Instance.RemoveEnrichment(this._roomID, this._containerID);

            // Unity defers Destroy until after the current frame's update, so the lines below
            // still run and can still use this transform.
            GameObject.Destroy(this.transform.parent.gameObject);

            GameObject playerObject = GameObject.Find(this._enrichmentID.ToString() + "_Player");

            if (playerObject != null)
            {
                GameObject.Destroy(playerObject);
            }
        }

        /// <summary>
        /// Connector submenu with three transition types; the one matching the stored
        /// TransitionType is highlighted. Back returns to the main ring.
        /// </summary>
        private void OpenTransitionSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(OpenEnrichmentMainMenu);
            this.OnHover.RemoveListener(OnHoverEnrichmentControl);
            this.OnHover.AddListener(OnHoverTransitionSubMenu);
            this.HideAllSubButtons();

            RoomConnectorEnrichment connectorEnrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as RoomConnectorEnrichment);
            SphereSubButton subButton = this.AddSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_BWFade", 0, ControllerManager.Instance.GetIcon("ic_blend_blackout_white"), this.SetConnectorTransitionBWFade);
            if (connectorEnrichment.TransitionType == TransitionBase.TransitionType.BWFade)
            {
                subButton.SetColor(Colors.ActiveColor);
            }
            subButton = this.AddSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_CrossFade", 1, ControllerManager.Instance.GetIcon("ic_blend_crossout_white"), this.SetConnectorTransitionCrossFade);
            if (connectorEnrichment.TransitionType == TransitionBase.TransitionType.CrossFade)
            {
                subButton.SetColor(Colors.ActiveColor);
            }
            subButton = this.AddSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_Zoom_In", 2, ControllerManager.Instance.GetIcon("ic_blend_zoomin_white"), this.SetConnectorTransitionZoomIn);
            if (connectorEnrichment.TransitionType == TransitionBase.TransitionType.ZoomIn)
            {
                subButton.SetColor(Colors.ActiveColor);
            }
        }

        /// <summary>
        /// Each of the three setters highlights its own button and resets the other two, so exactly
        /// one stays highlighted. It then stores the type if the enrichment is a connector.
        /// </summary>
        private void SetConnectorTransitionBWFade()
        {
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_BWFade").SetColor(Colors.ActiveColor);
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_CrossFade").SetColor(Colors.DefaultIconColor);
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_Zoom_In").SetColor(Colors.DefaultIconColor);
            RoomConnectorEnrichment connectorEnrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as RoomConnectorEnrichment);
            if (connectorEnrichment != null)
            {
                connectorEnrichment.TransitionType = TransitionBase.TransitionType.BWFade;
            }
        }

        private void SetConnectorTransitionCrossFade()
        {
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_BWFade").SetColor(Colors.DefaultIconColor);
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_CrossFade").SetColor(Colors.ActiveColor);
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_Zoom_In").SetColor(Colors.DefaultIconColor);
            RoomConnectorEnrichment connectorEnrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as RoomConnectorEnrichment);
            if (connectorEnrichment != null)
            {
                connectorEnrichment.TransitionType = TransitionBase.TransitionType.CrossFade;
            }
        }

        private void SetConnectorTransitionZoomIn()
        {
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_BWFade").SetColor(Colors.DefaultIconColor);
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_CrossFade").SetColor(Colors.DefaultIconColor);
            this.GetSubButton("RoomEdit_CT_RoomEnricht_CONNECTOR_Transition_Zoom_In").SetColor(Colors.ActiveColor);
            RoomConnectorEnrichment connectorEnrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as RoomConnectorEnrichment);
            if (connectorEnrichment != null)
            {
                connectorEnrichment.TransitionType = TransitionBase.TransitionType.ZoomIn;
            }
        }

        /// <summary>
        /// Edit submenu with scale, rotate, color and sorting. The main and sorting tooltips are
        /// swapped for the edit tooltip, and any open scroller is hidden before the new buttons are
        /// laid out.
        /// </summary>
        private void OpenEditSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenEnrichmentMainMenu);
            this.OnHover.RemoveListener(OnHoverEnrichmentControl);
            this.OnHover.RemoveListener(OnHoverSortingMenu);
            this.OnHover.AddListener(OnHoverEditSubMenu);
            this.HideAllSubButtons();
            this.HideAllSubScrollControllers();

            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Scale", 0, ControllerManager.Instance.GetIcon("ic_crop"), this.ScaleEnrichment);
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Rotate", 1, ControllerManager.Instance.GetIcon("ic_rotate"), this.OpenSubButtonsRotate);
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Color", 2, ControllerManager.Instance.GetIcon("ic_paintbrush_color"), this.OpenColorSettings);

            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Sorting", 3, ControllerManager.Instance.GetIcon("ic_sorting_front_white"), this.OpenSortingOptions);

            // The view model repositions the control after the edit buttons are in place.
            this._containerViewModel.SetEnrichmentControlPosition();
        }

        /// <summary>
        /// Sorting submenu. Back goes to the main ring for connectors, whose sorting button sits
        /// there, and to the edit menu for other types, where their sorting button sits. All hover
        /// listeners are cleared before the sorting tooltip is added.
        /// </summary>
        private void OpenSortingOptions()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));

            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);

            if (enrichment.Type == MediaType.RoomConnector)
            {
                this.SetButtonCallback(this.OpenEnrichmentMainMenu);
            }
            else
            {
                this.SetButtonCallback(this.OpenEditSettings);
            }

            this.OnHover.RemoveAllListeners();
            this.OnHover.AddListener(OnHoverSortingMenu);
            this.HideAllSubButtons();
            this.HideAllSubScrollControllers();

            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_SortingFront", 0, ControllerManager.Instance.GetIcon("ic_sorting_front_white"), () => { this.SetRenderingOrderToFront(this._enrichmentID); });
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_SortingBackground", 1, ControllerManager.Instance.GetIcon("ic_sorting_back_white"), () => { this.SetRenderingOrderToBack(this._enrichmentID); });
        }

        /// <summary>
        /// Both sorting calls pass the stored enrichment and container IDs to SortingManager.
        /// </summary>
        private void SetRenderingOrderToFront(Guid enrichmentID)
        {
            SortingManager.Instance.ReorderEnrichmentToFront(this._enrichmentID, this._containerID);
        }

        private void SetRenderingOrderToBack(Guid enrichmentID)
        {
            SortingManager.Instance.ReorderEnrichmentToBack(this._enrichmentID, this._containerID);
        }


        /// <summary>
        /// Play-options menu for a video: minimize (V1), loop, volume, autoplay and player
        /// controls, each highlighted from the stored flags. Other types get only the visibility
        /// submenu button. Back returns to the main ring.
        /// </summary>
        private void OpenFunctionalSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenEnrichmentMainMenu);
            this.OnHover.RemoveListener(OnHoverEnrichmentControl);
            this.OnHover.AddListener(OnHoverPlayOptionsSubMenu);
            this.HideAllSubButtons();
            this.HideAllSubScrollControllers();

            EnrichmentPropsImpl enrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as EnrichmentPropsImpl);
            if (enrichment.Type == MediaType.Video)
            {
                ContainerEnrichment containerEnrichment = (Experience.Instance.GetEnrichment(this._containerID) as ContainerEnrichment);
                string iconName = "ic_view_scene_white";
                Color iconColor = Colors.DefaultIconColor;

                if (enrichment != null && containerEnrichment.VisibilityMode == VisibilityMode.Minimized)
                {
                    iconName = "ic_view_object_white";
                    iconColor = Colors.PressedBGColor;
                }
                SphereSubButton subButton = this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1", 0, ControllerManager.Instance.GetIcon(iconName), this.SetMinimized);
                subButton.SetColor(iconColor);
                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Loop", 1, ControllerManager.Instance.GetIcon("ic_loop_all"), this.OnLoopChange);
                if (enrichment.IsLoop)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Loop").SetColor(Colors.ActiveColor);
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Loop").SetColor(Colors.DefaultIconColor);
                }
                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_VOLUME", 2, ControllerManager.Instance.GetIcon("ic_speaker"), this.OpenVolumeSettings);
                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP", 3, ControllerManager.Instance.GetIcon("ic_play_auto"), this.OnAutoPlayChange);
                if (enrichment.IsAutoplay)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.ActiveColor);
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.DefaultIconColor);
                }

                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls", 4, ControllerManager.Instance.GetIcon("ic_play_show_trako"), this.OnShowControlsChange);

                // When controls are off, AutoPlay is highlighted as well, matching the rule that
                // controls and autoplay are never both off.
                if (enrichment.ShowPlayerControls)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.ActiveColor);
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.DefaultIconColor);
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.ActiveColor);
                }

            }
            else
            {
                this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility", 0, ControllerManager.Instance.GetIcon("ic_view_show_white"), this.OpenSubVisibilitySettings);
            }
        }

        /// <summary>
        /// Color submenu: background alpha, background color and alpha for every type, plus text
        /// color for text. Back normally goes to the edit menu.
        /// </summary>
        private void OpenColorSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenEditSettings);
            this.OnHover.RemoveListener(OnHoverEnrichmentControl);
            this.OnHover.AddListener(OnHoverEditSubMenu);
            this.HideAllSubButtons();
            this.HideAllSubScrollControllers();

            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_BackgroundAlpha", 0, ControllerManager.Instance.GetIcon("ic_bg_opacity_white"), this.OpenBackgroundTransparentSettings);
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_BackgroundColor", 1, ControllerManager.Instance.GetIcon("ic_bg_colors"), this.OpenBackgroundColorSettings);
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Alpha", 2, ControllerManager.Instance.GetIcon("ic_opacity_white"), this.OpenTransparentSettings);
            
            EnrichmentPropsImpl enrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as EnrichmentPropsImpl);

            if (enrichment.Type == MediaType.Text)
            {
                this.AddSubButton("RoomEdit_CT_RoomEnricht_TEXT_Color", 3, ControllerManager.Instance.GetIcon("ic_paintbrush"), ChangeTextColor);
            }
            else if (enrichment.Type == MediaType.RoomConnector)
            {
                // Connectors reach this menu from their main ring, so their back target is changed
                // to the main ring.
                this.SetButtonCallback(this.OpenEnrichmentMainMenu);
            }
        }

        /// <summary>
        /// Transparency scroller view; back returns to the color menu. The background transparency
        /// and background color openers below follow the same pattern.
        /// </summary>
        private void OpenTransparentSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenColorSettings);
            this.OnHover.RemoveListener(OnHoverEditSubMenu);
            this.HideAllSubButtons();
            this.ArrangeTransparentScrollControl();
        }

        /// <summary>
        /// Shared by the three axis openers. Each sets _axis before calling it, so the scroller id,
        /// icon and conversions match. Back returns to the rotate menu.
        /// </summary>
        private void InitAxis()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenRotateMenu);
            this.HideAllSubButtons();
            this.ArrangeRotateScrollControl();
        }

        private void OpenRotateX()
        {
            this._axis = "x";
            this.InitAxis();
        }

        private void OpenRotateY()
        {
            this._axis = "y";
            this.InitAxis();
        }

        private void OpenRotateZ()
        {
            this._axis = "z";
            this.InitAxis();
        }

        private void ResetRotation()
        {
            this._containerViewModel.SetRotateValues(new Quaternion(), "x");
            this._containerViewModel.SetRotateValues(new Quaternion(), "y");
            this._containerViewModel.SetRotateValues(new Quaternion(), "z");
        }

        private void OpenBackgroundRotationSettings()
        {
            // Clearing _axis makes the conversion methods take their default branch, -180..180 at
            // 3.6 per step, for the background rotation scroller.
            this._axis = string.Empty;
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenEnrichmentMainMenu);
            this.OnHover.RemoveAllListeners();
            this.OnHover.AddListener(OnHoverBackgroundRotateSubMenu);
            this.HideAllSubButtons();
            this.ArrangeBackgroundRotationScrollControl();
        }

        /// <summary>
        /// Volume scroller; back returns to the play options.
        /// </summary>
        private void OpenVolumeSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenSubButtonsPlayOptions);
            this.OnHover.RemoveAllListeners();
            this.OnHover.AddListener(OnHoverVolumeSubMenu);
            this.HideAllSubButtons();
            this.ArrangeVolumeSettingsScrollControl();

            EnrichmentPropsImpl enrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as EnrichmentPropsImpl);

            // For video the volume button lives in OpenFunctionalSettings, so back is pointed
            // there instead.
            if (enrichment.Type == MediaType.Video)
            {
                this.SetButtonCallback(this.OpenFunctionalSettings);
            }
        }

        private void OpenBackgroundTransparentSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenColorSettings);
            this.OnHover.RemoveListener(OnHoverEditSubMenu);
            this.HideAllSubButtons();
            this.ArrangeBackgroundTransparentScrollControl();
        }

        private void OpenBackgroundColorSettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenColorSettings);
            this.OnHover.RemoveListener(OnHoverEditSubMenu);
            this.HideAllSubButtons();
            this.ArrangeBackgroundColorScrollControl();
        }

        /// <summary>
        /// Returns to the first ring. A null callback turns dragging back on, every sub control is
        /// hidden, the submenu tooltips are dropped and the main tooltip restored, and then the
        /// ring is rebuilt.
        /// </summary>
        private void OpenEnrichmentMainMenu()
        {
            this.SetButtonCallback(null);
            this.HideAllSubButtons();
            this.HideAllSubScrollControllers();
            this.HideAllSubInputControllers();
            this.OnHover.RemoveListener(OnHoverEditSubMenu);
            this.OnHover.RemoveListener(OnHoverRotateSubMenu);
            this.OnHover.RemoveListener(OnHoverSortingMenu);
            this.OnHover.AddListener(OnHoverEnrichmentControl);
            this.ArrangeSubButtons(this._enrichmentID);

            // If the scale controls are still showing, ScaleEnrichment runs its leaving branch,
            // which re-enables the player's collider and releases the held Scale button.
            if (this._scaleButtons != null && this._scaleButtons.activeSelf)
            {
                this.ScaleEnrichment();
            }
        }

        /// <summary>
        /// Leaving the click-action menu with no URL stored falls back to no click action before
        /// the main ring is shown.
        /// </summary>
        private void LeaveClickActionMenu()
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);

            if (string.IsNullOrEmpty(enrichment.ClickActionURL))
            {
                this.SetClickActionNone();
            }

            this.OpenEnrichmentMainMenu();
        }

        /// <summary>
        /// Hides the axis scroller and shows the axis buttons again; OpenSubButtonsRotate then
        /// points back to the edit menu.
        /// </summary>
        private void OpenRotateMenu()
        {
            this.SetButtonCallback(null);
            this.HideAllSubScrollControllers();
            this.OpenSubButtonsRotate();
        }

        /// <summary>
        /// Toggles playback through the view model, then reads IsPlaying to pick the icon: playing
        /// shows pause, and paused shows play. The audio or video Play button is chosen by type.
        /// </summary>
        private void PlayOrPauseEnrichment()
        {
            if (this._containerViewModel != null)
            {
                EnrichmentPropsImpl enrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as EnrichmentPropsImpl);
                this._containerViewModel.OnPlayPauseBtnClicked();

                if (this._containerViewModel.IsPlaying)
                {
                    if (enrichment.Type == MediaType.Video)
                    {
                        this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_Play").SetTexture(ControllerManager.Instance.GetIcon("ic_trako_pause"));
                    }
                    else if (enrichment.Type == MediaType.Audio)
                    {
                        this.GetSubButton("RoomEdit_CT_RoomEnricht_AUDIO_Play").SetTexture(ControllerManager.Instance.GetIcon("ic_trako_pause"));
                    }
                }
                else
                {
                    if (enrichment.Type == MediaType.Video)
                    {
                        this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_Play").SetTexture(ControllerManager.Instance.GetIcon("ic_trako_play"));
                    }
                    else if (enrichment.Type == MediaType.Audio)
                    {
                        this.GetSubButton("RoomEdit_CT_RoomEnricht_AUDIO_Play").SetTexture(ControllerManager.Instance.GetIcon("ic_trako_play"));
                    }
                }
            }
        }

        /// <summary>
        /// Turns the player's collider on or off, but only when the player object also carries an
        /// InputItem.
        /// </summary>
        private void ActivateEnrichmentInputItem(bool Activate)
        {
            Player_Enrichment enrichmentPlayer = (Experience.Instance.GetEnrichmentPlayer(this._enrichmentID) as Player_Enrichment);

            if (enrichmentPlayer != null)
            {
                global::InputItem inputItem = enrichmentPlayer.gameObject.GetComponent<global::InputItem>();

                if (inputItem != null)
                {
                    Collider collider = enrichmentPlayer.gameObject.GetComponent<Collider>();

                    if (collider != null)
                    {
                        collider.enabled = Activate;
                    }
                }
            }
        }

        /// <summary>
        /// Switches scale mode depending on whether the scale controls are showing. If they are
        /// shown, the mode is left: the player's collider is re-enabled and the Scale button
        /// released. If they are hidden, the mode is entered: the collider is disabled and the
        /// Scale button held pressed.
        /// </summary>
        private void ScaleEnrichment()
        {
            if (this._scaleButtons != null && this._scaleButtons.activeSelf)
            {
                this.ActivateEnrichmentInputItem(true);
                this.UnHoldSubButton();
            }
            else if (this._scaleButtons != null && !this._scaleButtons.activeSelf)
            {
                this.ActivateEnrichmentInputItem(false);
                this.HoldSubButton("RoomEdit_CT_RoomEnricht_COMMON_Scale");
            }

            // SwitchScale is called whenever a view model is set, even when no scale controls were
            // found.
            if (this._containerViewModel != null)
            {
                this._containerViewModel.SwitchScale(this);
            }
        }

        /// <summary>
        /// Seeks the room to time 0 and pauses it before the view model's ChangeMedia runs.
        /// </summary>
        private void OpenEnrichment()
        {
            Experience.Instance.Seek(this._roomID, 0.0, PlayMachine.PlayState.Pausing);

            if (this._containerViewModel != null)
            {
                this._containerViewModel.ChangeMedia();
            }
        }

		/// <summary>
		/// Runs when an orientation marker drag ends. For each active sphere, a temporary copy is
		/// turned to look at the marker's parent, and its yaw becomes the room's orientation. The
		/// marker's local position and rotation are stored as well, and then the copy is destroyed.
		/// </summary>
		private void SetViewPort()
		{
			var spheres = EditSceneManager.Instance.GetActiveSphere();

			// With several active spheres, each pass overwrites the same room values, so the last
			// sphere's result is the one kept.
			foreach (var sphere in spheres)
			{
				// A copy is used so that LookAt leaves the active sphere's own rotation untouched.
				GameObject playObject = GameObject.Instantiate(sphere);
				playObject.transform.LookAt(this.gameObject.transform.parent.transform);
				IEnrichmentProps roomProps = Experience.Instance.GetEnrichment(this._roomID);

				if (roomProps != null)
				{
					Quaternion tempRotation = playObject.transform.rotation;
					Vector3 v = tempRotation.eulerAngles;
					v.x = 0;
					// Only the yaw from LookAt is kept: pitch is cleared, and the z roll set
					// through the background rotation scroller is preserved.
					v.z = roomProps.Orientation.eulerAngles.z;
					roomProps.Orientation = Quaternion.Euler(v);
					((IRoomProps)roomProps).OrientationMarkerPosition = this.gameObject.transform.parent.transform.localPosition;
					((IRoomProps)roomProps).OrientationMarkerRotation = this.gameObject.transform.parent.transform.localRotation;
				}

				GameObject.Destroy(playObject);
				playObject = null;
			}
		}

        /// <summary>
        /// Moves the marker back to its start pose, then repeats SetViewPort's calculation with the
        /// z roll also set to 0. Each active sphere's Euler angles are zeroed, and the drag
        /// controller's onMoved event fires.
        /// </summary>
        public void ResetViewPort()
        {
            this.gameObject.transform.parent.transform.position = this._initialPosition;
            this.gameObject.transform.parent.transform.rotation = this._initialRotation;
            var spheres = EditSceneManager.Instance.GetActiveSphere();

            foreach (var sphere in spheres)
            {
                GameObject playObject = GameObject.Instantiate(sphere);
                playObject.transform.LookAt(this.gameObject.transform.parent.transform);
                IEnrichmentProps roomProps = Experience.Instance.GetEnrichment(this._roomID);

                if (roomProps != null)
                {
                    Quaternion tempRotation = playObject.transform.rotation;
                    Vector3 v = tempRotation.eulerAngles;
                    v.x = 0;
                    v.z = 0;
                    roomProps.Orientation = Quaternion.Euler(v);
                    ((IRoomProps)roomProps).OrientationMarkerPosition = this.gameObject.transform.parent.transform.localPosition;
                    ((IRoomProps)roomProps).OrientationMarkerRotation = this.gameObject.transform.parent.transform.localRotation;

                    // The current scroller, if any, is set to 50; for the background rotation
                    // scroller that maps to 0 degrees, matching the cleared roll.
                    if (this._scrollController != null)
                    {
                        this._scrollController.SetScrollValue(50, string.Empty, true);
                    }
                }

                // Unlike SetViewPort, this also resets the sphere's own rotation.
                sphere.transform.eulerAngles = new Vector3();
                this.GetComponent<EnrichmentContainerDragController>().onMoved.Invoke();
                GameObject.Destroy(playObject);
                playObject = null;
            }
        }

        /// <summary>
        /// The axis buttons use slots 1 to 3 and leave slot 0 empty. Back returns to the edit menu.
        /// </summary>
        private void OpenSubButtonsRotate()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenEditSettings);
            this.OnHover.AddListener(OnHoverRotateSubMenu);
            this.OnHover.RemoveListener(OnHoverEnrichmentControl);
            this.HideAllSubButtons();

            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Rotate_X", 1, ControllerManager.Instance.GetIcon("ic_rotate_x_axis"), this.OpenRotateX);
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Rotate_Y", 2, ControllerManager.Instance.GetIcon("ic_rotate_y_axis"), this.OpenRotateY);
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Rotate_Z", 3, ControllerManager.Instance.GetIcon("ic_rotate_z_axis"), this.OpenRotateZ);
        }

        /// <summary>
        /// Play options for audio (loop and volume) and video (loop, volume, autoplay and
        /// controls), highlighted from the stored flags. Audio returns to the main ring and video
        /// to OpenFunctionalSettings.
        /// </summary>
        private void OpenSubButtonsPlayOptions()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenFunctionalSettings);
            this.OnHover.RemoveAllListeners();
            this.OnHover.AddListener(OnHoverPlayOptionsSubMenu);
            this.HideAllSubButtons();
            this.HideAllSubScrollControllers();

            EnrichmentPropsImpl enrichment = (Experience.Instance.GetEnrichment(this._enrichmentID) as EnrichmentPropsImpl);
            if (enrichment.Type == MediaType.Audio)
            {
                this.SetButtonCallback(this.OpenEnrichmentMainMenu);
                this.AddSubButton("RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions_Loop", 0, ControllerManager.Instance.GetIcon("ic_loop_all"), this.OnLoopChange);
                if (enrichment.IsLoop)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions_Loop").SetColor(Colors.ActiveColor);
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions_Loop").SetColor(Colors.DefaultIconColor);
                }

                this.AddSubButton("RoomEdit_CT_RoomEnricht_AUDIO_PlayOptions_VOLUME", 1, ControllerManager.Instance.GetIcon("ic_speaker"), this.OpenVolumeSettings);
            }
            else if (enrichment.Type == MediaType.Video)
            {
                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Loop", 0, ControllerManager.Instance.GetIcon("ic_loop_all"), this.OnLoopChange);
                if (enrichment.IsLoop)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Loop").SetColor(Colors.ActiveColor);
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Loop").SetColor(Colors.DefaultIconColor);
                }

                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_VOLUME", 1, ControllerManager.Instance.GetIcon("ic_speaker"), this.OpenVolumeSettings);
                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP", 2, ControllerManager.Instance.GetIcon("ic_play_auto"), this.OnAutoPlayChange);
                if (enrichment.IsAutoplay)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.ActiveColor);
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.DefaultIconColor);
                }

                this.AddSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls", 3, ControllerManager.Instance.GetIcon("ic_play_show_trako"), this.OnShowControlsChange);

                if (enrichment.ShowPlayerControls)
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.ActiveColor);
                }
                else
                {
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_Controls").SetColor(Colors.DefaultIconColor);
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_VIDEO_PlayOptions_AP").SetColor(Colors.ActiveColor);
                }
            }
        }

        /// <summary>
        /// Visibility submenu holding the minimize toggle V1 in slot 1. Its icon and color show
        /// whether the container is Minimized. Back returns to the main ring, or to
        /// OpenFunctionalSettings for videos.
        /// </summary>
        private void OpenSubVisibilitySettings()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.OpenEnrichmentMainMenu);
            this.OnHover.AddListener(OnHoverVisibilitySubMenu);
            this.OnHover.RemoveListener(OnHoverEnrichmentControl);
            this.HideAllSubButtons();

            ContainerEnrichment containerEnrichment = (Experience.Instance.GetEnrichment(this._containerID) as ContainerEnrichment);
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);
            string iconName = "ic_view_scene_white";
            Color iconColor = Colors.DefaultIconColor;
            Color iconVisibilityColor = Colors.DefaultIconColor;
            if (enrichment != null && containerEnrichment.VisibilityMode == VisibilityMode.Minimized)
            {
                iconName = "ic_view_object_white";
                iconColor = Colors.PressedBGColor;
            }
            if (enrichment != null && containerEnrichment.VisibilityMode == VisibilityMode.Visible)
            {
                iconVisibilityColor = Colors.PressedBGColor;
            }
            SphereSubButton subButton = this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_Visibility_V1", 1, ControllerManager.Instance.GetIcon(iconName), this.SetMinimized);
            subButton.SetColor(iconColor);
            if (enrichment != null && enrichment.Type == MediaType.Video)
            {
                this.SetButtonCallback(this.OpenFunctionalSettings);
            }
        }

        /// <summary>
        /// Click-action menu with 'none' and 'open website' buttons. The stored action decides
        /// which one is highlighted, and a URL action also shows the URL input. Back runs
        /// LeaveClickActionMenu.
        /// </summary>
        private void OpenClickActions()
        {
            this.SetIcon(ControllerManager.Instance.GetIcon(this._backIcon));
            this.SetButtonCallback(this.LeaveClickActionMenu);
            this.OnHover.AddListener(OnHoverClickActionsSubMenu);
            this.OnHover.RemoveListener(OnHoverEnrichmentControl);
            this.HideAllSubButtons();

            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_Default", 1, ControllerManager.Instance.GetIcon("ic_no-clickaction_white"), this.SetClickActionNone);
            this.AddSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_OpenWebsite", 2, ControllerManager.Instance.GetIcon("ic_url-clickaction_white"), this.SetClickActionOpenWebsite);

            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(this._enrichmentID);

            // Any action other than None or URL is shown as none.
            switch (enrichment.ClickAction)
            {
                case ClickAction.None:
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_Default").SetColor(Colors.ActiveColor);
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_OpenWebsite").SetColor(Colors.DefaultIconColor);
                    break;
                case ClickAction.URL:
                    this.BuildClickActionURLSubInput(enrichment);
                    break;
                default:
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_Default").SetColor(Colors.ActiveColor);
                    this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_OpenWebsite").SetColor(Colors.DefaultIconColor);
                    break;
            }
        }

        /// <summary>
        /// Highlights the website button and adds a URL input 250 wide, prefilled with the stored
        /// URL or with the default when none is stored. Its delegates store every edit, replace the
        /// default when the field is entered, and fall back to no click action when it is left
        /// empty.
        /// </summary>
        private void BuildClickActionURLSubInput(IEnrichmentProps enrichment)
        {
            this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_Default").SetColor(Colors.DefaultIconColor);
            this.GetSubButton("RoomEdit_CT_RoomEnricht_COMMON_ClickAction_OpenWebsite").SetColor(Colors.ActiveColor);

            string url = enrichment.ClickActionURL;
            if (string.IsNullOrEmpty(url))
            {
                url = "http://vendor.example";
            }

            InputFieldControllerData inputFieldData = new InputFieldControllerData
            {
                Id = ClickActionURLSubInputId,
                InitInputText = url,
                IsValidDelegate = InternalOnURLChanged,
                LeaveControllerDelegate = InternalOnURLChangeLeave,
                EnterControllerDelegate = InternalOnEnterInputfield,
                Width = 250,
            };

            this.AddSubInputController(inputFieldData);
        }
    }
