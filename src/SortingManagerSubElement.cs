/*
 * Holds a child game object that is drawn relative to a SortingManagerElement. SortingManager sets
 * its SortingOrder to the parent's order plus SubSortingOrder.
 */
using UnityEngine;

public class SortingManagerSubElement
{
	private GameObject _elementGameObject;

	private int _sortingOrder;

	private int _subSortingOrder;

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

	public int SubSortingOrder
	{
		get
		{
			return _subSortingOrder;
		}
		set
		{
			_subSortingOrder = value;
		}
	}

	/// <summary>
	/// The default offset of 0 draws the child at its parent's own order.
	/// </summary>
	public SortingManagerSubElement(GameObject elementGameObject, int subSortingOrder = 0)
	{
		ElementGameObject = elementGameObject;
		SubSortingOrder = subSortingOrder;
	}
}
