/*
 * Wraps a native library that re-encodes a video file into a target file, given start and end
 * timestamps, a scale factor and audio flags. VideoReencoder collects the paths and options as
 * properties. RunReencoder then makes one blocking native call, passing the progress delegate as a
 * function pointer and reporting start, finish or error through optional callbacks. When the
 * native call returns a negative status, the source file is copied unchanged to the target.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public static class NativeReencoderMethods
{
	/// <summary>
	/// Zero is success and every listed error code is negative, which is what VT_SUCCESS and
	/// VT_FAILED test; a positive status also counts as success.
	/// </summary>
	public const int VT_ERR_SUCCESS                     =  0;
	public const int VT_ERR_FAILED                      = -1;
	public const int VT_ERR_WRONG_AUDIO                 = -2;
	public const int VT_ERR_NO_VIDEO_FOUND              = -3;
	public const int VT_ERR_VIDEO_CODEC                 = -4;
	public const int VT_ERR_AUDIO_CODEC                 = -5;
	public const int VT_ERR_CANT_PRODUCE_NV12_OUTPUT    = -6;
	public const int VT_ERR_CANT_PRODUCE_PCM_AUDIO      = -7;
	public const int VT_ERR_FAILED_TO_MULTICHANNEL_AAC  = -8;
	public const int VT_ERR_FAILED_TO_AAC               = -9;
	public const int VT_ERR_VIDEO_CODEC_MISSED          = -10;
	public const int VT_ERR_AUDIO_CODEC_MISSED          = -11;

	/// <summary>
	/// Bit flags combined with OR into the AudioFlags argument.
	/// </summary>
	public const int VT_AUDIO_FLAG_FORCE_2CHANNELS          = 1;
	public const int VT_AUDIO_FLAG_IGNORE_AUDIO_IF_FAILS    = 2;
	
	private const string dllPath = "video_reader";

	[DllImport(dllPath, EntryPoint = "vt_determine_target_bounds")]
	public static extern int DetermineTargetBounds(int scaleFactor, out IntPtr width, out IntPtr height);

	[DllImport(dllPath, EntryPoint = "vt_reencode")]
	public static extern int Reencode(ulong startTimestamp, ulong endTimestamp,
		[MarshalAs(UnmanagedType.LPWStr)] string sourcePath, [MarshalAs(UnmanagedType.LPWStr)] string targetPath,
		int scaleFactor, IntPtr progressCallback, ulong user, bool dontUseDX11, int AudioFlags);
	
	public static bool VT_SUCCESS(int Status) {
		return Status >= 0;
	}
	
	public static bool VT_FAILED(int Status) {
		return Status < 0;
	}
}

public class VideoReencoder : IDisposable
{
    /// <summary>
    /// The native side calls this for progress, and the int it returns is handed back to native
    /// code.
    /// </summary>
    public delegate int ProgressCallbackDelegate(ulong User, uint CurrentFrame, uint TotalFrames);

    public delegate void StatusCallbackDelegate();

    private ProgressCallbackDelegate _progressCallbackDelegate;
    private StatusCallbackDelegate _startReencode;
    private StatusCallbackDelegate _cancelReencode;
    private StatusCallbackDelegate _finishReencode;
    private StatusCallbackDelegate _errorReencode;

    private string _inputFilePath = string.Empty;
    private string _outputFilePath = string.Empty;

    private int _scaleFactor = 100;
    private ulong _startTimestamp;
    private ulong _endTimestamp;
    private bool _useDX11;
    private bool _forceStereo = true;
    /// <summary>
    /// Starts at 0, so no audio flags are passed until ForceStereo sets bit 1.
    /// </summary>
    private int _audioFlags;

    /// <summary>
    /// Volatile, so ReencodeRunning sees the current value from other threads while the native call
    /// runs.
    /// </summary>
    private volatile bool _reencodeRunning;

    public ProgressCallbackDelegate ProgressCallbackDelegateProp
    {
        get { return _progressCallbackDelegate; }
        set { _progressCallbackDelegate = value; }
    }

    public StatusCallbackDelegate ActionStartReencode
    {
        get { return _startReencode; }
        set { _startReencode = value; }
    }

    public StatusCallbackDelegate ActionCancelReencode
    {
        get { return _cancelReencode; }
        set { _cancelReencode = value; }
    }

    public StatusCallbackDelegate ActionFinishReencode
    {
        get { return _finishReencode; }
        set { _finishReencode = value; }
    }

    public StatusCallbackDelegate ActionError
    {
        get { return _errorReencode; }
        set { _errorReencode = value; }
    }

    public string InputFilePath
    {
        get { return _inputFilePath; }
        set { _inputFilePath = value; }
    }

    public string OutputFilePath
    {
        get { return _outputFilePath; }
        set { _outputFilePath = value; }
    }

    public int ScaleFactor
    {
        get { return _scaleFactor; }
        set { _scaleFactor = value; }
    }

    public ulong StartTimestamp
    {
        get { return _startTimestamp; }
        set { _startTimestamp = value; }
    }

    public ulong EndTimestamp
    {
        get { return _endTimestamp; }
        set { _endTimestamp = value; }
    }

    public bool UseDX11
    {
        get { return _useDX11; }
        set { _useDX11 = value; }
    }

    public bool ForceStereo
    {
	    // Reads and toggles only bit 1 of _audioFlags and leaves the ignore-audio bit as it is.
	    get { return (_audioFlags & NativeReencoderMethods.VT_AUDIO_FLAG_FORCE_2CHANNELS) != 0; }
	    set { if (value) { _audioFlags |= NativeReencoderMethods.VT_AUDIO_FLAG_FORCE_2CHANNELS; } else { _audioFlags &= ~NativeReencoderMethods.VT_AUDIO_FLAG_FORCE_2CHANNELS; } }
    }

	public bool ReencodeRunning {
		get
		{
			return _reencodeRunning;
		}
	}

	/// <summary>
	/// Blocks until the native call returns; a call made while one is running returns at once
	/// without any callback.
	/// </summary>
	public void RunReencoder()
	{
		IntPtr progressCallback = IntPtr.Zero;

		if (_progressCallbackDelegate != null)
		{
			progressCallback = Marshal.GetFunctionPointerForDelegate(_progressCallbackDelegate);
		}

		int status = 0;

		if (ReencodeRunning)
		{
			return;
		}

		// Held until the finally block, so the delegate behind the function pointer cannot be
		// collected during the native call.
		GCHandle callbackHandle = GCHandle.Alloc(_progressCallbackDelegate, GCHandleType.Normal);

		try
		{
		if (!ReencodeRunning)
		{
			if (_startReencode != null)
			{
				_startReencode();
			}
			// The user value passed to native code is always 0 here.
			ulong user = 0;

			if (!string.IsNullOrEmpty(InputFilePath) && !string.IsNullOrEmpty(OutputFilePath))
			{
				try
				{
					// Set just before the native call and cleared in finally, so ReencodeRunning
					// is true only around the call.
					_reencodeRunning = true;

					status = NativeReencoderMethods.Reencode(
						StartTimestamp, EndTimestamp, 
						InputFilePath, OutputFilePath, 
						ScaleFactor, progressCallback, user, !UseDX11, _audioFlags);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					// A managed exception from the call, such as a missing native library, becomes
					// VT_ERR_FAILED and takes the error path below.
					status = NativeReencoderMethods.VT_ERR_FAILED;
				}				
			}
			else
			{
				// An empty input or output path reports an error and returns without copying,
				// after _startReencode has already run.
				if (_errorReencode != null)
				{
					_errorReencode();
				}
				return;
			}
		}

		if (NativeReencoderMethods.VT_SUCCESS(status))
		{
			Debug.Log("Success reencoding");

			if (_finishReencode != null)
			{
				_finishReencode();
			}
		}
		else
		{
			Debug.LogError("Error reencoding: " + status);

			if (_errorReencode != null)
			{
				_errorReencode();
			}
			// After the error callback, the source is copied byte for byte to the target,
			// replacing any existing file.
			CopyFallback(InputFilePath, OutputFilePath);
		}

		}
		finally
		{
			_reencodeRunning = false;
			callbackHandle.Free();
		}
	}

	private static void CopyFallback(string sourcePath, string destPath)
	{
		using (Stream source = File.OpenRead(sourcePath))
		{
			using (Stream dest = File.Create(destPath))
			{
				// Copies in chunks of 327680 bytes (320 KiB); a read or write error ends the copy,
				// leaving the target with the bytes written so far.
				byte[] buffer = new byte[327680];
				while (true)
				{
					try
					{
						int bytesRead = source.Read(buffer, 0, buffer.Length);
						if (bytesRead <= 0) break;
						dest.Write(buffer, 0, bytesRead);
					}
					catch
					{
						break; // file done.
					}
				}
			}
		}
	}

    /// <summary>
    /// Holds no resources to release.
    /// </summary>
    public void Dispose()
    {
        // nop
    }
}
