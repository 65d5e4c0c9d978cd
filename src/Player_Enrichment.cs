/*
 * Base player for an enrichment GameObject. It resolves the enrichment data by Guid, owns a lazily
 * created PlayMachine and passes Load, Play, Pause, Stop and Seek requests on to it. The virtual
 * Intern methods are hooks where subclasses do the media work and then report back through
 * OnLoaded, OnPlaying, OnPaused, OnStopped and OnSeeked. Load is deferred: it marks the machine
 * unloaded, and the next Update starts the actual load, so subclasses with their own Update call
 * base.Update. The class also finds its parent container and builds sorting-manager entries for
 * the room controller.
 */
using UnityEngine;
using System;

public class Player_Enrichment : MonoBehaviour, IEnrichmentPlayer, IPlayMachine, IMediaPlayer, IMediaLoader {
	protected PlayMachine _playMachine;

	protected VRXContainer _container;

	protected IEnrichmentProps _enrichmentProps;
	/// <summary>
	/// Load sets _toLoad, and the next Update clears it when it passes the request to PlayMachine.
	/// </summary>
	private bool _toLoad;

	/// <summary>
	/// Guid.Empty means the Guid is not yet assigned; Enrichment and the sorting code look objects
	/// up by this value.
	/// </summary>
	private Guid _enrichmentGuid = Guid.Empty;
	public Guid EnrichmentGuid
	{
		get { return _enrichmentGuid; }
		set { _enrichmentGuid = value; }
	}

	public IEnrichmentProps Enrichment {
		get {
			// The lookup runs only while nothing is cached and the Guid is set. A null result is
			// retried on the next access, and a found one is kept.
			if (_enrichmentProps == null && EnrichmentGuid != Guid.Empty) {
				_enrichmentProps = Singleton<Experience>.Instance.GetEnrichment(EnrichmentGuid);
			}
			return _enrichmentProps;
		}
	}

	#region PlayMachine

	protected PlayMachine PlayMachine {
		get {
			// The machine is created on first access with the Guid held at that moment, so
			// EnrichmentGuid should be assigned before anything reads PlayMachine.
			if (_playMachine == null) {
				_playMachine = new PlayMachine(this, EnrichmentGuid, gameObject);
			}
			return _playMachine;
		}
	}

	public virtual PlayMachine.PlayState CurrentPlayState {
		get {
			// Unloaded and None are the fallbacks for when no machine exists.
			PlayMachine.PlayState returnState = PlayMachine.PlayState.Unloaded;
			if (PlayMachine != null) {
				returnState = PlayMachine.CurrentPlayState;
			}
			return returnState;
		}
	}

	public PlayMachine.ChangingState CurrentChangingState {
		get {
			PlayMachine.ChangingState returnState = PlayMachine.ChangingState.None;
			if (PlayMachine != null) {
				returnState = PlayMachine.CurrentChangingState;
			}
			return returnState;
		}
	}

	#region IMediaPlayer

	/// <summary>
	/// These are defaults for media without a timeline, and the setters ignore the value;
	/// Player_Audio overrides ActualPosition.
	/// </summary>
	public virtual double ActualPosition {
		get {
			return 0;
		}
		set {
		}
	}

	public virtual double Duration {
		get {
			return 0;
		}
		set {
		}
	}

	#endregion

	public virtual VRMediaFile MediaFile {
		get {
			IMediaLoaderProps props = Enrichment as IMediaLoaderProps;
			if (props != null) {
				// The file is resolved through FileManager on every access, from the MediaPath of
				// enrichments that implement IMediaLoaderProps; other enrichments give null.
				return Singleton<FileManager>.Instance.GetVRMediaFileFromPath(props.MediaPath);
			}
			return null;
		}
	}

	#endregion

	#region MonoBehaviour

	protected virtual void Awake() {

	}

	protected virtual void Start() {
		SetEnrichmentParent();
	}

	protected virtual void Update() {
		if (_toLoad) {
			LoadInternal();
		}
	}

	#endregion

	#region MediaPlayer

	public virtual void Load() {
		if (PlayMachine != null) {
			// The machine is reset at once, but PlayMachine.Load waits for the next Update, so
			// several Load calls in one frame lead to a single load.
			PlayMachine.SetUnloaded();
		}
		_toLoad = true;
	}

	private void LoadInternal() {
		if (PlayMachine != null) {
			PlayMachine.Load();
		}
		_toLoad = false;
	}

	public virtual void Play() {
		if (PlayMachine != null) {
			PlayMachine.Play();
		}
	}

	public virtual void Pause() {
		if (PlayMachine != null) {
			PlayMachine.Pause();
		}
	}

	public virtual void Stop() {
		if (PlayMachine != null) {
			PlayMachine.Stop();
		}
	}

	public virtual void Seek(double seekToPositon, PlayMachine.PlayState actionToBeExecutedAfter = PlayMachine.PlayState.Undefined) {
		if (PlayMachine != null) {
			PlayMachine.Seek(seekToPositon);
		}		
	}

	#endregion
	
	#region Logic
	private float _initialVolume = 1;
	public float InitialVolume {
		get { return _initialVolume; }
		set { _initialVolume = value; }
	}

	/// <summary>
	/// Searches the parent, then the grandparent, for a VRXContainer. It returns true only when
	/// this call finds one, and returns false without searching when one is already cached.
	/// </summary>
	public bool SetEnrichmentParent() {
		bool ok = false;
		if (_container == null) {
			GameObject parentObject = Singleton<GUIHelper>.Instance.GetParentFromGameObject(gameObject);
			if (GetVRXContainer(parentObject)) {
				ok = true;
			} else {
				GameObject grandparentObject = Singleton<GUIHelper>.Instance.GetParentFromGameObject(parentObject);
				if (GetVRXContainer(grandparentObject)) {
					ok = true;
				}
			}
		}
		return ok;
	}

	private bool GetVRXContainer(GameObject parent) {
		if (parent != null) {
			// _container is overwritten even with null, so a failed parent check leaves it empty
			// for the grandparent try.
			_container = parent.GetComponent<VRXContainer>();
			if (_container != null) {
				return true;
			}
		}
		return false;
	}

	public void SetStateMachine(StateMachine stateMachine) {
		if (PlayMachine != null) {
			PlayMachine.SetStateMachine(stateMachine);
		}
	}

	public PlayMachine GetPlayMachine() {
		return PlayMachine;
	}

	#endregion

	#region inner methods use PlayMachine

	/// <summary>
	/// The default hooks report completion straight back to PlayMachine, so enrichments without
	/// media work answer each request immediately.
	/// </summary>
	public virtual void LoadIntern() {
		OnLoaded();
	}

	public virtual void LoadIntern(string mediaPath) {
		OnLoaded();
	}

	public virtual void PlayIntern() {
		OnPlaying();
	}

	public virtual void PauseIntern() {
		OnPaused();
	}

	public virtual void StopIntern() {
		OnStopped();
	}

	public virtual void SeekIntern(double Position) {
		OnSeeked();
	}

	public virtual void UpdateVolumeIntern() {

	}

	protected void OnLoaded() {
		if (PlayMachine != null) {
			PlayMachine.OnLoaded();
		}
	}

	protected void OnPlaying() {
		if (PlayMachine != null) {
			PlayMachine.OnPlaying();
		}
	}

	protected void OnPaused() {
		if (PlayMachine != null) {
			PlayMachine.OnPaused();
		}
	}

	protected void OnStopped() {
		if (PlayMachine != null) {
			PlayMachine.OnStopped();
		}
	}

	protected void OnSeeked() {
		if (PlayMachine != null) {
			PlayMachine.OnSeeked();
		}
	}

	protected void OnError() {
		if (PlayMachine != null) {
			// The error is tagged with the changing state in progress, such as Load or Seek.
			PlayMachine.OnError(PlayMachine.CurrentChangingState);
		}
	}
	#endregion

	#region Enrichment/PlayMachine variables access

	public bool IsBackgroundMedia() {
		return Enrichment.IsBackgroundMedia;
	}

	public bool IsManualPlayer() {
		return Enrichment.ShowPlayerControls;
	}

	public bool IsAutoplay() {
		return Enrichment.IsAutoplay;
	}

	public bool IsLoop() {
		// Returns false while the enrichment is unresolved, so per-frame polling such as
		// Player_Audio.Update works before the data is available.
		if (Enrichment != null) {
			return Enrichment.IsLoop;
		}
		return false;
	}

	public double GetArrangerStartOffset() {
		return Enrichment.ArrangerStartOffset;
	}

	public double GetStartMarkerPosition() {
		return Enrichment.StartMarkerPosition;
	}

	public double GetEndMarkerPosition() {
		return Enrichment.EndMarkerPosition;
	}

	public void SetDisabledMode(VisibilityMode value) {
		PlayMachine.SetDisabledMode(value);
	}

	#endregion

	public virtual void SetRendererSortingOrder() {
	}

	protected SortingManagerElement PrepareControllerSortingManagerElement(GameObject enrichmentGameObject) {
		// Walks up from the enrichment object to its container and then the room, and takes the
		// room's Ctrls_Enrichment child. The sphere parts get orders 0 to 2, text 3, and name edit
		// and icon 4. The tooltip background and its texts form a separate 0 and 1 pair. The ids
		// are left unset for the caller to fill.
		GameObject enrichmentContainerGameObject = Singleton<GUIHelper>.Instance.GetParentFromGameObject(enrichmentGameObject);
		GameObject roomGameObject = Singleton<GUIHelper>.Instance.GetParentFromGameObject(enrichmentContainerGameObject);
		GameObject controllerGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomGameObject, "Ctrls_Enrichment");
		SortingManagerElement element = new SortingManagerElement { ElementGameObject = controllerGameObject };

		GameObject tooltipBackground = Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "ToolTippBackground");
		GameObject subText = Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "SubText");

		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "ActiveSphere"), 0));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "ActiveSphereButtonBackground"), 1));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "InnerSphere"), 2));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "BorderSphere"), 2));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "Text"), 3));
		element.AddSubElement(new SortingManagerSubElement(subText, 3));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(subText, "NameEdit"), 4));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(controllerGameObject, "Icon"), 4));
		element.AddSubElement(new SortingManagerSubElement(tooltipBackground, 0));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(tooltipBackground, "TTSubText"), 1));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(tooltipBackground, "TTText"), 1));

		return element;
	}

	protected void SetContainerRendererSortingOrder(GameObject enrichment) {
		// The room sits two levels above the enrichment, and it refreshes its own sorting if it
		// carries a Player_EnrichmentContainer.
		GameObject enrichmentContainerGameObject = Singleton<GUIHelper>.Instance.GetParentFromGameObject(enrichment);
		GameObject roomGameObject = Singleton<GUIHelper>.Instance.GetParentFromGameObject(enrichmentContainerGameObject);
		if (roomGameObject != null) {
			Player_EnrichmentContainer playerEnrichmentContainer = roomGameObject.GetComponent<Player_EnrichmentContainer>();
			if (playerEnrichmentContainer != null) {
				playerEnrichmentContainer.SetRendererSortingOrder();
			}
		}
	}
}
