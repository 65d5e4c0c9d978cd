/*
 * Player for picture enrichments. While the base state is loading, Update assigns the media file's
 * texture to the material each frame. When the texture is loaded, it sets a default clip, resizes
 * background containers and reports OnLoaded. Background pictures also get a CubeMapper component
 * whose callbacks write the face image paths into the enrichment. Its progress, stored by
 * ProgressCallbackFunction, is shown in the wait state each frame while mapping runs.
 */
using UnityEngine;
using UnityEngine.Events;

public class Player_Picture : Player_Enrichment, IPicturePlayer, IEnrichmentPlayer, IMediaLoader, IMediaPlayer
{
	public const string PictureEnrichmentPlaneName = "ImagePlane";

	private Material _internalMaterial;

	private string _cubeMapperText = string.Empty;
	private float _cubeMapperProgress;

	private CubeMapper _cubeMapper;

	private bool _cancelCubeMapping = false;

    #region properties

    public Material Material
	{
		get { return _internalMaterial; }
		set { _internalMaterial = value; }
	}

	public PictureEnrichment PictureEnrichmentProps { get { return Enrichment as PictureEnrichment; } }

	public bool CancelCubeMapping { get { return _cancelCubeMapping; } set { _cancelCubeMapping = value; } }

	/// <summary>
	/// Created only for background media. Otherwise it stays null, so the cube-mapping methods and
	/// the LoadIntern path setup do nothing.
	/// </summary>
	public CubeMapper CubeMapper
	{
		get
		{
			if (_cubeMapper == null)
			{
				if (PictureEnrichmentProps != null && PictureEnrichmentProps.IsBackgroundMedia)
				{
					_cubeMapper = gameObject.AddComponent<CubeMapper>();
					if (CubeMapper != null)
					{
						CubeMapper.StartAction += OnStartCubeMapping;
						CubeMapper.CancelAction += OnCancelCubeMapping;
						CubeMapper.FinishAction += OnFinishCubeMapping;
						CubeMapper.ErrorAction += OnErrorCubeMapping;

						CubeMapper.ProgressCallbackDelegate = ProgressCallbackFunction;
					}
				}
			}

			return _cubeMapper;
		}
	}

	void OnStartCubeMapping()
	{

        Singleton<InputManager>.Instance.ActivateWaitState(true, string.Format(_cubeMapperText, _cubeMapperProgress.ToString("0.0")), false);
	}

	void OnCancelCubeMapping()
	{

	}

	void OnFinishCubeMapping()
	{
		// Stores the six face image paths, marks the picture as cube-mapped and clears MediaPath,
		// then ends the wait state.
		if (Enrichment is PictureEnrichment pict)
		{
            pict.IsCubeMapped = true;
			pict.CubeFaces.Left = CubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Left);
			pict.CubeFaces.Front = CubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Front);
			pict.CubeFaces.Right = CubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Right);
			pict.CubeFaces.Top = CubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Top);
			pict.CubeFaces.Back = CubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Back);
			pict.CubeFaces.Bottom = CubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Bottom);
            pict.MediaPath = string.Empty;
        }
        Singleton<InputManager>.Instance.ActivateWaitState(false, string.Format(_cubeMapperText, _cubeMapperProgress.ToString("0.0")), false);
	}

	void OnErrorCubeMapping()
	{
        Singleton<InputManager>.Instance.ActivateWaitState(false, string.Format(_cubeMapperText, _cubeMapperProgress.ToString("0.0")), false);
	}

	/// <summary>
	/// Returns 0 after triggering the cancel action and 1 to continue.
	/// </summary>
	int ProgressCallbackFunction(float currentProgress)
	{
		if (CancelCubeMapping)
		{
			if (CubeMapper != null)
			{
				if (CubeMapper.CancelAction != null)
				{
					CubeMapper.CancelAction();
				}
			}
			return 0;
		}

		if (_cubeMapperProgress != currentProgress)
		{
			_cubeMapperProgress = currentProgress;
		}
		return 1;
	}

	/// <summary>
	/// The progress text is loaded before starting so that the first wait-state refresh can format
	/// it.
	/// </summary>
	public void StartCubeMapCalculation()
	{
		_cubeMapperProgress = 0;
		_cubeMapperText = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_FX_HQCubemap_PROGRESS", string.Empty);
		if (CubeMapper != null && !CubeMapper.IsRunning)
		{
			PictureEnrichment enrichmentProps = Enrichment as PictureEnrichment;

			bool isStereoscopic = false;
			// Only SideBySide and TopBottom count as stereoscopic. The mode itself is passed along
			// as well.
			if (enrichmentProps.CameraMode == MediaCameraMode.SideBySide || enrichmentProps.CameraMode == MediaCameraMode.TopBottom)
			{
				isStereoscopic = true;
			}

			CubeMapper.StartCubeMapCalculation(enrichmentProps.CameraMode, isStereoscopic);
		}
	}

	public bool IsCubeMapping()
	{
		return CubeMapper != null && CubeMapper.IsRunning;
	}
	#endregion

	void Awake()
	{
		base.Awake();
	}

	void Update()
	{
		base.Update();

		if(_internalMaterial != null && MediaFile != null && CurrentPlayState == PlayMachine.PlayState.ChangingState &&
				CurrentChangingState == PlayMachine.ChangingState.Load)
		{
			// The texture is reassigned every frame until MediaFile reports it as loaded.
			_internalMaterial.mainTexture = MediaFile.GetTexture();

			if (MediaFile.TextureLoaded)
			{
				SetStandardClipLength();

				// auto correct back ground media container width/height.
				if (Enrichment.IsBackgroundMedia)
				{
					Enrichment.Width = MediaFile.Width;
					Enrichment.Height = MediaFile.Height;
				}
				OnLoaded();
			}
		}

		if (IsCubeMapping())
        {
            // Refreshes the wait-state text each frame with progress to one decimal, for example
            // "42.0".
            Singleton<InputManager>.Instance.ActivateWaitState(true, string.Format(_cubeMapperText, _cubeMapperProgress.ToString("0.0")), false);
		}
	}

	void OnDestroy()
	{
        if (CubeMapper != null)
        {
            CubeMapper.Cleanup();
        }
		System.GC.Collect();
	}

	/// <summary>
	/// Needs both the material and the media file. Otherwise neither the texture, the cube-mapper
	/// source path nor the sorting order is set.
	/// </summary>
	public override void LoadIntern()
	{
        if (_internalMaterial != null && MediaFile != null)
        {
            _internalMaterial.mainTexture = MediaFile.GetTexture();
            if (CubeMapper != null && !CubeMapper.IsRunning)
			{
                CubeMapper.MediafilePath = MediaFile.FullPath;
            }
            SetRendererSortingOrder();
        }
    }

	public override void SetRendererSortingOrder()
	{
		GameObject enrichmentHolder = GameObject.Find(EnrichmentGuid.ToString());
		if (enrichmentHolder != null)
		{
			SetContainerRendererSortingOrder(enrichmentHolder);

			SortingManagerElement enrichmentSortingElement = new SortingManagerElement()
			{
				ElementId = EnrichmentGuid,
				ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID,
				ElementGameObject = enrichmentHolder
			};
			// The picture plane gets sub-element order 1.
			enrichmentSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(enrichmentHolder, PictureEnrichmentPlaneName), 1));

			SortingManagerElement controllerSortingElement = PrepareControllerSortingManagerElement(enrichmentHolder);
			controllerSortingElement.ElementId = enrichmentSortingElement.ElementId; //important keep this
			controllerSortingElement.ParentId = enrichmentSortingElement.ParentId; //important keep this

			Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(enrichmentSortingElement, controllerSortingElement);
		}
	}



	/// <summary>
	/// A background picture with an empty clip gets Clip(30, 0). That is the same slot the video
	/// player fills with its reported duration.
	/// </summary>
	private void SetStandardClipLength()
	{
		if (IsBackgroundMedia() && Enrichment.Clip.IsEmpty())
		{
			Enrichment.Clip = new Clip(30, 0);
		}
	}
}
