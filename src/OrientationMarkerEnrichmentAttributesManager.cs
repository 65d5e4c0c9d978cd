/*
 * Specialises the enrichment attributes manager for orientation markers. After the base
 * initialisation it refreshes the container background through the shared view model, when one
 * exists, and then tells the orientation marker player to load. This order matters, because the
 * base call sets the ids and the view model used here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OrientationMarkerEnrichmentAttributesManager : EnrichmentAttributesManager {
    private Guid _enrichmentID = Guid.Empty;

    #region Properties
    public OrientationMarkerEnrichment OrientationMarkerEnrichment {
        get {
            return Enrichment as OrientationMarkerEnrichment;
        }
    }

    public Player_OrientationMarker OrientationMarkerEnrichmentPlayer {
        get {
            return EnrichmentPlayer as Player_OrientationMarker;
        }
    }
    #endregion

    #region Methods
    public override void InitFromEnrichment(Guid roomID, Guid EnrichmentID) {
        base.InitFromEnrichment(roomID, EnrichmentID);

        InitComponents();
        OrientationMarkerEnrichmentPlayer.Load();
    }

    private void InitComponents() {
        if (_containerViewModel != null) {
            _containerViewModel.UpdateBackground();
        }
    }
    #endregion

    #region Events
    private void Update() {
    }
    #endregion
}
