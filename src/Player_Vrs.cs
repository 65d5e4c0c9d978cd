/*
 * VRS player that instantiates a loaded 3D scene as a child of its object and reports loaded once
 * that instance exists; MediaFile is always null.
 */
using UnityEngine;

public class Player_Vrs : Player_Enrichment, IVrsPlayer {
    private GameObject _vrsObject;

    public VrsEnrichment VrsEnrichmentProps => Enrichment as VrsEnrichment;

    private void Awake() {
        base.Awake();
    }

    public override VRMediaFile MediaFile => null;

    public GameObject VRSObject
    {
        get
        {
            if (_vrsObject == null)
            {
                // If the properties are not IMediaLoaderProps, the object stays null.
                var loaderEnrichmentProps = Singleton<Experience>.Instance.GetEnrichment(this.EnrichmentGuid) as IMediaLoaderProps;

                if (loaderEnrichmentProps != null)
                {
                    var sceneLoader = VRSLoader.LoadVRS3DScene(loaderEnrichmentProps.MediaPath, VrsEnrichmentProps.Name);

                    if (sceneLoader != null)
                    {
                        // The clone is parented to this object and activated.
                        _vrsObject = Instantiate(sceneLoader, gameObject.transform);
                        _vrsObject.SetActive(true);
                    }
                }
            }
            return _vrsObject;
        }
    }

    private void Update() {
        base.Update();
        // While a load is pending, any existing scene is destroyed and loading is retried every
        // frame until the state changes.
        if (CurrentPlayState == PlayMachine.PlayState.ChangingState
            && CurrentChangingState == PlayMachine.ChangingState.Load) {
            if (_vrsObject != null) {
                Destroy(_vrsObject);
                _vrsObject = null;
            }
            LoadIntern();
        }
    }

    public override void LoadIntern() {
        // If the scene cannot be created, OnLoaded is not called and the load stays pending.
        if (VRSObject != null) {
            OnLoaded();
        }
    }
}
