/*
 * Carries one transition request: the type StartTransitionInternal uses to pick the scene object,
 * the start, mid and end events the transition raises, and a connector Guid that ZoomTransition
 * turns into an object name.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

public class TransitionData
{
    private TransitionBase.TransitionType _type;
    private UnityEvent _transitionStart = new UnityEvent();
    private UnityEvent _transitionEnd = new UnityEvent();
    private UnityEvent _transitionMid = new UnityEvent();
    /// <summary>
    /// Stays Guid.Empty unless a caller sets it.
    /// </summary>
    private Guid _connectorID = Guid.Empty;

    public UnityEvent TransitionStart
    {
        get { return _transitionStart; }
        set { _transitionStart = value; }
    }

    public UnityEvent TransitionEnd
    {
        get { return _transitionEnd; }
        set { _transitionEnd = value; }
    }

    public UnityEvent TransitionMid
    {
        get { return _transitionMid; }
        set { _transitionMid = value; }
    }

    public TransitionBase.TransitionType TransitionType
    {
        get { return _type; }
        set { _type = value; }
    }

    public Guid ConnectorID
    {
        get { return _connectorID; }
        set { _connectorID = value; }
    }
}
