using UnityEngine;

public class Player_Text : Player_Enrichment {

    public TextEnrichment TextEnrichmentProps => Enrichment as TextEnrichment;

    public override void LoadIntern() {
        SetRendererSortingOrder();
        base.LoadIntern();
    }
    
    /// <summary>
    /// Sorting is set again on Start because the object found by GUID may not exist yet when
    /// LoadIntern first runs.
    /// </summary>
    private void Start() {
        base.Start();
        SetRendererSortingOrder();
    }

    public override void SetRendererSortingOrder() {
        var go = GameObject.Find(EnrichmentGuid.ToString());
        if (go != null) {
            SetContainerRendererSortingOrder(go);
            
            var playerElement = new SortingManagerElement {
                ElementId = EnrichmentGuid,
                ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID,
                ElementGameObject = go
            };
            // The text child gets sub-order 1 inside the enrichment's sorting element.
            playerElement.AddSubElement(new SortingManagerSubElement((Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "Text")), 1));

            var controllerElement = PrepareControllerSortingManagerElement(go);
            // The controller element shares the player's id and room so both sort as one
            // enrichment.
            controllerElement.ElementId = playerElement.ElementId;
            controllerElement.ParentId = playerElement.ParentId;

            Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(playerElement, controllerElement);
        }
    }
}
