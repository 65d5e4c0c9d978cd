/*
 * Describes one sortable object for SortingManager: its game object, its layer and order, a
 * ParentId that groups elements for numbering, a SiblingId that pairs an enrichment with its
 * controller, and its sub-elements. MaxSubElementSubSortingOrder records the largest offset among
 * added sub-elements, and SortingManager uses it to reserve order slots after this element.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SortingManagerElement
{
	/// <summary>
	/// SortingManager stores only Background, Enrichment and Controller. The other members can
	/// serve as temporary layer names through SetElementToLayer.
	/// </summary>
	public enum SortingLayers
	{
		Background,
		Enrichment,
		Controller,
		Top,
		Cursor,
		Foreground
	}

	private GameObject _elementGameObject;

	private int _sortingOrder;

	private int _maxSubElementSubSortingOrder;

	private bool _isMainElement;

	private Guid _elementId = Guid.Empty;

	private Guid _parentId = Guid.Empty;

	private Guid _siblingId = Guid.Empty;

	/// <summary>
	/// New elements default to Enrichment until an Add method sets the layer.
	/// </summary>
	private SortingLayers _sortingLayer = SortingLayers.Enrichment;

	private List<SortingManagerSubElement> _subElements = new List<SortingManagerSubElement>();

	public Guid ElementId
	{
		get
		{
			return _elementId;
		}
		set
		{
			_elementId = value;
		}
	}

	public Guid ParentId
	{
		get
		{
			return _parentId;
		}
		set
		{
			_parentId = value;
		}
	}

	public Guid SiblingId
	{
		get
		{
			return _siblingId;
		}
		set
		{
			_siblingId = value;
		}
	}

	public GameObject ElementGameObject
	{
		get
		{
			return _elementGameObject;
		}
		set
		{
			_elementGameObject = value;
		}
	}

	public int SortingOrder
	{
		get
		{
			return _sortingOrder;
		}
		set
		{
			_sortingOrder = value;
		}
	}

	public SortingLayers SortingLayer
	{
		get
		{
			return _sortingLayer;
		}
		set
		{
			_sortingLayer = value;
		}
	}

	public List<SortingManagerSubElement> SubElements
	{
		get
		{
			return _subElements;
		}
	}

	public int MaxSubElementSubSortingOrder
	{
		get
		{
			return _maxSubElementSubSortingOrder;
		}
		private set
		{
			_maxSubElementSubSortingOrder = value;
		}
	}

	public bool IsMainElement
	{
		get
		{
			return _isMainElement;
		}
		set
		{
			_isMainElement = value;
		}
	}

	/// <summary>
	/// Rejects null and any instance already in the list, returning false. The maximum only grows
	/// and starts at 0, so negative offsets never lower it.
	/// </summary>
	public bool AddSubElement(SortingManagerSubElement subElement)
	{
		bool result = false;
		if (subElement != null && !_subElements.Contains(subElement))
		{
			_subElements.Add(subElement);
			_maxSubElementSubSortingOrder = Math.Max(_maxSubElementSubSortingOrder, subElement.SubSortingOrder);
			result = true;
		}
		return result;
	}
}
