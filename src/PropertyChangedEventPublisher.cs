/*
 * A Unity component that forwards its own OnEnable and OnDestroy messages to two UnityEvents, so
 * SortingManager can react when the object is re-enabled or destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

public class PropertyChangedEventPublisher : MonoBehaviour
{
	private UnityEvent _onEnable = new UnityEvent();
	private UnityEvent _onDestroy = new UnityEvent();

	public UnityEvent OnEnableEvent
	{
		get { return _onEnable; }
		set { _onEnable = value; }
	}

	public UnityEvent OnDestroyEvent
	{
		get { return _onDestroy; }
		set { _onDestroy = value; }
	}

	private void Start() {}

	private void Update() {}

	void OnDestroy()
	{
		OnDestroyEvent.Invoke();
	}

	private void OnEnable()
	{
		OnEnableEvent.Invoke();
	}

	private void OnDisable() {}
}
