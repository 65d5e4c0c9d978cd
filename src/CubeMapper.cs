/*
 * Turns the panorama at MediafilePath, whose columns span azimuth 0 to 2π and rows inclination 0
 * to π, into six cube faces saved as JPEG files in the cache Temp folder. StartCubeMapCalculation
 * runs RunCubeMapper on a BackgroundWorker, which loads the image with Magick.NET, may detect a
 * stereo layout, crops one tile per eye and starts one worker per face that renders through
 * RenderFace into CubeMapperData; each face worker's completion handler writes the file. Update,
 * on the main thread, builds CubeMapperData when the worker asks for it and turns the worker's
 * finished flag into FinishAction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using ImageMagick;
using AssemblyCSharp;
using System.ComponentModel;
using UnityEngine.Events;

public class CubeMapper : MonoBehaviour
{
    /// <summary>
    /// Created by Update on the main thread when a worker asks for it, then reused by later runs
    /// until Cleanup; it receives the raw face buffers and the file path for each face.
    /// </summary>
    private CubeMapperData _cubeMapperData = null;
    private BackgroundWorker _cubeMapWorker = null;

    private CubeMapperProgressCallbackDelegate _progressCallbackDelegate;
    private FaceMappingProgressCallbackDelegate _faceProgressCallbackDelegate;

    private int _faceSize = 0;
    private int _channels = 0;

    private bool _isLastCalculationFinnished = false;
    /// <summary>
    /// Set by the worker when every tile is done; Update clears it and raises FinishAction on the
    /// main thread.
    /// </summary>
    private bool _isInternalFinnished = false;
    /// <summary>
    /// Volatile because it is written from the caller's thread, the worker's completion handler and
    /// Update, and may be read from any of them.
    /// </summary>
    private volatile bool _isCalculationRunning = false;
    private bool _isStereoscopic = false;
    /// <summary>
    /// Eye tile being mapped: 0 for mono or the left eye, 1 for the right eye. It picks the storage
    /// slot and the path setter and, in stereo, adds 50 to reported progress; it moves on only
    /// after all faces of a tile are done.
    /// </summary>
    private int _actualSubPano = 0;

    // public delegates
    private UnityAction _actionStartCalculation = null;
    private UnityAction _actionCancelCalculation = null;
    private UnityAction _actionFinishCalculation = null;
    private UnityAction _actionError = null;
    private UnityAction _actionPreviewGenerated = null;

    /// <summary>
    /// Latest progress of each face, written from face worker threads through
    /// _faceProgressCallbackDelegate and zeroed after each eye tile.
    /// </summary>
    private float _topPercentage = 0.0f;
    private float _bottomPercentage = 0.0f;
    private float _frontPercentage = 0.0f;
    private float _backPercentage = 0.0f;
    private float _leftPercentage = 0.0f;
    private float _rightPercentage = 0.0f;

    /// <summary>
    /// Set by the worker to ask Update for a CubeMapperData; the worker sleeps until the object
    /// exists, since it is built only in Update.
    /// </summary>
    private bool _isInitiatingCubeMapperData = false;

    private string _mediafilePath = String.Empty;
    private string _cachePath;
    private int _previewWidth = 240;
    private int _previewHeight = 120;
    /// <summary>
    /// Base64 JPEG of the first eye tile scaled to the preview size; emptied at the start of each
    /// run.
    /// </summary>
    private string _previewImageString = String.Empty;

    /// <summary>
    /// Size of one eye tile, not of the whole image: the stereo modes halve the width or the height
    /// before cropping.
    /// </summary>
    private int _sourceImageWidth;
    private int _sourceImageHeight;

    public int PreviewWidth
    {
        get { return _previewWidth; }
    }

    public int PreviewHeight
    {
        get { return _previewHeight; }
    }

    public string PreviewImageString
    {
        get { return _previewImageString; }
    }

    public CubeMapperData CubemapperData
    {
        get
        {
            return _cubeMapperData;
        }
    }

    /// <summary>
    /// Drops the face data; the next run waits for Update to build a new CubeMapperData with the
    /// channel count of that run's tile.
    /// </summary>
    public void Cleanup()
    {
        if (_cubeMapperData != null)
        {
            _cubeMapperData.Cleanup();
            _cubeMapperData = null;
        }
    }

    /// <summary>
    /// Must run before a calculation: the face handlers need _cachePath, and RenderFace calls the
    /// face delegate set here without a null check.
    /// </summary>
    public void Start()
    {
        _cachePath = Application.temporaryCachePath;
        _faceProgressCallbackDelegate = (Face, progress) =>
        {
            switch (Face)
            {
                case eFace.Back:
                    _backPercentage = progress;
                    break;
                case eFace.Bottom:
                    _bottomPercentage = progress;
                    break;
                case eFace.Front:
                    _frontPercentage = progress;
                    break;
                case eFace.Left:
                    _leftPercentage = progress;
                    break;
                case eFace.Right:
                    _rightPercentage = progress;
                    break;
                case eFace.Top:
                    _topPercentage = progress;
                    break;
            }
            // Mean of the latest per-face values, called from whichever face worker reported; in
            // stereo mode each face value is already halved by RenderFace.
            float calculatedPercentage = (_backPercentage + _bottomPercentage + _frontPercentage + _leftPercentage + _rightPercentage + _topPercentage) / CubeMapperData.FaceCount;
            // The right eye tile fills the upper half of the range: a face average of 30 for it is
            // reported as 80.
            if(_isStereoscopic && _actualSubPano > 0)
            {
                calculatedPercentage += 50.0f;
            }

            if (ProgressCallbackDelegate != null)
            {
                ProgressCallbackDelegate(calculatedPercentage);
            }
        };
    }

    public UnityAction StartAction
    {
        get
        {
            return _actionStartCalculation;
        }
        set
        {
            _actionStartCalculation = value;
        }
    }
    public UnityAction CancelAction
    {
        get
        {
            return _actionCancelCalculation;
        }
        set
        {
            _actionCancelCalculation = value;
        }
    }
    public UnityAction FinishAction
    {
        get
        {
            return _actionFinishCalculation;
        }
        set
        {
            _actionFinishCalculation = value;
        }
    }
    public UnityAction ErrorAction
    {
        get
        {
            return _actionError;
        }
        set
        {
            _actionError = value;
        }
    }
    public UnityAction PreviewGeneratedAction
    {
        get
        {
            return _actionPreviewGenerated;
        }
        set
        {
            _actionPreviewGenerated = value;
        }
    }

    public CubeMapperProgressCallbackDelegate ProgressCallbackDelegate
    {
        get
        {
            return _progressCallbackDelegate;
        }
        set
        {
            _progressCallbackDelegate = value;
        }
    }

    public bool IsFinnished
    {
        get { return _isLastCalculationFinnished; }
        private set
        {
            _isLastCalculationFinnished = value;
        }
    }

    public bool IsRunning
    {
        get { return _isCalculationRunning; }
        private set
        {
            _isCalculationRunning = value;
        }
    }

    public string MediafilePath
    {
        get { return _mediafilePath; }
        set { _mediafilePath = value; }
    }

    /// <summary>
    /// Starts a run only when none is active; StartAction fires first, on the caller's thread,
    /// before the flags are set.
    /// </summary>
    public void StartCubeMapCalculation(MediaCameraMode CameraMode = MediaCameraMode.Mono, bool ForceCameraMode = false)
    {
        if(!IsRunning)
        {
            if (StartAction != null)
            {
                StartAction();
            }

            IsRunning = true;
            IsFinnished = false;
            _isInternalFinnished = false;
            
            // CancelAsync only sets CancellationPending on the previous worker; it does not stop
            // it.
            if (_cubeMapWorker != null)
            {
                _cubeMapWorker.CancelAsync();
            }
            _cubeMapWorker = new BackgroundWorker { WorkerSupportsCancellation = true };

            _cubeMapWorker.DoWork += new DoWorkEventHandler(
                    delegate (object o, DoWorkEventArgs args)
                    {
                        RunCubeMapper(CameraMode, ForceCameraMode);
                    }
                );
            // On success IsRunning is cleared by Update after FinishAction, not here; this handler
            // only deals with a thrown error.
            _cubeMapWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    delegate (object o, RunWorkerCompletedEventArgs args)
                    {
                        // A calculation that threw, for example on an unreadable file, ends here.
                        if (args.Error != null)
                        {
                            IsRunning = false;
                            if (ErrorAction != null)
                            {
                                ErrorAction();
                            }
                        }
                    }
                );
            _cubeMapWorker.RunWorkerAsync("CubeMapWorker");
        }
        else if(ErrorAction != null)
        {
            // A start request during an active run raises ErrorAction and starts nothing.
            ErrorAction();
        }
    }

    public void CancelCalculation()
    {

    }
    
    /// <summary>
    /// Worker-thread body of a run. ProgressCallbackDelegate must be set: it is called without a
    /// null check, and any exception here ends the run through the error handler.
    /// </summary>
    void RunCubeMapper(MediaCameraMode CameraMode, bool ForceCameraMode = false)
    {
        ProgressCallbackDelegate(0.0f);

        using (MagickImage image = new MagickImage(MediafilePath))
        {
            if (image != null)
            {
                _previewImageString = String.Empty;
                _sourceImageWidth = (int)image.Width;
                _sourceImageHeight = (int)image.Height;

                // Auto-Detection of side-by-side or top-bottom panoramas
                if (!ForceCameraMode)
                {
                    // Height over width near 1 (0.9 to 1.1) suggests two 2:1 panoramas stacked,
                    // 0.15 to 0.35 two placed side by side. For 8192 by 2048 the ratio is 0.25,
                    // giving halves of 4096 by 2048.
                    var ratio = ((float)_sourceImageHeight) / ((float)_sourceImageWidth);
                    var halfWidth = _sourceImageWidth;
                    var halfHeight = _sourceImageHeight;
                    bool isSideBySide = false;
                    bool isTopBottom = false;

                    if (ratio > 0.9f && ratio < 1.1f)
                    {
                        halfHeight /= 2;
                        isTopBottom = true;
                    }
                    else if (ratio > 0.15f && ratio < 0.35f)
                    {
                        halfWidth /= 2;
                        isSideBySide = true;
                    }

                    if (isSideBySide || isTopBottom)
                    {
                        var halves = image.CropToTiles((uint)halfWidth, (uint)halfHeight);
                        var imageList = new List<IMagickImage>();
                        foreach (var half in halves)
                        {
                            imageList.Add(half);
                        }

                        // The stereo mode is taken only when Compare's result for the two halves
                        // exceeds 0.5; otherwise the CameraMode passed in stays.
                        var delta = imageList[0].Compare(imageList[1], ErrorMetric.Undefined);
                        if (delta > 0.5)
                        {
                            if (isTopBottom)
                            {
                                CameraMode = MediaCameraMode.TopBottom;
                            }
                            else if (isSideBySide)
                            {
                                CameraMode = MediaCameraMode.SideBySide;
                            }
                        }
                    }
                }

                // With ForceCameraMode the passed mode is used as is. Halving the tile size here
                // makes CropToTiles below yield one tile per eye.
                switch (CameraMode)
                {
                    case MediaCameraMode.Mono:
                        _isStereoscopic = false;
                        break;
                    case MediaCameraMode.SideBySide:
                        _sourceImageWidth = _sourceImageWidth / 2;
                        _isStereoscopic = true;
                        break;
                    case MediaCameraMode.TopBottom:
                        _sourceImageHeight = _sourceImageHeight / 2;
                        _isStereoscopic = true;
                        break;
                }

                // Mono gives a single tile; in stereo the first tile yielded is mapped as the left
                // eye because _actualSubPano is still 0.
                var eyeTiles = image.CropToTiles((uint)_sourceImageWidth, (uint)_sourceImageHeight);

                bool previewGenerated = false;
                bool faceWriteFailed = false;
                foreach (var imageTile in eyeTiles)
                {
                    // Only the first tile feeds the preview; the clone keeps the resize from
                    // touching the tile that is mapped.
                    if(!previewGenerated)
                    {
                        using (IMagickImage clone = imageTile.Clone())
                        {
                            clone.Resize((uint)_previewWidth, (uint)_previewHeight);
                            _previewImageString = clone.ToBase64(MagickFormat.Jpeg);
                            previewGenerated = true;
                            if(PreviewGeneratedAction != null)
                            {
                                PreviewGeneratedAction();
                            }
                        }
                    }

                    using (IPixelCollection<byte> pixelCollection = imageTile.GetPixels())
                    {
                        // Blocks until Update, on the main thread, builds CubeMapperData, so the
                        // component's Update must be running; the channel count is stored first
                        // for Update to use. A CubeMapperData left from an earlier run is reused
                        // as is.
                        while (_cubeMapperData == null)
                        {
                            _channels = (int)pixelCollection.Channels;
                            _isInitiatingCubeMapperData = true;
                            Thread.Sleep(100);
                        }
                        // Tiles wider than 8192 pixels allow two face workers at a time instead of
                        // four.
                        int workerCount = 4;
                        if (imageTile.Width > 8192)
                        {
                            workerCount = 2;
                        }

                        List<BackgroundWorker> workerList = new List<BackgroundWorker>();
                        // The six face workers of this tile read the same buffer concurrently and
                        // do not write it.
                        using (PictureData inputData = new PictureData((int)imageTile.Width, (int)imageTile.Height, (int)pixelCollection.Channels, pixelCollection.GetValues()))
                        {
                            // foreach gives each pass its own actualFace and worker, so each pair
                            // of handlers sees its own face.
                            foreach (eFace actualFace in Enum.GetValues(typeof(eFace)))
                            {
                                BackgroundWorker worker = new BackgroundWorker();

                                worker.DoWork += new DoWorkEventHandler(
                                        delegate (object o, DoWorkEventArgs args)
                                        {
                                            CalculateCubeFace(inputData, actualFace);
                                        }
                                    );
                                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                                        delegate (object o, RunWorkerCompletedEventArgs args)
                                        {
                                            // RunWorkerCompleted runs on a pool thread. It saves the
                                            // face to a unique file name, releases the raw face data
                                            // and then leaves the list that the loop below waits on.
                                            var guid = Guid.NewGuid();
                                            // A fresh GUID per face keeps file names from
                                            // colliding across faces, eyes and runs.
                                            string filename = _cachePath + "/Temp/" + guid + ".jpg";
                                            PictureData imagePictureData = null;
                                            if (_isStereoscopic)
                                            {
                                                if (_actualSubPano == 0)
                                                {
                                                    CubemapperData.SetLeftImagePath(actualFace, filename);
                                                    imagePictureData = CubemapperData.GetLeftCubemapRawData(actualFace);
                                                }
                                                else
                                                {
                                                    CubemapperData.SetRightImagePath(actualFace, filename);
                                                    imagePictureData = CubemapperData.GetRightCubemapRawData(actualFace);
                                                }
                                            }
                                            else
                                            {
                                                CubemapperData.SetImagePath(actualFace, filename);
                                                imagePictureData = CubemapperData.GetCubemapRawData(actualFace);
                                            }

                                            var settings = new MagickReadSettings();
                                            // A channel count under 4 is read as RGB, otherwise as
                                            // RGBA, over Width by Height pixels.
                                            settings.Format = imagePictureData.Channels < 4 ? MagickFormat.Rgb : MagickFormat.Rgba;
                                            settings.Width = (uint)imagePictureData.Width;
                                            settings.Height = (uint)imagePictureData.Height;

                                            try
                                            {
                                                using (MagickImage magic = new MagickImage(imagePictureData.Data, settings))
                                                {
                                                    magic.Write(filename);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                faceWriteFailed = true;
                                            }
                                            imagePictureData.Dispose();
                                            // The face leaves workerList only after its file
                                            // attempt and release, so the wait below covers the
                                            // writes too.
                                            lock (workerList) { workerList.Remove(worker); }
                                        }
                                    );
                                
                                // Limit the number of concurrently running workers
                                while(workerList.Count >= workerCount)
                                {
                                    Thread.Sleep(50);
                                }
                                
                                // The worker joins the list before it starts, so its completion
                                // handler always has an entry to remove; started first, a quick
                                // face could finish before being added and the wait below would
                                // never end.
                                lock (workerList) { workerList.Add(worker); }
                                worker.RunWorkerAsync(actualFace.ToString());
                                
                            }
                            // Waits until every face of this tile has been rendered, stored and
                            // saved.
                            bool isBusy = false;
                            do
                            {
                                lock (workerList) { isBusy = workerList.Count > 0; }
                                if (isBusy)
                                {
                                    Thread.Sleep(100);
                                }
                            } while (isBusy);
                            // Only now, with no face worker left, does the index move to the right
                            // eye, so CalculateCubeFace and the handlers never see it change
                            // mid-tile; the face values restart at 0 for that eye.
                            _actualSubPano++;
                            _backPercentage = 0.0f;
                            _frontPercentage = 0.0f;
                            _topPercentage = 0.0f;
                            _bottomPercentage = 0.0f;
                            _leftPercentage = 0.0f;
                            _rightPercentage = 0.0f;
                        }
                    }
                }
                // Reset so the next run starts at the left eye. _isInternalFinnished is then
                // picked up by Update. A face that could not be written ends the run with the
                // error action instead, so no path to a missing file is handed on.
                _actualSubPano = 0;
                if (faceWriteFailed)
                    throw new Exception("A cube face could not be written.");
                _isInternalFinnished = true;
            }
        }
        
        // Reached only when no face write failed, since the exception above skips it.
        ProgressCallbackDelegate(100.0f);
    }

    /// <summary>
    /// Holds an image as interleaved bytes: channel c of pixel (x, y) lies at Channels × (y × Width
    /// + x) + c.
    /// </summary>
    public class PictureData : IDisposable
    {
        public int Width;
        public int Height;
        public int Channels;
        public byte[] Data;

        public PictureData()
        {
            Width = 0;
            Height = 0;
            Channels = 0;
            Data = null;
        }
        public PictureData(int Width, int Height, int Channels, byte[] Data)
        {
            this.Width = Width;
            this.Height = Height;
            this.Channels = Channels;
            this.Data = Data;
        }
        public PictureData(int Width, int Height, int Channels)
        {
            this.Width = Width;
            this.Height = Height;
            this.Channels = Channels;
            // Zero-filled buffer; a 2048 by 2048 face with 3 channels takes 12,582,912 bytes.
            this.Data = new byte[Width * Height * Channels];
        }

        /// <summary>
        /// Only clears the fields; the array is left to the garbage collector once nothing else
        /// refers to it, and the object is unusable afterwards.
        /// </summary>
        public void Dispose()
        {
            Width = 0;
            Height = 0;
            Channels = 0;
            Data = null;
        }
    }

    /// <summary>
    /// Limits X to Min..Max; when Min exceeds Max, as for a zero-sized picture, Max is returned.
    /// </summary>
    int Clamp(int X, int Min, int Max)
    {
        return Math.Min(Max, Math.Max(X, Min));
    }

    /// <summary>
    /// Remainder that is never negative for positive N, unlike %: Mod(-1, 2π) gives 2π − 1, about
    /// 5.28.
    /// </summary>
    double Mod(double X, double N)
    {
        return (X % N + N) % N;
    }

    private delegate int ReadIndex(int x, int y);
    private delegate void CopyPixel(PictureData ReadPicture, PictureData WritePicture, double XFrom, double YFrom, int ToIndex);

    /// <summary>
    /// Copies the first three channels of the nearest source pixel, clamped to the picture; any
    /// alpha byte is set by RenderFace.
    /// </summary>
    private void CopyPixelNearest(PictureData ReadPicture, PictureData WritePicture, double XFrom, double YFrom, int ToIndex)
    {
        ReadIndex readIndex = (x, y) => 
        {
            return ReadPicture.Channels * (y * ReadPicture.Width + x);
        };
        // Math.Round rounds halves to even, so 2.5 picks column 2 and 3.5 column 4.
        var readIndexOffset = readIndex(Clamp((int)Math.Round(XFrom), 0, ReadPicture.Width - 1), Clamp((int)Math.Round(YFrom), 0, ReadPicture.Height - 1));

        for (int i = 0; i < 3; i++)
        {
            WritePicture.Data[ToIndex + i] = ReadPicture.Data[readIndexOffset + i];
        }
    }

    /// <summary>
    /// Blends the four surrounding pixels per colour channel. Columns are clamped, not wrapped, so
    /// samples near the azimuth seam use the edge column.
    /// </summary>
    private void CopyPixelBilinear(PictureData ReadPicture, PictureData WritePicture, double XFrom, double YFrom, int ToIndex)
    {
        ReadIndex readIndex = (x, y) => 
        {
            return ReadPicture.Channels * (y * ReadPicture.Width + x);
        };

        int xLower = Clamp((int)Math.Floor(XFrom), 0, ReadPicture.Width - 1);
        int xHigher = Clamp((int)Math.Ceiling(XFrom), 0, ReadPicture.Width - 1);
        // For XFrom 10.25 the neighbours are 10 and 11 with weights 0.75 and 0.25; at XFrom -0.5
        // both neighbours clamp to column 0, so the weights 1.5 and -0.5 still give that pixel.
        double xInterpolation = XFrom - xLower;

        int yLower = Clamp((int)Math.Floor(YFrom), 0, ReadPicture.Height - 1);
        int yHigher = Clamp((int)Math.Ceiling(YFrom), 0, ReadPicture.Height - 1);
        double yInterpolation = YFrom - yLower;

        int ulOffset = readIndex(xLower, yLower);
        int urOffset = readIndex(xHigher, yLower);
        int blOffset = readIndex(xLower, yHigher);
        int brOffset = readIndex(xHigher, yHigher);

        for (int i = 0; i < 3; i++)
        {
            double topY = ReadPicture.Data[ulOffset + i] * (1 - xInterpolation) + ReadPicture.Data[urOffset + i] * xInterpolation;
            double bottomY = ReadPicture.Data[blOffset + i] * (1 - xInterpolation) + ReadPicture.Data[brOffset + i] * xInterpolation;
            // Ceiling rounds every blend up, so an even mix of 100 and 101 becomes 101.
            WritePicture.Data[ToIndex + i] = (byte)Math.Ceiling(topY * (1 - yInterpolation) + bottomY * yInterpolation);
        }
    }

    private delegate double Kernel(double x);
    /// <summary>
    /// Separable filter over 2 × FilterSize taps per axis: each row of taps is summed with the
    /// horizontal weights, then the rows with the vertical weights. Weights are used without
    /// dividing by their sum, and only three channels are written.
    /// </summary>
    private void KernelResample(PictureData ReadPicture, PictureData WritePicture, double XFrom, double YFrom, int ToIndex, int FilterSize, Kernel FilterKernel)
    {
        const int ChannelCount = 3;

        ReadIndex readIndex = (x, y) =>
        {
            return ReadPicture.Channels * (y * ReadPicture.Width + x);
        };

        int maxIndex = 2 * FilterSize;
        int maxX = ReadPicture.Width - 1;
        int maxY = ReadPicture.Height - 1;
        double[] tempHorizontal = new double[maxIndex];
        double[] tempVertical = new double[maxIndex];

        int xHigher = (int)Math.Floor(XFrom);
        int yHigher = (int)Math.Floor(YFrom);

        // For FilterSize 2 and XFrom 10.3 the taps are columns 9 to 12 at distances 1.3, 0.3, -0.7
        // and -1.7; taps off the picture repeat the edge pixel.
        int startX = xHigher - FilterSize + 1;
        int startY = yHigher - FilterSize + 1;

        for(int i=0; i<maxIndex; i++)
        {
            tempHorizontal[i] = FilterKernel(XFrom - (startX + i));
            tempVertical[i] = FilterKernel(YFrom - (startY + i));
        }

        // Rows
        for (int channel = 0; channel < ChannelCount; channel++)
        {
            double valueSum = 0;
            for (int i = 0; i < maxIndex; i++)
            {
                int indexY = startY + i;
                int clampedY = Clamp(indexY, 0, maxY);
                double value = 0.0;
                // Columns
                for (int j = 0; j < maxIndex; j++)
                {
                    int readIndexOffset = readIndex(Clamp(startX + j, 0, maxX), clampedY);
                    value += ReadPicture.Data[readIndexOffset + channel] * tempHorizontal[j];
                }
                valueSum += value * tempVertical[i];
            }
            WritePicture.Data[ToIndex + channel] = (byte)Math.Round(valueSum);
        }
    }

    private delegate sOrientation Orientation(double X, double Y);

    /// <summary>
    /// Cubic convolution kernel with a = -0.5 over 4 taps per axis, 16 reads per channel.
    /// </summary>
    private void CopyPixelBicubic(PictureData ReadPicture, PictureData WritePicture, double XFrom, double YFrom, int ToIndex)
    {
        const int FilterSize = 2;
        double constant = -0.5;

        // Bicubic Spline
        Kernel Bicubic = (x) =>
        {
            x = Math.Abs(x);
            double x2 = x * x;
            double x3 = x * x * x;
            // At distance 0.5 the weight is 0.5625 and at 1.5 it is -0.0625, so a sample midway
            // between columns weights its four taps -0.0625, 0.5625, 0.5625, -0.0625, which sum to
            // 1.
            if (x <= 1)
            {
                return (constant + 2) * x3 - (constant + 3) * x2 + 1;
            }
            else if (1 < x && x < 2)
            {
                return constant * x3 - 5 * constant * x2 + 8 * constant * x - 4 * constant;
            }
            return 0;
        };

        KernelResample(ReadPicture, WritePicture, XFrom, YFrom, ToIndex, FilterSize, Bicubic);
    }

    /// <summary>
    /// Lanczos kernel with a = 5: 10 taps per axis, 100 reads per channel for each output pixel.
    /// </summary>
    private void CopyPixelLanczos(PictureData ReadPicture, PictureData WritePicture, double XFrom, double YFrom, int ToIndex)
    {
        const int FilterSize = 5;

        // Lanczos
        Kernel Lanczos = (x) =>
        {
            try
            {
                if (x == 0)
                {
                    return 1.0;
                }
                else if (-FilterSize <= x && x < FilterSize && x != 0)
                {
                    double pix = Math.PI * x;
                    // a·sin(πx)·sin(πx/a)/(πx)² for x in [-5, 5), with 1 at x = 0 where the
                    // formula would divide by zero.
                    return FilterSize * Math.Sin(pix) * Math.Sin(pix / FilterSize) / (pix * pix);
                }
            }
            catch (Exception)
            {
                return 0;
            }
            return 0;
        };

        KernelResample(ReadPicture, WritePicture, XFrom, YFrom, ToIndex, FilterSize, Lanczos);
    }

    /// <summary>
    /// Enum.GetValues lists these in value order, so face workers start as Back, Left, Front,
    /// Right, Bottom, Top.
    /// </summary>
    public enum eFace
    {
        Back, // -x
        Left, // +y
        Front, // +x
        Right, // -y
        Bottom, // -z
        Top  // +z
    }

    /// <summary>
    /// CalculateCubeFace uses Bilinear; the others are reachable through GetCopyPixelDelegate.
    /// </summary>
    public enum eInterpolation
    {
        NearestNeighbor,
        Bilinear,
        Bicubic,
        Lanczos
    }

    /// <summary>
    /// Reports one face's own progress; the handler built in Start combines all faces.
    /// </summary>
    private delegate void FaceMappingProgressCallbackDelegate(eFace Face, float MappingPercentage);

    /// <summary>
    /// Fills a square face by casting a ray through each face pixel, turning it into azimuth and
    /// inclination, and sampling the panorama there with the chosen interpolation. Throws when the
    /// face or interpolation value has no handler.
    /// </summary>
    private PictureData RenderFace(ref PictureData ReadData, eFace CubemapFace, double RotationAngle, eInterpolation Interpolation, int FromTopOffset, int MaxWidth=16384)
    {
        // Face side is a quarter of the tile width, at most MaxWidth: an 8192-wide tile gives 2048
        // by 2048 faces.
        int faceWidth = Math.Min(MaxWidth,ReadData.Width / 4);
        int faceHeight = faceWidth;
        
        Orientation GetOrientation = GetOrientationDelegate(CubemapFace);
    
        if (GetOrientation == null)
        {
            throw new Exception("No valid orientation found!");
        }

        var CopyPixel = GetCopyPixelDelegate(Interpolation);

        if (CopyPixel == null)
        {
            throw new Exception("No valid interpolation algorithm found!");
        }

        var slice = new PictureData(faceWidth, faceHeight, ReadData.Channels);

        double oldPercentage = 0;
        for (int x = 0; x < faceWidth; x++)
        {
            for (int y = 0; y < faceHeight; y++)
            {
                try
                {
                    // Face coordinates run from -1 at column 0 to just under 1 at the last column;
                    // for a side of 2048, column 1024 gives 0.
                    int toIndex = slice.Channels * (y * faceWidth + x);
                    // CopyPixel writes only three channels, so a four-channel face gets an opaque
                    // alpha byte here.
                    if (slice.Channels == 4)
                    {
                        slice.Data[toIndex + 3] = 255;
                    }
                    // Calculate corresponding cube face point
                    sOrientation orientation = GetOrientation(2.0 * ((double)x / (double)faceWidth - 0.5), 2.0 * ((double)y / (double)faceHeight - 0.5));

                    // The ray is not unit length, so Z is divided by its length before taking the
                    // arccosine.
                    double length = Math.Sqrt(orientation.X * orientation.X + orientation.Y * orientation.Y + orientation.Z * orientation.Z);
                    // Convert to azimuth and elevation (and apply rotation)
                    double azimuth = Mod(Math.Atan2(orientation.Y, orientation.X) + RotationAngle, 2 * Math.PI);
                    double incline = Math.Acos(orientation.Z / length);

                    // Source x spans the full width over azimuth 0 to 2π and y the height over
                    // inclination 0 to π, shifted half a pixel to pixel centres. The Front face
                    // centre, ray (1, 0, 0), gives azimuth 0 and inclination π/2, so x = -0.5 and
                    // y = H/2 - 0.5.
                    CopyPixel(ReadData, slice, ReadData.Width * azimuth / Math.PI / 2 - 0.5, ReadData.Height * (incline / Math.PI) - 0.5, toIndex);
                }
                catch (Exception)
                {
                    
                }
            }
            // A pixel whose sampling throws keeps its zero colour bytes. Progress after column x
            // is floor(100x / side), so the last column reports 99 for a 2048 side; column 1024
            // gives 50, halved to 25 in stereo.
            double newPercentage = Math.Floor((x * 100.0f / faceHeight));
            if(_isStereoscopic)
            {
                newPercentage = newPercentage / 2;
            }
            // Only changed values are sent, limiting calls to about one per percent.
            if (oldPercentage != newPercentage)
            {
                oldPercentage = newPercentage;
                _faceProgressCallbackDelegate((CubemapFace), Convert.ToSingle(oldPercentage));
            }
        }
        return slice;
    }

    /// <summary>
    /// Returns null for a value without a case, which RenderFace turns into an exception.
    /// </summary>
    private CopyPixel GetCopyPixelDelegate(eInterpolation Interpolation)
    {
        CopyPixel copyPixel = null;
        switch (Interpolation)
        {
            case eInterpolation.Bilinear:
            {
                copyPixel = this.CopyPixelBilinear;
            }
            break;
            case eInterpolation.Bicubic:
            {
                copyPixel = this.CopyPixelBicubic;
            }
            break;
            case eInterpolation.NearestNeighbor:
            {
                copyPixel = this.CopyPixelNearest;
            }
            break;
            case eInterpolation.Lanczos:
            {
                copyPixel = this.CopyPixelLanczos;
            }
            break;
        }
        return copyPixel;
    }

    /// <summary>
    /// Maps face coordinates (x, y) in [-1, 1) to a ray with one axis fixed at ±1; the four side
    /// faces put -y on Z, so lower rows look further down. Example: Front at (1, 0) gives (1, 1,
    /// 0), azimuth π/4.
    /// </summary>
    private static Orientation GetOrientationDelegate(eFace CubemapFace)
    {
        Orientation orientation = null;
        switch (CubemapFace)
        {
            case eFace.Back:
            {
                orientation = (x, y) =>
                    {
                        var ret = new sOrientation();
                        ret.X = -1.0;
                        ret.Y = -x;
                        ret.Z = -y;
                        return ret;
                    };
            }
            break;
            case eFace.Front:
            {
                orientation = (x, y) =>
                    {
                        var ret = new sOrientation();
                        ret.X = 1.0;
                        ret.Y = x;
                        ret.Z = -y;
                        return ret;
                    };
            }
            break;
            case eFace.Right:
            {
                orientation = (x, y) =>
                    {
                        var ret = new sOrientation();
                        ret.X = x;
                        ret.Y = -1.0;
                        ret.Z = -y;
                        return ret;
                    };
            }
            break;
            case eFace.Left:
            {
                orientation = (x, y) =>
                    {
                        var ret = new sOrientation();
                        ret.X = -x;
                        ret.Y = 1.0;
                        ret.Z = -y;
                        return ret;
                    };
            }
            break;
            case eFace.Top:
            {
                orientation = (x, y) =>
                    {
                        var ret = new sOrientation();
                        ret.X = -y;
                        ret.Y = -x;
                        ret.Z = 1.0;
                        return ret;
                    };
            }
            break;
            case eFace.Bottom:
            {
                orientation = (x, y) =>
                    {
                        var ret = new sOrientation();
                        ret.X = y;
                        ret.Y = -x;
                        ret.Z = -1.0;
                        return ret;
                    };
            }
            break;
        }
        return orientation;
    }

    /// <summary>
    /// Runs on a face worker: renders one face from the eye tile with bilinear sampling and no
    /// rotation, then stores it in the mono, left or right slot chosen by _isStereoscopic and
    /// _actualSubPano.
    /// </summary>
    void CalculateCubeFace(PictureData inputData, eFace Face)
    {
        int sourceWidth = _sourceImageWidth;
        int sourceHeight = _sourceImageHeight;

        int outFaceSize = sourceWidth / 4;
        eInterpolation interpolation = eInterpolation.Bilinear;

        int max = Math.Min(16384, outFaceSize);

        PictureData CubemapRawData = RenderFace(ref inputData, Face, 0, interpolation, max);

        if (_isStereoscopic)
        {
            if (_actualSubPano == 0)
            {
                _cubeMapperData.SetLeftCubemapRawData(Face, ref CubemapRawData);
            }
            else
            {
                _cubeMapperData.SetRightCubemapRawData(Face, ref CubemapRawData);
            }
        }
        else
        {
            _cubeMapperData.SetCubemapRawData(Face, ref CubemapRawData);
        }
    }

    void OnDestroy()
    {
        CancelCalculation();

        Cleanup();
    }

    void Awake()
    {
    }
    /// <summary>
    /// Main-thread side of the worker handshake, polled each frame.
    /// </summary>
    void Update()
    {
        if(_isInitiatingCubeMapperData)
        {
            // Uses the channel count the worker stored before raising the flag.
            _cubeMapperData = new CubeMapperData(_faceSize, _channels);
            _isInitiatingCubeMapperData = false;
        }

        if (_isInternalFinnished)
        {
            _isInternalFinnished = false;

            // FinishAction runs while IsRunning is still true, so starting a new run from it
            // raises ErrorAction instead.
            if (FinishAction != null)
            {
                FinishAction();
            }

            IsRunning = false;
        }
    }
    /// <summary>
    /// Ray direction from GetOrientationDelegate; not normalized.
    /// </summary>
    public struct sOrientation
    {
        public double X;
        public double Y;
        public double Z;
    }
}
