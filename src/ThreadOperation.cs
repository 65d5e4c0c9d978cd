/*
 * Runs a delegate with a pointer argument on a new background thread and reports completion
 * through a flag guarded by a lock. Start creates the thread, and Run sets IsDone only after the
 * delegate returns. WaitFor yields null on each step until then.
 */
using System.Collections;
using System.Threading;

public class ThreadOperation {
    public delegate void ThreadFunction (System.IntPtr param);
    bool _isDone = false;
    System.Object _lockHandle = new System.Object ();
    Thread _thread = null;
    ThreadFunction _threadFunction;
    System.IntPtr _threadParam;

    public ThreadOperation (ThreadFunction Function, System.IntPtr Param)
    {
        _threadFunction = Function;
        _threadParam = Param;
    }

    public bool IsDone {
        get {
            bool tmp;
            lock (_lockHandle) {
                tmp = _isDone;
            }

            return tmp;
        }
        set {
            lock (_lockHandle) {
                _isDone = value;
            }
        }
    }

    /// <summary>
    /// The finalizer aborts the worker only if the thread was started and has not finished.
    /// </summary>
    ~ThreadOperation ()
    {
        if (_thread != null && !IsDone) {
            _thread.Abort ();
        }
    }
    
    public void Start ()
    {
        _thread = new Thread (Run);
        _thread.Start ();
    }

    public void Abort ()
    {
        _thread.Abort ();
    }

    public IEnumerator WaitFor ()
    {
        while (!IsDone) {
            yield return null;
        }
    }

    void Run ()
    {
        // With no delegate, IsDone is never set, so WaitFor never ends.
        if (_threadFunction != null) {
            _threadFunction (_threadParam);
            IsDone = true;
        }
    }
}
