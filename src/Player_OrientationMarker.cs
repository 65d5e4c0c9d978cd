/*
 * Player for orientation marker enrichments. Its own behaviour is to register itself with the
 * SortingManager on Start, as a container element plus a controller element sharing the same id
 * and parent.
 */
using UnityEngine;

public class Player_OrientationMarker : Player_Enrichment, IOrientationMarker, IEnrichmentPlayer, IMediaPlayer, IMediaLoader
{
	public static readonly float EnrichmentControlAlpha = 0.3f;

	public OrientationMarkerEnrichment OrientationMarkerEnrichmentProps { get { return Enrichment as OrientationMarkerEnrichment; } }

	void Start()
	{
		base.Start();

		SetRendererSortingOrder();
	}

	/// <summary>
	/// Unlike the picture and video players, this adds no sub-elements, because the marker has no
	/// named plane to order.
	/// </summary>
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

			SortingManagerElement controllerSortingElement = PrepareControllerSortingManagerElement(enrichmentHolder);
			controllerSortingElement.ElementId = enrichmentSortingElement.ElementId; //important keep this
			controllerSortingElement.ParentId = enrichmentSortingElement.ParentId; //important keep this

			Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(enrichmentSortingElement, controllerSortingElement);
		}
	}
}
