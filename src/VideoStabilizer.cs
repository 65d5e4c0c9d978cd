using System;
using System.Runtime.InteropServices;
using System.Threading;
using AssemblyCSharp;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Events;


internal static class NativeStabilizerMethods
   {
    public const uint VRS_PARAM_VIDEO_ORIGIN = 0;  // IN, STRING, specify video to stabilize (relative or absolute path); used by findProtections and perform
    public const uint VRS_PARAM_DO_NOT_USE_D3D11 = 1; // IN, BOOL (default VRS_FALSE), flag to disable D3D11 usage (even if it is available); applicable to Windows only and used by findProtections and perform
    public const uint VRS_PARAM_STABILIZE_SMOOTH_RANGE = 2; // IN, INT (2 .. 100, default 30), smoothing range (i.e. max count of future frames to use for smooth); used by findProtections and perform
    public const uint VRS_PARAM_STABILIZE_EXCLUDED_VIEWS = 3; // IN, UINT (default 0), bit mask with flags to exclude particular views from stabilization; for example, consider videostab stream in 360 format with 2 views (left and right) and VRS_PARAM_STABILIZE_EXCLUDED_VIEWS is set to 2; then only left view is stabilized while right view is untouched; flags defined in file vrs_ref.h; bits higher than 32 are ignored; used by findProtections and perform
    public const uint VRS_PARAM_STABILIZE_STEREOSCOPY = 4; // IN, UINT (0, 1, or 2; default 0), stereoscopy mode (2D without stereoscopy = 0, top-bottom = 1, side-by-side = 2), used by findProtections and perform
    public const uint VRS_PARAM_FORCE_MXDP4_DECODER = 5; // IN, BOOL (dafault VRS_FALSE), flag to force Mediaplayer-based video decoding; this flag is checked while perform call
    public const uint VRS_PARAM_MAKE_OUTPUT_IF_ANALYZED = 6;
    public const uint VRS_PARAM_MEASURE_TOTAL = 7;
    public const uint VRS_PARAM_MEASURE_FPS_DECODER = 8;
    public const uint VRS_PARAM_MEASURE_FPS_CORE_BEGIN = 9;
    public const uint VRS_PARAM_MEASURE_FPS_CORE_EXEC = 10;
    public const uint VRS_PARAM_MEASURE_FPS_CORE_END = 11;
    public const uint VRS_PARAM_USE_MAIN_GPU = 12;
    public const uint VRS_PARAM_GOOGLE_EAC = 13;
    public const uint VRS_PARAM_STABILIZED_DATA_FILE = 14;
    public const uint VRS_PARAM_OUTPUT_FILENAME = 15;
    public const uint VRS_PARAM_SPECIAL_LOAD = 16;
    public const uint VRS_PARAM_ASYNC_CALL = 17;
    public const uint VRS_PARAM_USE_LIGHT_OCL_KERNELS = 18;
    public const uint VRS_PARAM_IGNORE_AUDIO = 19;

    public const uint VRS_TRUE  = 1;  // used as possible value for VRS_PARAM_DO_NOT_USE_D3D11 and VRS_PARAM_FORCE_MXDP4_DECODER
    public const uint VRS_FALSE = 0;  // used as possible value for VRS_PARAM_DO_NOT_USE_D3D11 and VRS_PARAM_FORCE_MXDP4_DECODER
    
      // calls status (return value)
    public const int VRS_ERR_NO_ERROR              =  0;  // call completed successfully, no any errors found
    public const int VRS_ERR_FALSE                 =  1;  // call completed successfully but returns "false" value
    public const int VRS_ERR_FATAL                 = -1;  // something unexpected happened while completion of call
    public const int VRS_ERR_OUT_OF_RANGE          = -2;  // input parameters are out of range
    public const int VRS_ERR_INVALID_PARAM         = -3;  // some of input parameters is not valid
    public const int VRS_ERR_UNKNOWN_KEY           = -4;  // undefined key is passed as a function argument
    public const int VRS_ERR_ANALYZED_DATA_MISSED  = -5;  // function requesting analyzed data returned by findProtections function called for exporting video, but it was called for scanning
    public const int VRS_ERR_FILE_EXISTS           = -6;  // file with specified name already exists while export
    public const int VRS_ERR_DIR_NOT_FOUND         = -7;  // directory specified in required directory does not exist
    public const int VRS_ERR_FORMAT_NOT_SUPPORTED  = -8;  // source video stream format is not supported

    public const int VRS_Fundamental = 0;  // the caller is allowed to free the contents of values retrievable by BOOL, BYTE, UINT, and ULONG params
    public const int VRS_BString     = 1;  // the caller must free the resulting BSTR where BSTR values are retrievable
    public const int VRS_CoTask      = 2;  // the caller must free the resulting values using the COM-compliant methods CoTaskMemFree for arrays, Release for IUnknown pointers, etc
    public const int VRS_HGlobal     = 3;  // the caller must free the resulting values using GlobalFree or HeapFree or another API-specific method for HGLOBAL-based objects
    public const int VRS_COM         = 4;  // the caller must free using Release any IUnknown-typed result in addition to clearing variants and freeing memory via CoTaskMemFree


    private const string dllPath = "vr_stabilizer"; // hardcoded path to our plugin dll (plugin name)
    
    // Native stabilizer plugin methods
    [DllImport(dllPath, EntryPoint = "createInstance")]
    public static extern int CreateInstance(out IntPtr Context);
    
    [DllImport(dllPath, EntryPoint = "vrs_refclass_addRef")]
    public static extern uint AddRef(IntPtr Instance);
    
    [DllImport(dllPath, EntryPoint = "vrs_refclass_release")]
    public static extern uint Release(IntPtr Instance);

    [DllImport(dllPath, EntryPoint = "canUnload")]
    public static extern uint CanUnload();

    [DllImport(dllPath, EntryPoint = "DllUnregisterServer", CallingConvention = CallingConvention.StdCall)]
    public static extern uint UnregisterServer();
    
    [DllImport(dllPath, EntryPoint = "vrs_dataclass_getAt")]
    public static unsafe extern int GetAt(IntPtr Context, uint FrameNumber, float* AngleX, float* AngleY, float* AngleZ);
    
    [DllImport(dllPath, EntryPoint = "vrs_coreclass_setParam")]
    public static extern int SetParam(IntPtr Context, ulong Key, IntPtr Value);

    [DllImport(dllPath, EntryPoint = "vrs_coreclass_perform")]
    public static extern int Perform(IntPtr Context, IntPtr ProgressCallback, ulong User, out IntPtr RotationsArray);
    
    [DllImport(dllPath, EntryPoint = "vrs_coreclass_hasAnalyzedData")]
    public static extern int HasAnalyzedData(IntPtr Context);
    
      // checkings for VRS_STATUS to indicate success or failure of call
    public static bool VRS_SUCCESS(int Status)
      {
      return Status >= VRS_ERR_NO_ERROR;
      }

    public static bool VRS_FAILED(int Status)
      {
      return Status < VRS_ERR_NO_ERROR;
      }
   } // class NativeStabilizerMethods

public class VideoStabilizer : MonoBehaviour
{
    #region public_properties
    private MediaCameraMode _stereoskopicVideoStabilizationMode = MediaCameraMode.Mono;
    public MediaCameraMode StereoskopicStabilizationMode
    {
        get { return _stereoskopicVideoStabilizationMode; }
        set { _stereoskopicVideoStabilizationMode = value; }
    }

    private volatile bool _isScanning = false;
    public bool IsScanning
    {
        get { return _isScanning; }
        set { _isScanning = value; }
    }

    private volatile bool _isExporting = false;
    public bool IsExporting
    {
        get { return _isExporting; }
        set { _isExporting = value; }
    }
    
    private UnityAction _actionStartScan;
    public UnityAction StartScanAction
    {
        set { _actionStartScan = value; }
        get { return _actionStartScan; }
    }

    private UnityAction _actionCancelScan;
    public UnityAction CancelScanAction
    {
        set { _actionCancelScan = value; }
        get { return _actionCancelScan; }
    }

    private UnityAction _actionFinishScan;
    public UnityAction FinishScanAction
    {
        set { _actionFinishScan = value; }
        get { return _actionFinishScan; }
    }

    private UnityAction _actionError;
    public UnityAction ErrorAction
    {
        set { _actionError = value; }
        get { return _actionError; }
    }

    private ProgressCallbackDelegate _progressCallbackDelegate = null;
    public ProgressCallbackDelegate ProgressCallbackDelegate
    {
        set { _progressCallbackDelegate = value; }
        get { return _progressCallbackDelegate; }
    }
    #endregion public_properties

    #region public_methods

    private BackgroundWorker _stabilizerWorker = null;
    private bool _lastScanFinnished = false;
    public bool LastScanFinnished
    {
        get
        {
            return _lastScanFinnished;
        }
    }

    #endregion public_methods

    #region private_properties

    private IntPtr _stabilizerData = IntPtr.Zero;
    private IntPtr _stabilizerContext = IntPtr.Zero;

    private volatile bool _stabilizationRunning = false;
    public bool StabilizationRunning { set { _stabilizationRunning = value; } get { return _stabilizationRunning; } }

    private string _mediafilePath = string.Empty;
    public string MediafilePath { set { _mediafilePath = value; } get { return _mediafilePath; } }

    private string _stabilizedFilePath = string.Empty;
    public string StabilizedFilePath { set { _stabilizedFilePath = value; } get { return _stabilizedFilePath; } }

    private void Start()
    {
        int status =NativeStabilizerMethods.CreateInstance(out _stabilizerContext);
        if (!NativeStabilizerMethods.VRS_SUCCESS(status))
        {
            if (_actionError != null)
                _actionError();
        }
    }

    private void OnDestroy()
    {
        CleanupStabilizerData();
        CleanupStabilizerContext();
    }
    private void CleanupStabilizerData()
    {
        if (!StabilizationRunning && _stabilizerData != IntPtr.Zero)
        {
            NativeStabilizerMethods.Release(_stabilizerData);
            _stabilizerData = IntPtr.Zero;
        }
    }
    private void CleanupStabilizerContext()
    {
        if (!StabilizationRunning && _stabilizerContext != IntPtr.Zero)
        {
            NativeStabilizerMethods.Release(_stabilizerContext);
            _stabilizerContext = IntPtr.Zero;
            if(NativeStabilizerMethods.CanUnload() != 0)
            {
                NativeStabilizerMethods.UnregisterServer();
            }
            GC.Collect();
        }
    }


    //
    // Makes the plug-in's context when there is none, as after an export released it.
    private void CreateStabilizerContext()
    {
        if (_stabilizerContext == IntPtr.Zero)
        {
            int status = NativeStabilizerMethods.CreateInstance(out _stabilizerContext);
            if (!NativeStabilizerMethods.VRS_SUCCESS(status))
            {
                if (_actionError != null)
                    _actionError();
            }
        }
    }

    //
    // Starts the stabilization process.
    public void StartVideoStabilization()
    {
        CreateStabilizerContext();

        if (!StabilizationRunning && _stabilizerContext != IntPtr.Zero)
        {


            _stabilizerWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _stabilizerWorker.DoWork +=
                delegate (object o, DoWorkEventArgs args)
                {
                    bool scanned = NativeStabilizerMethods.HasAnalyzedData(_stabilizerContext) == NativeStabilizerMethods.VRS_ERR_NO_ERROR;
                    if (!scanned)
                        RunStabilizerScan();

                    scanned = NativeStabilizerMethods.HasAnalyzedData(_stabilizerContext) == NativeStabilizerMethods.VRS_ERR_NO_ERROR;
                    if (scanned)
                        RunStabilizerExport();
                };
            _stabilizerWorker.RunWorkerCompleted +=
                delegate (object o, RunWorkerCompletedEventArgs args)
                {
                };
            _stabilizerWorker.RunWorkerAsync("StabilizationWorker");
        }
        else
        {
            //  Already running, just validate the error handler.
            if (_actionError != null)
                _actionError();
        }
    }

    //
    // Starts the stabilization scan.
    public void StartStabilizationScan()
    {
        CreateStabilizerContext();

        if (!StabilizationRunning)
        {
           
            if (_actionStartScan != null)
                _actionStartScan();

            _lastScanFinnished = false;

            if (_stabilizerWorker != null)
            {
                _stabilizerWorker.CancelAsync();
            }

            _stabilizerWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _stabilizerWorker.DoWork +=
                delegate (object o, DoWorkEventArgs args)
                {
                    RunStabilizerScan();

                };
            _stabilizerWorker.RunWorkerCompleted +=
                delegate (object o, RunWorkerCompletedEventArgs args)
                {
                };
            _stabilizerWorker.RunWorkerAsync("StabilizationWorker");
        }
        else
        {
            //  Already running, just validate the error handler.
            if (_actionError != null)
                _actionError();
        }
    }

    //
    // Runs the actual native stabilization process.


    private void RunStabilizerExport()
    {
        // Another stabilization is still running: its flag, context and data stay as they are.
        if (StabilizationRunning)
        {
            if (_actionError != null)
                _actionError();
            return;
        }

        IntPtr progressCallbackPointer = Marshal.GetFunctionPointerForDelegate(_progressCallbackDelegate);
        int status = 0;
        GCHandle managedObjectHandle = GCHandle.Alloc(_progressCallbackDelegate);

        if (!StabilizationRunning)
        {
            if (_actionStartScan != null)
                _actionStartScan();

            // The user value handed to the progress callback - we'll pass zero.
            ulong User = 0;

            CleanupStabilizerData();
            StabilizationRunning = true;
            IsScanning = false;
            IsExporting = true;
            if (_stabilizerContext != IntPtr.Zero && !string.IsNullOrEmpty(MediafilePath)  && !string.IsNullOrEmpty(StabilizedFilePath))
            {

                // Pass video file to stabilizer
                ulong VRS_PARAM_VIDEO_ORIGIN = ((ulong)NativeStabilizerMethods.VRS_BString << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_VIDEO_ORIGIN;

                // Pass input filename to BSTR as expected by the stabilizer plugin
                IntPtr videoFileBstr = Marshal.StringToBSTR(MediafilePath);

                // Set video file path parameters in C++ wrapper
                status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_VIDEO_ORIGIN, videoFileBstr);
                if (NativeStabilizerMethods.VRS_FAILED(status))
                {
                    //  Ok, errors occured. Fire the error event.
                    if (_actionError != null)
                        _actionError();
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    // Pass output filename
                    ulong VRS_PARAM_OUTPUT_FILENAME = ((ulong)NativeStabilizerMethods.VRS_BString << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_OUTPUT_FILENAME;

                    // Pass output filename to BSTR as expected by the stabilizer plugin
                    IntPtr outputFileBstr = Marshal.StringToBSTR(StabilizedFilePath);

                    // Set output file path parameters in C++ wrapper
                    status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_OUTPUT_FILENAME, outputFileBstr);
                    if (NativeStabilizerMethods.VRS_FAILED(status))
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    // Set the stereoskopic mode
                    ulong VRS_PARAM_STEREOSCOPY = ((ulong)NativeStabilizerMethods.VRS_Fundamental << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_STABILIZE_STEREOSCOPY;
                    int streamFormat = 0;

                    if (StereoskopicStabilizationMode == MediaCameraMode.TopBottom)
                    {
                        streamFormat = 1;
                    }
                    else if (StereoskopicStabilizationMode == MediaCameraMode.SideBySide)
                    {
                        streamFormat = 2;
                    }

                    status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_STEREOSCOPY, new IntPtr(streamFormat));
                    if (NativeStabilizerMethods.VRS_FAILED(status))
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    // Use main GPU
                    ulong VRS_PARAM_USE_MAIN_GPU = ((ulong)NativeStabilizerMethods.VRS_Fundamental << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_USE_MAIN_GPU;
                    status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_USE_MAIN_GPU, new IntPtr(NativeStabilizerMethods.VRS_TRUE)); // enable gpu
                    if (NativeStabilizerMethods.VRS_FAILED(status))
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    // Make the output from the analyzed data
                    ulong VRS_PARAM_MAKE_OUTPUT_IF_ANALYZED = ((ulong)NativeStabilizerMethods.VRS_Fundamental << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_MAKE_OUTPUT_IF_ANALYZED;
                    status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_MAKE_OUTPUT_IF_ANALYZED, new IntPtr(NativeStabilizerMethods.VRS_TRUE));
                    if (NativeStabilizerMethods.VRS_FAILED(status))
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    _stabilizerData = IntPtr.Zero;

                    // Perform stabilize for export
                    status = NativeStabilizerMethods.Perform(_stabilizerContext, progressCallbackPointer, User, out _stabilizerData);
                }
            }
            else
            {
                //  Ok, errors occured. Fire the error event.
                if (_actionError != null)
                    _actionError();
            }
        }

        StabilizationRunning = false;
        IsExporting = false;
        managedObjectHandle.Free();
        CleanupStabilizerData();
        CleanupStabilizerContext();

        if (NativeStabilizerMethods.VRS_SUCCESS(status))
        {
            if (_actionFinishScan != null)
                _actionFinishScan();
        }
        else
        {
            //  Ok, errors occured. Fire the error event.
            if (_actionError != null)
                _actionError();
        }
    }




    private void RunStabilizerScan()
    {
        // Another stabilization is still running: its flag, context and data stay as they are.
        if (StabilizationRunning)
        {
            if (_actionError != null)
                _actionError();
            return;
        }


        IntPtr progressCallbackPointer = Marshal.GetFunctionPointerForDelegate(_progressCallbackDelegate);
        GCHandle managedObjectHandle = GCHandle.Alloc(_progressCallbackDelegate);

        if (!StabilizationRunning)
        {
            if (_actionStartScan != null)
                _actionStartScan();

            int status = 0;

            // The user value handed to the progress callback - we'll pass zero.
            ulong User = 0;

            CleanupStabilizerData();
            StabilizationRunning = true;
            IsScanning = true;
            IsExporting = false;
            if (_stabilizerContext != IntPtr.Zero)
            {

                // Pass video file to stabilizer
                ulong VRS_PARAM_VIDEO_ORIGIN = ((ulong)NativeStabilizerMethods.VRS_BString << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_VIDEO_ORIGIN;
                ulong VRS_PARAM_STEREOSCOPY = ((ulong)NativeStabilizerMethods.VRS_Fundamental << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_STABILIZE_STEREOSCOPY;

                // Pass input filename to BSTR as expected by the stabilizer plugin
                IntPtr videoFileBstr = Marshal.StringToBSTR(MediafilePath);

                // Set video file path parameters in C++ wrapper
                status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_VIDEO_ORIGIN, videoFileBstr);
                if (NativeStabilizerMethods.VRS_FAILED(status))
                {
                    //  Ok, errors occured. Fire the error event.
                    if (_actionError != null)
                        _actionError();
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    // Set the stereoskopic mode
                    int streamFormat = 0;

                    if (StereoskopicStabilizationMode == MediaCameraMode.TopBottom)
                    {
                        streamFormat = 1;
                    }
                    else if (StereoskopicStabilizationMode == MediaCameraMode.SideBySide)
                    {
                        streamFormat = 2;
                    }

                    status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_STEREOSCOPY, new IntPtr(streamFormat));
                    if (NativeStabilizerMethods.VRS_FAILED(status))
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    // Use light OpenCL kernels
                    ulong VRS_PARAM_USE_LIGHT_OCL_KERNELS = ((ulong)NativeStabilizerMethods.VRS_Fundamental << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_USE_LIGHT_OCL_KERNELS;
                    status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_USE_LIGHT_OCL_KERNELS, new IntPtr(NativeStabilizerMethods.VRS_TRUE));
                    if (NativeStabilizerMethods.VRS_FAILED(status))
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    // Enable special load
                    ulong VRS_PARAM_SPECIAL_LOAD = ((ulong)NativeStabilizerMethods.VRS_Fundamental << 32) + (ulong)NativeStabilizerMethods.VRS_PARAM_SPECIAL_LOAD;
                    status = NativeStabilizerMethods.SetParam(_stabilizerContext, VRS_PARAM_SPECIAL_LOAD, new IntPtr(NativeStabilizerMethods.VRS_TRUE));
                    if (NativeStabilizerMethods.VRS_FAILED(status))
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }

                if (NativeStabilizerMethods.VRS_SUCCESS(status))
                {
                    _stabilizerData = IntPtr.Zero;

                    // Perform stabilize scan
                    status = NativeStabilizerMethods.Perform(_stabilizerContext, progressCallbackPointer, User, out _stabilizerData);
                    if (NativeStabilizerMethods.VRS_SUCCESS(status))
                    {
                        //  Scan finished. Fire the finish event.
                        if (_actionFinishScan != null)
                            _actionFinishScan();
                    }
                    else
                    {
                        //  Ok, errors occured. Fire the error event.
                        if (_actionError != null)
                            _actionError();
                    }
                }
            }
            else
            {
                //  Ok, errors occured. Fire the error event.
                if (_actionError != null)
                    _actionError();
            }
        }

        StabilizationRunning = false;
        IsScanning = false;
        managedObjectHandle.Free();


#if UNITY_ANDROID

        // Wait for Unload of plugin.
        while (NativeStabilizerMethods.CanUnload() == 0)
        {
            Thread.Sleep(2);
        }

#endif

    }

    #endregion private_methods
}
