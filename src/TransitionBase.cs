using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Assets.SharedElements.Scripts.Helper;

/// <summary>
/// The pause works through the animation speed: OnTransitionMid sets it to 0, and only Update sets
/// it back, after ContinueTransition or ForceContinueTransition.
/// </summary>
public class TransitionBase : MonoBehaviour, ITransition
{
    public enum TransitionType
    {
        BWFade,
        ZoomIn,
        CrossFade
    }

    public Animation Animation;
    private bool _forceContinueTransition;
    private GameObject _cursor;
    private float _defaultTransitionSpeed = 0.5f;
    // Transition Data.
    private TransitionData _transitionData = new TransitionData();
    //Timer to track timer starts from Default position of the user till transition ends
    Stopwatch _elapsedMillisTimer = new Stopwatch();
    //Timer to track timer starts after transition ends to call respective play event or to fadeout
    Stopwatch _transitionEndTimer = new Stopwatch();
    /// <summary>
    /// Starts true so that Update cannot force an end event before any transition has resumed.
    /// </summary>
    private bool _isTransitionEndEventSent = true;
    /// <summary>
    /// Resume delay after ContinueTransition. Update compares it with a whole-millisecond count, so
    /// the resume happens on the first frame after more than 50 ms.
    /// </summary>
    private float _delayBeforeContinueTransitionInMs = 50f;

    #region Public methods and parameters

    public bool ForceContinueTransition
    {
        get { return _forceContinueTransition; }
        set { _forceContinueTransition = value; }
    }

    /// <summary>
    /// A null value is replaced with fresh data, so the event invocations in this class always have
    /// an instance.
    /// </summary>
    public TransitionData TransitionData
    {
        get 
        { 
            return _transitionData; 
        }
        set 
        {
            if (value == null)
            {
                _transitionData = new TransitionData();
            }
            else
            {
                _transitionData = value;
            }
        }
    }

   
    #endregion

    #region Private methods and properties

    protected float DefaultTransitionSpeed   
    {
        get { return _defaultTransitionSpeed; }
        set { _defaultTransitionSpeed = value; }
    }

    /// <summary>
    /// The getter reads only the first state and returns 0 when Animation has no states. The setter
    /// writes every state.
    /// </summary>
    private float TransitionSpeed
    {
        get
        {
            foreach (AnimationState state in Animation)
            {
                return state.speed;
            }

            return 0;
        }
        set
        {
            foreach (AnimationState state in Animation)
            {
                state.speed = value;
            }
        }
    }

    /// <summary>
    /// Starts the transition.
    /// </summary>
    public virtual void OnTransitionStart()
    {
        // Start Animation
        TransitionSpeed = DefaultTransitionSpeed;
        // Invoke Unity Event
        TransitionData.TransitionStart.Invoke();
    }

    /// <summary>
    /// Speed 0 holds the animation on its current frame until Update resumes it.
    /// </summary>
    public virtual void OnTransitionMid()
    {
        // Animation will Pause
        TransitionSpeed = 0;
        // Invoke Unity Event
        TransitionData.TransitionMid.Invoke();
    }

    /// <summary>
    /// Call Unity Event, when Transition End.
    /// </summary>
    public virtual void OnTransitionEnd()
    {
        // The flag is set before invoking, so the 3000 ms fallback in Update does not send a
        // second end event.
        _isTransitionEndEventSent = true;
        TransitionData.TransitionEnd.Invoke();
    }

    /// <summary>
    /// Start Transition
    /// </summary>
    /// <param name="Speed"></param>
    public virtual void StartIt(float Speed = 0.5f)
    {
    }

    /// <summary>
    /// Removes every listener on the current data's events, including ones added by callers. It
    /// also stops both timers and restores the speed, so a paused animation is not left at 0.
    /// </summary>
    public void CleanUp()
    {
        TransitionData.TransitionStart.RemoveAllListeners();
        TransitionData.TransitionMid.RemoveAllListeners();
        TransitionData.TransitionEnd.RemoveAllListeners();
        _elapsedMillisTimer.Reset();
        _transitionEndTimer.Reset();
        TransitionSpeed = DefaultTransitionSpeed;
    }

    /// <summary>
    /// Continue Transition after long standing time of the user
    /// When we use VR Controller we can do to long stand.
    /// </summary>
    public void ContinueTransition()
    {
        // Repeated calls while already waiting do not restart the 50 ms delay.
        if (!_elapsedMillisTimer.IsRunning)
        {
            _elapsedMillisTimer = Stopwatch.StartNew();
        }
    }

    /// <summary>
    /// Hide GUI VRLook Cursor during Transitions
    /// </summary>
    /// <param name="Show"></param>
    protected void ShowCursor(bool Show)
    {
        if(!_cursor)
            _cursor = GameObject.Find("VR Look Icon");
        if (_cursor)
        {
            _cursor.SetActive(Show);
        }
    }

    /// <summary>
    /// Hide Main Controller during Transitions
    /// </summary>
    /// <param name="Show"></param>
    protected void ShowMainController(bool Show)
    {
        if(Show)
            Singleton<ControllerManager>.Instance.Show();
        else
            Singleton<ControllerManager>.Instance.Hide();
    }

    /// <summary>
    /// Static method to Start Transition.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static TransitionBase StartTransition(TransitionData data)
    {
        return StartTransitionInternal(data);
    }

    /// <summary>
    /// Internal static method to get the transition instance for the requested type.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private static TransitionBase StartTransitionInternal(TransitionData data)
    {
        TransitionBase transition = null;

        // Each type needs its named object to exist and be active. GameObject.Find returns null
        // otherwise, and GetComponent is then called on null.
        if(data.TransitionType == TransitionType.BWFade)
        {
            if (DeviceDetector.IsAndroid || DeviceDetector.IsIOS)
            {
                GameObject sphere = GameObject.Find("BWFade Mobile");
                transition = sphere.GetComponent<BWFadeTransition>();
            }
            else
            {
                GameObject plane = GameObject.Find("BWFade");
                transition = plane.GetComponent<BWFadeTransition>();
            }
        }
        else if (data.TransitionType == TransitionType.CrossFade)
        {
            GameObject sphere = GameObject.Find("CrossFade");
            transition = sphere.GetComponent<CrossfadeTransition>();
        }
         else if (data.TransitionType == TransitionType.ZoomIn)
        {
            GameObject sphere = GameObject.Find("ZoomIn");
            transition = sphere.GetComponent<ZoomTransition>();
        }

        // A type with no branch leaves transition null, and nothing is started. StartIt() below
        // uses the base default of 0.5.
        if (transition)
        {
            transition.TransitionData = data;
            // Start Transition and use default speed.
            transition.StartIt();
        }
        
        return transition;
    }
    #endregion

    #region UnityFunctions

    protected virtual void Update()
    {
        // Resumes after more than 50 ms since ContinueTransition, or at once when
        // ForceContinueTransition is set.
        if (_elapsedMillisTimer.ElapsedMilliseconds > _delayBeforeContinueTransitionInMs ||
            ForceContinueTransition)
        {
            // Arms the fallback: an end event is now owed.
            _isTransitionEndEventSent = false;

            // Reset stops the timer, so the IsRunning check below always passes. Every resume
            // restarts the 3000 ms window.
            _transitionEndTimer.Reset();
            ForceContinueTransition = false;
            // Restore to Default Animation Speed
            TransitionSpeed = DefaultTransitionSpeed;
            // Here we continue after some long standing...
            // Transition End will be called, when we infront of enrichment.
            _elapsedMillisTimer.Reset();
            // Start Transition End timer to invoke Unity TransitionEnd event
            if (!_transitionEndTimer.IsRunning)
            {
                _transitionEndTimer = Stopwatch.StartNew();
            } 
        }
        //to prevent scene timer from getting stalled if transition end event did not happen we will fire it
        if (!_isTransitionEndEventSent
            && _transitionEndTimer.ElapsedMilliseconds > 3000)
        {
            // If OnTransitionEnd has not run within 3000 ms of resuming, TransitionEnd is fired
            // directly so its listeners still run. Overrides of OnTransitionEnd are bypassed.
            TransitionData.TransitionEnd.Invoke();
            _isTransitionEndEventSent = true;
            _transitionEndTimer.Reset();
        }
    }

    #endregion
}
