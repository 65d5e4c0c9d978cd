/*
 * Shows a six-face cube picture, either mono or as a stereo pair with separate left-eye and
 * right-eye faces, by putting one texture per face on the material of the matching child object.
 * LoadIntern resolves media files and materials face by face. It fills the left arrays first and
 * uses the right-eye arrays on later calls for the same face, so the order of those calls decides
 * which eye each face belongs to. Update keeps copying textures onto the materials while the
 * PlayMachine is loading, and reports the load once every needed face has its texture. In the
 * scene named "Edit" only the left faces are placed, on the container itself.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class Player_CubePicture : Player_Picture {

	/// <summary>
	/// The root object, found by using the enrichment Guid as its name; LoadIntern and
	/// SetRendererSortingOrder look it up again if it was missing at Awake.
	/// </summary>
	private GameObject _cubeFaceContainer;
	private bool _isCreate;
	/// <summary>
	/// All four arrays hold one slot per face, indexed by the integer value of CubeMapper.eFace.
	/// </summary>
	private VRMediaFile[] _mediaFiles = new VRMediaFile[6];
	private VRMediaFile[] _mediaFiles_StereoscopicRight = new VRMediaFile[6];
	private Material[] _internalMaterials = new Material[6];
	private Material[] _internalMaterials_StereoscopicRight = new Material[6];

	private void Awake() {
		base.Awake();
		_cubeFaceContainer = GameObject.Find(EnrichmentGuid.ToString());

		string sceneName = SceneManager.GetActiveScene().name;
		// _isCreate marks the edit scene, where stereo pictures show only their left faces and
		// TexturesLoaded skips the right-eye check.
		if (sceneName.Equals("Edit")) {
			_isCreate = true;
		}
	}

	/// <summary>
	/// Left-eye and right-eye textures are freed here.
	/// </summary>
	private void OnDestroy() {
		foreach (var mediaFile in _mediaFiles) {
			if(mediaFile != null) {
				mediaFile.FreeTexture();
			}
		}
		foreach (var mediaFile in _mediaFiles_StereoscopicRight) {
			if(mediaFile != null) {
				mediaFile.FreeTexture();
			}
		}
		_mediaFiles = null;
	}

	private void Update() {
		base.Update();
		if (CurrentPlayState == PlayMachine.PlayState.ChangingState && CurrentChangingState == PlayMachine.ChangingState.Load) {
			// Textures are copied again each frame during loading, so a texture that becomes
			// available later still reaches its material.
			for (int i = 0; i < 6; i++) {
				if (_internalMaterials[i] != null && _mediaFiles[i] != null) {
					_internalMaterials[i].mainTexture = _mediaFiles[i].GetTexture();
				}
			}
			PictureEnrichment props = Enrichment as PictureEnrichment;
			// Right-eye faces are refreshed only when a right face set with a front image is
			// present.
			if (props != null && props.RightCubeFaces != null && !string.IsNullOrEmpty(props.RightCubeFaces.Front)) {
				for (int i = 0; i < 6; i++) {
					if (_internalMaterials_StereoscopicRight[i] != null && _mediaFiles_StereoscopicRight[i] != null) {
						_internalMaterials_StereoscopicRight[i].mainTexture = _mediaFiles_StereoscopicRight[i].GetTexture();
					}
				}
			}
			// Once all faces are ready, background media with an empty clip get a default length
			// before the load is reported.
			if (TexturesLoaded()) {
				SetStandardClipLength();				
				OnLoaded();
			}
		}
	}

	public override void LoadIntern() {
		if (_cubeFaceContainer == null) {
			_cubeFaceContainer = GameObject.Find(EnrichmentGuid.ToString());
		}

		PictureEnrichment props = Enrichment as PictureEnrichment;
		// Stereo needs both the left and right face sets to have a front image; otherwise the mono
		// face set goes onto the container.
		if (props != null && props.LeftCubeFaces != null && !string.IsNullOrEmpty(props.LeftCubeFaces.Front) && props.RightCubeFaces != null && !string.IsNullOrEmpty(props.RightCubeFaces.Front)) {
			if (_isCreate) {
				// In edit mode only the left faces are placed, directly on the container.
				AssignCubemapFaceMaterials(_cubeFaceContainer, props.LeftCubeFaces);
			} else {
				// Each eye is found two levels down, through a named child and then its cube
				// child. Left is assigned before right, so the left arrays fill first.
				GameObject leftEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_cubeFaceContainer, "EnrichmentPictureCubeLeft");
				leftEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(leftEnrichmentGameObject, "360Cube6S_L");
				AssignCubemapFaceMaterials(leftEnrichmentGameObject, props.LeftCubeFaces);

				GameObject rightEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_cubeFaceContainer, "EnrichmentPictureCubeRight");
				rightEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(rightEnrichmentGameObject, "360Cube6S_R");
				AssignCubemapFaceMaterials(rightEnrichmentGameObject, props.RightCubeFaces);
			}
		} else {
			AssignCubemapFaceMaterials(_cubeFaceContainer, props.CubeFaces);
		}

		SetRendererSortingOrder();
	}

	public override void SetRendererSortingOrder() {
		if (_cubeFaceContainer == null) {
			_cubeFaceContainer = GameObject.Find(EnrichmentGuid.ToString());
		}
		if (_cubeFaceContainer != null) {
			SortingManagerElement element = new SortingManagerElement {ElementId = EnrichmentGuid, ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID, ElementGameObject = _cubeFaceContainer };

			PictureEnrichment props = Enrichment as PictureEnrichment;
			// Face sorting follows the same mono, stereo and edit split as LoadIntern, so the
			// registered faces match the ones that received textures.
			if (props != null && props.LeftCubeFaces != null && !string.IsNullOrEmpty(props.LeftCubeFaces.Front) && props.RightCubeFaces != null && !string.IsNullOrEmpty(props.RightCubeFaces.Front)) {
				if (_isCreate) {
					SetSubElementsSortingOrder(element, _cubeFaceContainer);
				} else {
					GameObject leftEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_cubeFaceContainer, "EnrichmentPictureCubeLeft");
					leftEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(leftEnrichmentGameObject, "360Cube6S_L");
					SetSubElementsSortingOrder(element, leftEnrichmentGameObject);

					GameObject rightEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_cubeFaceContainer, "EnrichmentPictureCubeRight");
					rightEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(rightEnrichmentGameObject, "360Cube6S_R");
					SetSubElementsSortingOrder(element, rightEnrichmentGameObject);
				}
			} else {
				SetSubElementsSortingOrder(element, _cubeFaceContainer);
			}
			// The cube is registered as a background element rather than as an enrichment element.
			Singleton<SortingManager>.Instance.AddBackgroundSortingElement(element);
		}
	}

	private void AssignCubemapFaceMaterials(GameObject faceGameObject, CubemapFaces pictureCubemapFaces) {		
		for (int i = 0; i < 6; i++) {
			VRMediaFile file = GetMediaFile(pictureCubemapFaces, (CubeMapper.eFace)i);
			Material material = GetMaterialFromGameObjectFace(faceGameObject, (CubeMapper.eFace)i);
			// A face without a file or a material is skipped and gets no texture, so
			// TexturesLoaded keeps reporting false for it.
			if (file != null && material != null) {
				material.mainTexture = file.GetTexture();
				if (material.mainTexture != null) {
					// Clamp makes samples past the texture edge reuse the edge pixels instead of
					// wrapping to the opposite side.
					material.mainTexture.wrapMode = TextureWrapMode.Clamp;
				}
			}
		}
	}

	public void SetSubElementsSortingOrder(SortingManagerElement element, GameObject subElementGameObject) {
		if (element != null && subElementGameObject != null) {
			// All six faces get sorting order 0 within the element.
			element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(subElementGameObject, "Back"), 0));
			element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(subElementGameObject, "Bottom"), 0));
			element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(subElementGameObject, "Front"), 0));
			element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(subElementGameObject, "Left"), 0));
			element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(subElementGameObject, "Right"), 0));
			element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(subElementGameObject, "Top"), 0));
		}
	}

	private void SetStandardClipLength() {
		// Background media with an empty clip get Clip(30, 0); all other media keep their clip
		// unchanged.
		if (IsBackgroundMedia() && Enrichment.Clip.IsEmpty()) {
			Enrichment.Clip = new Clip(30, 0);
		}
	}

	private Material GetMaterialFromGameObjectFace(GameObject faceGameObject, CubeMapper.eFace face) {
		// The face child is found by the enum name, so the child objects must be named exactly
		// like the CubeMapper.eFace values.
		GameObject faceChild = Singleton<GUIHelper>.Instance.GetChildFromGameObject(faceGameObject, face.ToString());
		Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(faceChild);
		if (material == null) {
			return null;
		}
		// The first material found for a face is stored as left; any later one overwrites the
		// right-eye slot.
		if (_internalMaterials[(int)face] == null) {
			_internalMaterials[(int)face] = material;
		} else {
			_internalMaterials_StereoscopicRight[(int)face] = material;
		}
		return material;
	}

	private VRMediaFile GetMediaFile(CubemapFaces CubeFaces, CubeMapper.eFace face) {
		VRMediaFile[] mediaFiles = null;
		// This uses the same slot rule as the materials. An empty left slot takes the file;
		// otherwise the right-eye array is used, and an already filled right slot is returned
		// without a new lookup.
		if (_mediaFiles[(int)face] == null) {
			mediaFiles = _mediaFiles;
		} else {
			mediaFiles = _mediaFiles_StereoscopicRight;
		}
		// A null face set leaves the slot unchanged, so the method returns whatever the slot
		// already held.
		if (mediaFiles[(int)face] == null && CubeFaces != null) {
			switch (face) {
				case CubeMapper.eFace.Back:
					mediaFiles[(int)face] = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(CubeFaces.Back);
					break;
				case CubeMapper.eFace.Left:
					mediaFiles[(int)face] = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(CubeFaces.Left);
					break;
				case CubeMapper.eFace.Front:
					mediaFiles[(int)face] = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(CubeFaces.Front);
					break;
				case CubeMapper.eFace.Right:
					mediaFiles[(int)face] = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(CubeFaces.Right);
					break;
				case CubeMapper.eFace.Bottom:
					mediaFiles[(int)face] = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(CubeFaces.Bottom);
					break;
				case CubeMapper.eFace.Top:
					mediaFiles[(int)face] = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(CubeFaces.Top);
					break;
			}
		}
		return mediaFiles[(int)face];
	}

	private bool TexturesLoaded() {
		PictureEnrichment props = Enrichment as PictureEnrichment;
		for (int i = 0; i < 6; i++) {
			// A face counts as ready only with a file whose TextureLoaded is true and a material
			// that already shows a texture; the first face that fails ends the check.
			if (_mediaFiles[i] == null || !_mediaFiles[i].TextureLoaded || _internalMaterials[i] == null || _internalMaterials[i].mainTexture == null) {
				return false;
			} else {
				// The right eye is checked only outside edit mode and only for stereo pictures,
				// matching what LoadIntern assigned.
				if (!_isCreate && props != null && props.RightCubeFaces != null && !string.IsNullOrEmpty(props.RightCubeFaces.Front)) {
					if (_mediaFiles_StereoscopicRight[i] == null || !_mediaFiles_StereoscopicRight[i].TextureLoaded || _internalMaterials_StereoscopicRight[i] == null || _internalMaterials_StereoscopicRight[i].mainTexture == null) {
						return false;
					}
				}
			}
		}
		return true;
	}
}
