/*
 * Assigns draw orders to registered elements in three layers (Background, Enrichment and
 * Controller), each held in a dictionary keyed by ElementId. The Add methods either register a new
 * element at the next free order or merge it into the stored one, then push the order to the
 * object's Renderer, SpriteRenderer and Canvas through SetRendererSortingOrder. A destroy listener
 * removes the element and renumbers its siblings, and the reorder methods move elements to the
 * back or front and renumber the layer. Enrichment orders are also written to the matching
 * enrichment from Singleton<Experience>, so they can be restored when the element is added again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SortingManager : Singleton<SortingManager>
{
	/// <summary>
	/// Orders by SortingOrder ascending, except that main elements sort after every non-main
	/// element and compare equal to each other. If either argument is null, both orders stay 0 and
	/// the result is 0. Example: orders 5 and 2, neither main, give 1; a main element with order 0
	/// against a non-main one with order 9 also gives 1.
	/// </summary>
	private class SortContainerElementAscending : IComparer<SortingManagerElement>
	{
		public int Compare(SortingManagerElement firstElement, SortingManagerElement secondElement)
		{
			int firstOrder = 0;
			int secondOrder = 0;
			if (firstElement != null && secondElement != null)
			{
				if (firstElement.IsMainElement && secondElement.IsMainElement)
				{
					return 0;
				}
				if (firstElement.IsMainElement)
				{
					return 1;
				}
				if (secondElement.IsMainElement)
				{
					return -1;
				}
				firstOrder = firstElement.SortingOrder;
				secondOrder = secondElement.SortingOrder;
			}
			if (firstOrder > secondOrder)
			{
				return 1;
			}
			if (firstOrder < secondOrder)
			{
				return -1;
			}
			return 0;
		}
	}

	/// <summary>
	/// There is one dictionary per layer. GetLayerDictonary maps only these three layers, so other
	/// SortingLayers values have no storage here.
	/// </summary>
	private Dictionary<Guid, SortingManagerElement> _backgroundSortingElements = new Dictionary<Guid, SortingManagerElement>();

	private Dictionary<Guid, SortingManagerElement> _enrichmentSortingElements = new Dictionary<Guid, SortingManagerElement>();

	private Dictionary<Guid, SortingManagerElement> _controllerSortingElements = new Dictionary<Guid, SortingManagerElement>();

	/// <summary>
	/// Set when the application quits, so that destroy callbacks during teardown skip removal and
	/// renumbering.
	/// </summary>
	private bool isShuttingDown;

	public void CleanUp()
	{
	}

	/// <summary>
	/// A new id gets the Background layer and the next order among elements that share its
	/// ParentId. A known id is merged into the stored instance, which keeps its earlier order. A
	/// null element, or one with an empty id, is not stored. The returned value is -1 on every
	/// path.
	/// </summary>
	public int AddBackgroundSortingElement(SortingManagerElement element)
	{
		if (element != null && element.ElementId != Guid.Empty && !_backgroundSortingElements.ContainsKey(element.ElementId))
		{
			element.SortingLayer = SortingManagerElement.SortingLayers.Background;
			element.SortingOrder = GetNextSortingOrder(SortingManagerElement.SortingLayers.Background, element.ParentId);
			_backgroundSortingElements.Add(element.ElementId, element);
		}
		else if (element != null && element.ElementId != Guid.Empty)
		{
			// From here on the stored instance is used, and the caller's object only supplies its
			// fields.
			element = UpdateExistingElement(_backgroundSortingElements, element);
		}
		SetElementSortingOrders(element);
		AddDestroyListener(element);
		return -1;
	}

	public int AddEnrichmentSortingElement(SortingManagerElement element, SortingManagerElement controller = null)
	{
		if (element != null && element.ElementId != Guid.Empty && !_enrichmentSortingElements.ContainsKey(element.ElementId))
		{
			element.SortingLayer = SortingManagerElement.SortingLayers.Enrichment;
			// A non-negative order already saved on the enrichment is reused, so a re-created
			// element returns to its earlier position. Otherwise a fresh order is taken and saved
			// back.
			if (IsSortingOrderSet(element.ElementId))
			{
				element.SortingOrder = GetSortingOrderFromEnrichment(element.ElementId);
			}
			else
			{
				element.SortingOrder = GetNextSortingOrder(SortingManagerElement.SortingLayers.Enrichment, element.ParentId);
				SetSortingOrderToEnrichment(element);
			}
			_enrichmentSortingElements.Add(element.ElementId, element);
		}
		else if (element != null && element.ElementId != Guid.Empty)
		{
			element = UpdateExistingElement(_enrichmentSortingElements, element);
		}
		// Links the element and the controller through SiblingId in both directions.
		// ReorderEnrichmentToBack and ReorderEnrichmentToFront follow this link to move the
		// controller together with its enrichment.
		if (element != null && element.ElementId != Guid.Empty && controller != null && controller.ElementId != Guid.Empty)
		{
			element.SiblingId = controller.ElementId;
			controller.SiblingId = element.ElementId;
			AddControllerSortingElement(controller);
		}
		SetElementSortingOrders(element);
		AddDestroyListener(element);
		return -1;
	}

	public int AddControllerSortingElement(SortingManagerElement element)
	{
		if (element != null && element.ElementId != Guid.Empty && !_controllerSortingElements.ContainsKey(element.ElementId))
		{
			element.SortingLayer = SortingManagerElement.SortingLayers.Controller;
			element.SortingOrder = GetNextSortingOrder(SortingManagerElement.SortingLayers.Controller, element.ParentId);
			_controllerSortingElements.Add(element.ElementId, element);
		}
		else if (element != null && element.ElementId != Guid.Empty)
		{
			element = UpdateExistingElement(_controllerSortingElements, element);
		}
		SetElementSortingOrders(element);
		// When any main controller exists, the controller layer for this parent is renumbered.
		// Main controllers, which the comparer sorts last, therefore end up above the new one.
		if (CheckIsMainControllerExists())
		{
			List<SortingManagerElement> sortedListOfLayer = GetSortedListOfLayer(SortingManagerElement.SortingLayers.Controller, element.ParentId);
			ReOrderList(sortedListOfLayer);
		}
		AddDestroyListener(element);
		return -1;
	}

	/// <summary>
	/// Removing all listeners first means repeated registration leaves a single callback, bound to
	/// the element passed most recently.
	/// </summary>
	private void AddDestroyListener(SortingManagerElement element)
	{
		if (element != null && element.ElementGameObject != null)
		{
			PropertyChangedEventPublisher publisher = element.ElementGameObject.GetComponent<PropertyChangedEventPublisher>();
			if (publisher != null)
			{
				publisher.OnDestroyEvent.RemoveAllListeners();
				publisher.OnDestroyEvent.AddListener(delegate
				{
					RemoveElement(element);
				});
			}
		}
	}

	/// <summary>
	/// Replaces the stored sub-element list with the incoming one. Passing the same instance for
	/// both arguments is skipped, so a list is never cleared while it is also the source.
	/// </summary>
	private void AddSubElements(SortingManagerElement existingElement, SortingManagerElement element)
	{
		if (existingElement != null && element != null && existingElement != element)
		{
			existingElement.SubElements.Clear();
			foreach (SortingManagerSubElement subElement in element.SubElements)
			{
				existingElement.AddSubElement(subElement);
			}
		}
	}

	/// <summary>
	/// Removes the element from its layer's dictionary and renumbers the remaining elements with
	/// the same ParentId from 0, closing the gap. With an empty ParentId, the sorted list covers
	/// the whole layer.
	/// </summary>
	private void RemoveElement(SortingManagerElement element)
	{
		if (element == null || isShuttingDown)
		{
			return;
		}
		Dictionary<Guid, SortingManagerElement> layerDictonary = GetLayerDictonary(element.SortingLayer);
		if (layerDictonary != null && layerDictonary.ContainsKey(element.ElementId))
		{
			layerDictonary.Remove(element.ElementId);
			List<SortingManagerElement> sortedListOfLayer = GetSortedListOfLayer(element.SortingLayer, element.ParentId);
			ReOrderList(sortedListOfLayer);
		}
	}

	/// <summary>
	/// Writes the layer name and order to any Renderer and SpriteRenderer on the object and to a
	/// Canvas. A Canvas and a PropertyChangedEventPublisher are added when missing.
	/// </summary>
	public void SetRendererSortingOrder(GameObject element, int sortingOrder, string sortingLayer)
	{
		if (!(element != null))
		{
			return;
		}
		Renderer elementRenderer = element.GetComponent<Renderer>();
		if (elementRenderer != null)
		{
			elementRenderer.sortingLayerName = sortingLayer;
			elementRenderer.sortingOrder = sortingOrder;
		}
		SpriteRenderer spriteRenderer = element.GetComponent<SpriteRenderer>();
		if (spriteRenderer != null)
		{
			spriteRenderer.sortingLayerName = sortingLayer;
			spriteRenderer.sortingOrder = sortingOrder;
		}
		Canvas canvas = element.GetComponent<Canvas>();
		if (canvas == null)
		{
			canvas = element.AddComponent<Canvas>();
		}
		if (!(canvas != null))
		{
			return;
		}
		// overrideSorting is only turned on while the object is active. The OnEnable listener
		// below turns it on again once the object is enabled.
		if (element.activeSelf)
		{
			canvas.overrideSorting = true;
		}
		canvas.sortingLayerName = sortingLayer;
		canvas.sortingOrder = sortingOrder;
		PropertyChangedEventPublisher propertyChangedEventPublisher = element.GetComponent<PropertyChangedEventPublisher>();
		if (propertyChangedEventPublisher == null)
		{
			propertyChangedEventPublisher = element.AddComponent<PropertyChangedEventPublisher>();
		}
		// Replacing the listeners keeps a single callback, tied to the canvas found in this call.
		propertyChangedEventPublisher.OnEnableEvent.RemoveAllListeners();
		propertyChangedEventPublisher.OnEnableEvent.AddListener(delegate
		{
			if (element.activeSelf)
			{
				canvas.overrideSorting = true;
			}
		});
	}

	/// <summary>
	/// Puts the container at index 0 and the enrichment right after it, renumbers the enrichment
	/// layer for the enrichment's parent, and saves the new orders to the enrichments. It then
	/// moves the paired controller to the bottom of its layer. Both ids are expected in the
	/// enrichment layer. Example: A, B, C, E at orders 0 to 3 with no sub-elements, with container
	/// C and enrichment E, become C, E, A, B with orders 0, 1, 2, 3.
	/// </summary>
	public void ReorderEnrichmentToBack(Guid enrichmentId, Guid containerId)
	{
		SortingManagerElement containerElement = GetElement(containerId, SortingManagerElement.SortingLayers.Enrichment);
		SortingManagerElement enrichmentElement = GetElement(enrichmentId, SortingManagerElement.SortingLayers.Enrichment);
		List<SortingManagerElement> sortedListOfLayer = GetSortedListOfLayer(SortingManagerElement.SortingLayers.Enrichment, enrichmentElement.ParentId);
		sortedListOfLayer.Remove(containerElement);
		sortedListOfLayer.Remove(enrichmentElement);
		sortedListOfLayer.Insert(0, enrichmentElement);
		sortedListOfLayer.Insert(0, containerElement);
		ReOrderList(sortedListOfLayer);
		SetSortingOrderToAllEnrichments();
		SortingManagerElement controllerElement = GetElement(enrichmentElement.SiblingId, SortingManagerElement.SortingLayers.Controller);
		if (controllerElement == null)
		{
			return;
		}
		sortedListOfLayer = GetSortedListOfLayer(SortingManagerElement.SortingLayers.Controller, controllerElement.ParentId);
		sortedListOfLayer.Remove(controllerElement);
		sortedListOfLayer.Insert(0, controllerElement);
		ReOrderList(sortedListOfLayer);
	}

	/// <summary>
	/// Mirrors ReorderEnrichmentToBack but appends the container and then the enrichment, so the
	/// enrichment ends on top. After the paired controller is appended, the main controllers are
	/// moved back to the end, which keeps them above it.
	/// </summary>
	public void ReorderEnrichmentToFront(Guid enrichmentId, Guid containerId)
	{
		SortingManagerElement containerElement = GetElement(containerId, SortingManagerElement.SortingLayers.Enrichment);
		SortingManagerElement enrichmentElement = GetElement(enrichmentId, SortingManagerElement.SortingLayers.Enrichment);
		List<SortingManagerElement> sortedListOfLayer = GetSortedListOfLayer(SortingManagerElement.SortingLayers.Enrichment, enrichmentElement.ParentId);
		sortedListOfLayer.Remove(containerElement);
		sortedListOfLayer.Remove(enrichmentElement);
		sortedListOfLayer.Add(containerElement);
		sortedListOfLayer.Add(enrichmentElement);
		ReOrderList(sortedListOfLayer);
		SetSortingOrderToAllEnrichments();
		SortingManagerElement controllerElement = GetElement(enrichmentElement.SiblingId, SortingManagerElement.SortingLayers.Controller);
		if (controllerElement == null)
		{
			return;
		}
		sortedListOfLayer = GetSortedListOfLayer(SortingManagerElement.SortingLayers.Controller, controllerElement.ParentId);
		sortedListOfLayer.Remove(controllerElement);
		sortedListOfLayer.Add(controllerElement);
		if (CheckIsMainControllerExists())
		{
			List<SortingManagerElement> isMainControllerList = GetIsMainControllerList();
			foreach (SortingManagerElement item in isMainControllerList)
			{
				sortedListOfLayer.Remove(item);
				sortedListOfLayer.Add(item);
			}
		}
		ReOrderList(sortedListOfLayer);
	}

	/// <summary>
	/// Reapplies the stored layer and order, undoing a temporary layer set by SetElementToLayer.
	/// </summary>
	public void ResetElementLayer(Guid elementId, SortingManagerElement.SortingLayers layer)
	{
		SortingManagerElement element = GetElement(elementId, layer);
		if (element != null)
		{
			SetElementSortingOrders(element);
		}
	}

	/// <summary>
	/// Draws the element under the temporary layer's name without changing its stored SortingLayer
	/// or dictionary, so ResetElementLayer can restore it. Sub-elements keep their last computed
	/// orders.
	/// </summary>
	public void SetElementToLayer(Guid elementId, SortingManagerElement.SortingLayers layer, SortingManagerElement.SortingLayers temporaryLayer)
	{
		SortingManagerElement element = GetElement(elementId, layer);
		if (element != null)
		{
			SetRendererSortingOrder(element.ElementGameObject, element.SortingOrder, temporaryLayer.ToString());
			foreach (SortingManagerSubElement subElement in element.SubElements)
			{
				SetRendererSortingOrder(subElement.ElementGameObject, subElement.SortingOrder, temporaryLayer.ToString());
			}
		}
	}

	private void SetElementSortingOrders(SortingManagerElement element)
	{
		if (element != null)
		{
			SetRendererSortingOrder(element.ElementGameObject, element.SortingOrder, element.SortingLayer.ToString());
			foreach (SortingManagerSubElement subElement in element.SubElements)
			{
				// Each sub-element sits at its parent's order plus its own offset: parent order 4
				// with SubSortingOrder 2 gives 6. The layer name is the enum member's name, such
				// as "Enrichment".
				subElement.SortingOrder = element.SortingOrder + subElement.SubSortingOrder;
				SetRendererSortingOrder(subElement.ElementGameObject, subElement.SortingOrder, element.SortingLayer.ToString());
			}
		}
	}

	private bool IsSortingOrderSet(Guid elementId)
	{
		IEnrichmentProps enrichment = GetEnrichment(elementId);
		// A negative saved order counts as unset.
		if (enrichment != null && enrichment.SortingOrder >= 0)
		{
			return true;
		}
		return false;
	}

	private int GetSortingOrderFromEnrichment(Guid elementId)
	{
		IEnrichmentProps enrichment = GetEnrichment(elementId);
		if (enrichment != null)
		{
			return enrichment.SortingOrder;
		}
		// Returns 0 when no enrichment matches the id.
		return 0;
	}

	private void SetSortingOrderToEnrichment(SortingManagerElement element)
	{
		if (element.SortingLayer == SortingManagerElement.SortingLayers.Enrichment)
		{
			IEnrichmentProps enrichment = Singleton<Experience>.Instance.GetEnrichment(element.ElementId);
			if (enrichment != null)
			{
				enrichment.SortingOrder = element.SortingOrder;
			}
		}
	}

	private void SetSortingOrderToAllEnrichments()
	{
		foreach (SortingManagerElement value in _enrichmentSortingElements.Values)
		{
			SetSortingOrderToEnrichment(value);
		}
	}

	/// <summary>
	/// Returns one past the highest slot used by elements that share the ParentId or have no
	/// parent, counting each element's sub-element offsets. Example: orders 0 (max offset 2) and 3
	/// (offset 0) give max(2, 3) + 1 = 4. An empty layer gives 0.
	/// </summary>
	private int GetNextSortingOrder(SortingManagerElement.SortingLayers layer, Guid parentId)
	{
		int maxOrder = -1;
		Dictionary<Guid, SortingManagerElement> layerDictonary = GetLayerDictonary(layer);
		if (layerDictonary != null)
		{
			foreach (SortingManagerElement value in layerDictonary.Values)
			{
				if (value.ParentId == Guid.Empty || value.ParentId == parentId)
				{
					maxOrder = Math.Max(maxOrder, value.SortingOrder + value.MaxSubElementSubSortingOrder);
				}
			}
		}
		return ++maxOrder;
	}

	private SortingManagerElement GetElement(Guid elementId, SortingManagerElement.SortingLayers layer)
	{
		SortingManagerElement value = null;
		Dictionary<Guid, SortingManagerElement> layerDictonary = GetLayerDictonary(layer);
		// Returns null when the id is not in the layer.
		if (layerDictonary.ContainsKey(elementId))
		{
			layerDictonary.TryGetValue(elementId, out value);
		}
		return value;
	}

	private IEnrichmentProps GetEnrichment(Guid elementId)
	{
		return Singleton<Experience>.Instance.GetEnrichment(elementId);
	}

	private Dictionary<Guid, SortingManagerElement> GetLayerDictonary(SortingManagerElement.SortingLayers layer)
	{
		Dictionary<Guid, SortingManagerElement> result = null;
		switch (layer)
		{
		case SortingManagerElement.SortingLayers.Background:
			result = _backgroundSortingElements;
			break;
		case SortingManagerElement.SortingLayers.Enrichment:
			result = _enrichmentSortingElements;
			break;
		case SortingManagerElement.SortingLayers.Controller:
			result = _controllerSortingElements;
			break;
		}
		return result;
	}

	private List<SortingManagerElement> GetSortedListOfLayer(SortingManagerElement.SortingLayers layer, Guid parentId)
	{
		Dictionary<Guid, SortingManagerElement> layerDictonary = GetLayerDictonary(layer);
		if (layerDictonary != null)
		{
			List<SortingManagerElement> list = new List<SortingManagerElement>();
			foreach (SortingManagerElement value in layerDictonary.Values)
			{
				// An empty parentId selects every element in the layer.
				if (parentId == Guid.Empty || value.ParentId == parentId)
				{
					list.Add(value);
				}
			}
			list.Sort(new SortContainerElementAscending());
			return list;
		}
		return null;
	}

	/// <summary>
	/// Numbers the list from 0 in its current order, leaving room for each element's sub-elements.
	/// Example: A with a max offset of 2 gets order 0, and the next element gets 3.
	/// </summary>
	private void ReOrderList(List<SortingManagerElement> sortedElements)
	{
		if (sortedElements != null)
		{
			int nextOrder = 0;
			foreach (SortingManagerElement element in sortedElements)
			{
				element.SortingOrder = nextOrder;
				SetElementSortingOrders(element);
				nextOrder += element.MaxSubElementSubSortingOrder + 1;
			}
		}
	}

	/// <summary>
	/// Copies the incoming ids, game object, main flag and sub-elements onto the stored instance
	/// and returns it, or returns null if the id is not stored. The stored SortingOrder and
	/// SortingLayer are kept.
	/// </summary>
	private SortingManagerElement UpdateExistingElement(Dictionary<Guid, SortingManagerElement> dictonary, SortingManagerElement element)
	{
		SortingManagerElement value = null;
		if (dictonary != null && element != null)
		{
			dictonary.TryGetValue(element.ElementId, out value);
			if (value != null)
			{
				value.ParentId = element.ParentId;
				value.SiblingId = element.SiblingId;
				value.ElementGameObject = element.ElementGameObject;
				value.IsMainElement = element.IsMainElement;
				AddSubElements(value, element);
			}
		}
		return value;
	}

	private bool CheckIsMainControllerExists()
	{
		foreach (SortingManagerElement value in _controllerSortingElements.Values)
		{
			if (value.IsMainElement)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The list follows dictionary enumeration order, which decides the order in which
	/// ReorderEnrichmentToFront appends main controllers.
	/// </summary>
	private List<SortingManagerElement> GetIsMainControllerList()
	{
		List<SortingManagerElement> list = new List<SortingManagerElement>();
		foreach (SortingManagerElement value in _controllerSortingElements.Values)
		{
			if (value.IsMainElement)
			{
				list.Add(value);
			}
		}
		return list;
	}

	private void OnApplicationQuit()
	{
		isShuttingDown = true;
	}
}
