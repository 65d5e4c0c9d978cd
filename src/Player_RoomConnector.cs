/*
 * Room connector player whose load first registers the holder object and its preview with the
 * SortingManager, then runs the base load.
 */
using UnityEngine;

public class Player_RoomConnector : Player_Enrichment, IRoomConnector {
    public const string RoomConnectorBackgroundImageName = "BackgroundImage";

    public RoomConnectorEnrichment RoomConnectorEnrichmentProps => Enrichment as RoomConnectorEnrichment;

    public static bool TransitionAnimationProgressCallback() {
        return false;
    }

    public override void LoadIntern() {
        SetRendererSortingOrder();
        base.LoadIntern();
    }

    public override void SetRendererSortingOrder()
    {
        // The holder is the scene object named after the enrichment GUID; without it, nothing is
        // registered.
        var enrichmentHolder = GameObject.Find(EnrichmentGuid.ToString());
        if(enrichmentHolder != null)
        {
            SetContainerRendererSortingOrder(enrichmentHolder);
            var playerElement = new SortingManagerElement
            {
                ElementId = EnrichmentGuid,
                ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID,
                ElementGameObject = enrichmentHolder
            };
            // The "RoomPreview" child of this component's own object is sorted at order 1 inside
            // the holder element.
            playerElement.AddSubElement(new SortingManagerSubElement((Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "RoomPreview")), 1));

            // The controller element gets the same id and the current room as parent, so both
            // entries refer to one enrichment.
            var controllerElement = PrepareControllerSortingManagerElement(enrichmentHolder);
            controllerElement.ElementId = playerElement.ElementId;
            controllerElement.ParentId = playerElement.ParentId;

            Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(playerElement, controllerElement);
        }
    }
}
