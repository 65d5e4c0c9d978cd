/*
 * Registers a container enrichment with the sorting manager when it starts, together with its
 * background child.
 */
using UnityEngine;

public class Player_EnrichmentContainer : Player_Enrichment, IContainer, IEnrichmentPlayer, IMediaPlayer, IMediaLoader {

	public const string ContainerBackgroundName = "ContainerBackground";
	public const float ContainerBackgroundBorder = 10;
	public const float ContainerBackgroundSize = 150;

	public ContainerEnrichment ContainerEnrichmentProps {
		get {
			return Enrichment as ContainerEnrichment;
		}
	}

	void Start() {
		base.Start();
		SetRendererSortingOrder();
	}

	public override void SetRendererSortingOrder() {
		SortingManagerElement element = new SortingManagerElement { ElementId = EnrichmentGuid, ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID, ElementGameObject = gameObject };
		// The child named ContainerBackgroundName is the only sub-element, at order 0, and no
		// controller element is passed.
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, ContainerBackgroundName), 0));
		Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(element, null);
	}
}
