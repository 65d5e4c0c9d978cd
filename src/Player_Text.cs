/*
 * Text player that registers its holder object and the "Text" child with the SortingManager, both
 * at Start and before each load.
 */
using UnityEngine;

public class Player_Text : Player_Enrichment {

    public TextEnrichment TextEnrichmentProps => Enrichment as TextEnrichment;

    public override void LoadIntern() {
        SetRendererSortingOrder();
        base.LoadIntern();
    }
    
    /// <summary>
    /// Registers sorting once after the base start, in addition to each LoadIntern.
    /// </summary>
    private void Start() {
        base.Start();
        SetRendererSortingOrder();
    }

    public override void SetRendererSortingOrder() {
        // The holder is found by its GUID name; if it is absent, nothing is registered.
        var enrichmentHolder = GameObject.Find(EnrichmentGuid.ToString());
        if (enrichmentHolder != null) {
            SetContainerRendererSortingOrder(enrichmentHolder);
            
            var playerElement = new SortingManagerElement {
                ElementId = EnrichmentGuid,
                ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID,
                ElementGameObject = enrichmentHolder
            };
            playerElement.AddSubElement(new SortingManagerSubElement((Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "Text")), 1));

            // The controller entry takes the player entry's id and the current room as parent.
            var controllerElement = PrepareControllerSortingManagerElement(enrichmentHolder);
            controllerElement.ElementId = playerElement.ElementId;
            controllerElement.ParentId = playerElement.ParentId;

            Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(playerElement, controllerElement);
        }
    }
}
