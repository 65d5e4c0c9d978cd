/*
 * Sets up still-picture display: InitPlayer builds an experience room with one picture enrichment
 * and its player, then prepares the sphere, half-sphere and flat display objects. The picture gets
 * its media path last. Afterwards, each mode change in the base class reaches SwitchMaterial.
 * SwitchMaterial loads the material for the current mode, puts it on the visible display objects,
 * hands it to the picture player and calls Load. Playback, seek and volume members do nothing for
 * pictures. SetGameObjects must have filled the display objects before InitPlayer runs, and
 * InitPlayer must run before any mode is activated.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// PicturePlayerManager creats experiences, enrichments and enrichment players for picture files
/// </summary>
public class PicturePlayerManager : PlayerManager {

	private PictureEnrichment _enrichment;
	/// <summary>
	/// Stays null until InitPicturePlayer assigns it. SwitchMaterial dereferences it, so no
	/// Activate call may come before InitPlayer.
	/// </summary>
	private Player_Picture _picturePlayer;

	/// <summary>
	/// Both ids stay Guid.Empty until InitPicturePlayer creates the room and adds the enrichment to
	/// it.
	/// </summary>
	private Guid _roomEnrichmentId = Guid.Empty;
	private Guid _enrichmentId = Guid.Empty;

	private List<Player_Picture> _quarterPlayers = new List<Player_Picture>();

	public override void InitPlayer (string filePath, string fileName) {
		// The two parts are joined with no separator, so filePath must end with one: "pics/" +
		// "a.jpg" gives "pics/a.jpg". If either part is empty in a non-debug build, _filePath
		// keeps its previous value, which starts out empty.
		if (!string.IsNullOrEmpty (filePath) && !string.IsNullOrEmpty (fileName)) {
			_filePath = filePath + fileName;
		}
		else {
			// for testing reasons
			if (Debug.isDebugBuild) {
				_filePath = String.Empty + @"e:/temp/JPG/PANO1.jpg";
			}
		}

		// Reads _guiComponents by key, so a missing entry throws KeyNotFoundException here.
		InitPicturePlayer();
	}

	public override void InitVisibilityOfGameObjects () {
		// Only the full-sphere object starts out visible. This matches the default _playerMode,
		// FullPlayer, the enum's zero value.
		Singleton<GUIHelper>.Instance.ShowGameObject (_guiComponents [PlaySceneManager.FullPlayerName]);

		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.FullPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.FullPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.HalfPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.HalfPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.FlatPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.FlatPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.HalfPlayerName]);
		Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.FlatPlayerName]);

		// Pictures have no play or pause state, so the controller shows the menu icon rather than
		// a playback icon.
		PlaySceneController.SetButtonIcon ("ic_menu");
	}

	public override void UpdateSliderPosition () {
	}

	public override void PlayOrPausePlayer () {
		
	}

	public override void StopPlayer () {
		// Only clears the flag. No playback runs for a picture, so there is nothing else to stop.
		_isPlaying = false;
	}

	public override void SeekPlayer (Vector2 hitPoint) {

	}

	public override void SetVolume (float volume) {
	}

	public override void IncreaseVolume () {
	}

	public override void DecreaseVolume () {
	}

	public override void ChangeMuteState () {
	}

	public override void SetPlaySceneControllerIcon() {
		// nothing special to do here 
		PlaySceneController.SetButtonIcon ("ic_menu");
	}


	public override void UpdateCameraMode () {
		// SwitchPlayerGameObject ends by calling SwitchMaterial, so a camera mode update also
		// reloads the material and calls Load again.
		SwitchPlayerGameObject ();
	}
	
	public override void SwitchMaterial () {
		Material material = null;

		// Side-by-side and top-bottom flat modes share one material on both flat halves. Half and
		// full modes pick a mono, side-by-side or top-bottom material for the single half or full
		// object.
		switch (_playerMode) {
		case PlayerMode.SideBySideFlatPlayer:
		case PlayerMode.TopBottomFlatPlayer:
			material = Resources.Load("Materials/Flat_3D_TB_SBS.unlit") as Material;

			// update the GameObjects used for the quarter player with their materials
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents [PlaySceneManager.FlatPlayerLeftName], material);
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents [PlaySceneManager.FlatPlayerRightName], material);

			break;

		case PlayerMode.HalfPlayer:
			material = Resources.Load("Materials/PanoramicPlayerPicture180") as Material;
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents [PlaySceneManager.HalfPlayerName], material);
			break;

		case PlayerMode.SideBySideHalfPlayer:
			material = Resources.Load("Materials/Panoramic180_3D_SBS") as Material;
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents [PlaySceneManager.HalfPlayerName], material);
			break;

		case PlayerMode.TopBottomHalfPlayer:
			material = Resources.Load("Materials/Panoramic180_3D_TB") as Material;
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents [PlaySceneManager.HalfPlayerName], material);
			break;

		case PlayerMode.FullPlayer:
			material = Resources.Load("Materials/PanoramicPlayerVideo360") as Material;
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents[PlaySceneManager.FullPlayerName], material);
			break;

		case PlayerMode.SideBySideFullPlayer:
			material = Resources.Load("Materials/Panoramic360_3D-SBS") as Material;
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents [PlaySceneManager.FullPlayerName], material);
			break;


		case PlayerMode.TopBottomFullPlayer:
			material = Resources.Load("Materials/Panoramic360_3D-TB") as Material;
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject (_guiComponents[PlaySceneManager.FullPlayerName], material);
			break;

		default:
			// Covers FlatPlayer, and also QuaterPlayer and CubePlayer, which have no case of their
			// own, so those modes show the flat picture material.
			material = Resources.Load("Materials/MaterialPlayerPicture.unlit") as Material;
			Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.FlatPlayerName], material);
			break;
		}

		// The material chosen above goes to the player as well as to the scene object, and Load is
		// called every time the mode changes.
		_picturePlayer.Material = material;
		_picturePlayer.Load ();
	}


	/// <summary>
	/// Creates the needed experiences, enrichments and player for picture files
	/// </summary>
	private void InitPicturePlayer() {
		// This new GameObject is handed to the factory below as the host of the picture player.
		GameObject pictureEnrichmentGameObject = new GameObject("Player_Picture.instance");

		// ***
		// Picture player experiene
		// "master" room that enrichments are added to -- just there as a container, no graphics
		// ***
		_roomEnrichmentId = Singleton<Experience>.Instance.CreateNewRoom(Guid.Empty);

		// ***
		// Create (an add to the room) a picture enrichment
		// ***
		_enrichment = new PictureEnrichment();
		// The returned id ties the enrichment to the room. The factory uses it below to build the
		// matching player.
		_enrichmentId = Singleton<Experience>.Instance.AddEnrichmentToRoom(_roomEnrichmentId, _enrichment, Guid.Empty);

		// Because of the "as" cast, the result is null if the factory returns a player of another
		// type.
		_picturePlayer = EnrichmentPlayerFactory.CreateEnrichmentPlayer(_enrichmentId, pictureEnrichmentGameObject) as Player_Picture;

		// Each guard checks only the main object. The left and right objects are then looked up
		// without a guard, so they must also be in the dictionary.
		if (_guiComponents [PlaySceneManager.FullPlayerName] != null) {
			FlipSphere (_guiComponents [PlaySceneManager.FullPlayerName]);
			Flip3DSphere (_guiComponents [PlaySceneManager.FullPlayerLeftName]);
			Flip3DSphere (_guiComponents [PlaySceneManager.FullPlayerRightName]);
		}

		if (_guiComponents [PlaySceneManager.HalfPlayerName] != null) {
			FlipHalfSphere(_guiComponents [PlaySceneManager.HalfPlayerName]);
			FlipHalfSphere (_guiComponents [PlaySceneManager.HalfPlayerLeftName]);
			FlipHalfSphere (_guiComponents [PlaySceneManager.HalfPlayerRightName]);
		}

		if (_guiComponents [PlaySceneManager.FlatPlayerName] != null) {
			FlipFlat (_guiComponents [PlaySceneManager.FlatPlayerName]);
			FlipFlat (_guiComponents [PlaySceneManager.FlatPlayerLeftName]);
			FlipFlat (_guiComponents [PlaySceneManager.FlatPlayerRightName]);
		}

		// The media path is set only after the player exists. SwitchMaterial's later Load call
		// happens after this assignment.
		_picturePlayer.PictureEnrichmentProps.MediaPath = _filePath;
	}

	private void FlipSphere(GameObject sphere) {
		// Each flip helper adds a new MPMPScaleFlip component, flips once along one axis and then
		// leaves axisMode on the other axis. The full sphere flips on X and is left on Z.
		monoflow.MPMPScaleFlip spherePlane = sphere.AddComponent<monoflow.MPMPScaleFlip> ();
		if (spherePlane != null) {
			spherePlane.axisMode = monoflow.MPMPScaleFlip.Axis.X;
			spherePlane.DoFlip ();
			spherePlane.axisMode = monoflow.MPMPScaleFlip.Axis.Z;
		}
	}

	/// <summary>
	/// The stereo sphere halves get no immediate flip. Only their axis is set to Z.
	/// </summary>
	private void Flip3DSphere(GameObject sphere) {
		monoflow.MPMPScaleFlip spherePlane = sphere.AddComponent<monoflow.MPMPScaleFlip> ();
		if (spherePlane != null) {
			spherePlane.axisMode = monoflow.MPMPScaleFlip.Axis.Z;
		}
	}

	/// <summary>
	/// A half sphere flips on Z and is left on X, the reverse of the full sphere.
	/// </summary>
	private void FlipHalfSphere(GameObject halfSphere) {
		monoflow.MPMPScaleFlip halfSpherePlane = halfSphere.AddComponent<monoflow.MPMPScaleFlip> ();
		if (halfSpherePlane != null) {
			halfSpherePlane.axisMode = monoflow.MPMPScaleFlip.Axis.Z;
			halfSpherePlane.DoFlip ();
			halfSpherePlane.axisMode = monoflow.MPMPScaleFlip.Axis.X;
		}
	}

	private void FlipQuaterSphere(GameObject quaterSphere, Material material) {
		Singleton<GUIHelper>.Instance.SetMaterialToGameObject (quaterSphere, material);
		monoflow.MPMPScaleFlip quaterPlane = quaterSphere.AddComponent<monoflow.MPMPScaleFlip> ();
		if (quaterPlane != null) {
			quaterPlane.axisMode = monoflow.MPMPScaleFlip.Axis.Z;
			quaterPlane.DoFlip ();
			quaterPlane.axisMode = monoflow.MPMPScaleFlip.Axis.X;
		}
	}

	/// <summary>
	/// Flat planes flip on X and are left on Z, the same as the full sphere.
	/// </summary>
	private void FlipFlat(GameObject flat) {
		monoflow.MPMPScaleFlip flatPlane = flat.AddComponent<monoflow.MPMPScaleFlip> ();
		if (flatPlane != null) {
			flatPlane.axisMode = monoflow.MPMPScaleFlip.Axis.X;
			flatPlane.DoFlip ();
			flatPlane.axisMode = monoflow.MPMPScaleFlip.Axis.Z;
		}
	}
}
