/*
 * Wraps one media file (picture, video, audio, VRX or VRS) and produces its metadata, preview
 * thumbnails and textures for Unity. Construction picks the type from the extension, plus a header
 * check for pictures and videos. DoInit, reached through InitIfNecessary or a ForceInit thumbnail
 * call, starts a ThreadOperation worker for pictures, videos, audio and VRX previews, while VRS
 * files are read synchronously. Workers read size, stereo layout and sphere projection and fill
 * byte-array handoff buffers; main-thread getters such as GetThumb, GetThumbSquare, GetTexture and
 * GetVideoFrame2D poll those buffers, decode them once into Texture2D objects and clear them.
 * Preview JPEGs are cached under FileManager's CachePath and reused while their write time matches
 * the source.
 */
using ImageMagick;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using UnityEngine;
using Rect = UnityEngine.Rect;
using Size = System.Drawing.Size;

/// <summary>
/// Fields written by worker threads are mostly volatile, and the private byte[] handoff properties
/// return data only once the matching operation has progressed far enough, so the main thread never
/// decodes a half-written buffer.
/// </summary>
public class VRMediaFile
{
    /// <summary>
    /// MEDIA covers pictures, videos, audio and VRS files; VRX files get their own value; UNKNOWN
    /// is left for empty or unrecognized extensions.
    /// </summary>
    public enum VRMediaFileType
    {
        UNKNOWN = 0,
        MEDIA = 1,
        VRX = 2,
    }

    //Public

    public VRMediaFile()
    {
    }

    /// <summary>
    /// Only web paths are initialized; any other string leaves every field at its default, so
    /// _exists stays false and DoInit later does nothing.
    /// </summary>
    public VRMediaFile(string Path)
    {
        if (Experience.IsWebPath(Path))
        {
            InitFromURL(Path);
        }
    }

    public VRMediaFile(FileInfo fi)
    {
        InitFromFileinfo(fi);
    }

    /// <summary>
    /// InitFromFileinfo afterwards overwrites _name and _fullPath with the Name and FullName
    /// reported by the FileInfo built from the joined path.
    /// </summary>
    public VRMediaFile(String Directory, String NewFileName)
    {
        _name = NewFileName;
        _fullPath = Directory + "//" + _name;
        InitFromFileinfo(new FileInfo(_fullPath));
    }


    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    /// <summary>
    /// Filled only by ReadMetadataFromVRX or ReadMetadataFromVRS; empty for all other types.
    /// </summary>
    public string Description
    {
        get { return _description; }
    }

    public DateTime CreationTime
    {
        get { return _creationTime; }
        set { _creationTime = value; }
    }

    public string FullPath
    {
        get { return _fullPath; }
        set { _fullPath = value; }
    }

    public TimeSpan Duration
    {
        get { return _duration; }
    }

    public VRMediaFileType Type
    {
        get { return _type; }
    }

    public MediaType MediaType
    {
        get { return _mediaType; }
    }

    public MediaCanvasMode MediaCanvasMode
    {
        get { return _mediaCanvasMode; }
    }

    public MediaCameraMode MediaCameraMode
    {
        get { return _mediaCameraMode; }
    }

    public MediaResolutionCategory MediaResolutionCategory
    {
        get { return _mediaResolutionCategory; }
    }

    /// <summary>
    /// If a texture load is still running, the main texture and its handoff buffer are left alone
    /// so the worker's result is not lost, but the split 2D texture and video frames are still
    /// released.
    /// </summary>
    public void FreeTexture()
    {
        // Load finished: clearing LoadTextureOperation as well lets the next GetTexture call start
        // a fresh load.
        if (LoadTextureOperation != null && LoadTextureOperation.IsDone)
        {
            Resources.UnloadUnusedAssets();
            UnityEngine.Object.Destroy(_texture);
            _texture = null;
            ThreadSafeTexture = null;
            LoadTextureOperation = null;
            TextureLoaded = false;
        }
        else if (LoadTextureOperation == null)
        {
            // No load was ever started, or it was already cleared: release whatever texture
            // exists.
            Resources.UnloadUnusedAssets();
            UnityEngine.Object.Destroy(_texture);
            ThreadSafeTexture = null;
            _texture = null;
            TextureLoaded = false;
        }

        // Unity's implicit bool conversion is false both for null and for destroyed objects.
        if (_texture2D)
        {
            UnityEngine.Object.Destroy(_texture2D);
            _texture2D = null;
        }

        FreeVideoFrames();
    }

    /// <summary>
    /// Frees only when no frame extraction is running, because the worker writes into _framesBuffer
    /// by index; while it runs the call does nothing.
    /// </summary>
    public void FreeVideoFrames()
    {
        if (LoadVideoFramesOperation == null || LoadVideoFramesOperation.IsDone)
        {
            Resources.UnloadUnusedAssets();
            foreach (var frame in _frames)
            {
                UnityEngine.Object.Destroy(frame);
            }

            _frames.Clear();
            _framesLoaded.Clear();
            for (int i = 0; i < _framesBuffer.Count; i++)
            {
                _framesBuffer[i] = null;
            }

            _framesBuffer.Clear();
            LoadVideoFramesOperation = null;
        }
    }

    /// <summary>
    /// Plans evenly spaced frame timestamps, builds one entry per timestamp in each per-frame list
    /// and starts LoadVideoFrames on a worker. Returns false when an extraction operation already
    /// exists, running or finished but not freed. Example: count 10, begin 0, end and _duration 100
    /// s give a step of 10 s and timestamps 0, 10, …, 90 s. count must be nonzero because it
    /// divides the span.
    /// </summary>
    public bool InitVideoFrames(int count, TimeSpan begin, TimeSpan end)
    {
        if (LoadVideoFramesOperation == null)
        {
            if (LoadVideoFramesOperation == null)
            {
                LoadVideoFramesOperation =
                    new ThreadOperation(LoadVideoFrames, IntPtr.Zero);
            }

            if (LoadVideoFramesOperation != null)
            {
                _framesLoaded.Clear();
                _frames.Clear();
                TimeSpan totalFramesSpan = end - begin;
                long framesToTicks = (totalFramesSpan.Ticks / count);

                // The loop bound is _duration, not end; the four lists grow together so a frame
                // index means the same frame in each of them.
                for (TimeSpan current = begin; current < _duration; current = new TimeSpan(current.Ticks + framesToTicks))
                {
                    _framesTimestamps.Add(current);
                    _framesLoaded.Add(false);
                    // 120x120 placeholder; GetVideoFrame2D replaces its contents once the frame's
                    // bytes arrive.
                    _frames.Add(new Texture2D(120, 120));
                    _framesBuffer.Add(null);
                }

                // Started only after the lists are filled, because the worker's callback looks up
                // _framesBuffer by frame index.
                LoadVideoFramesOperation.Start();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Main-thread accessor: for an initialized video it returns frame Index, decoding its buffered
    /// bytes on first access, otherwise a single-eye 2D texture of the picture, built from the full
    /// texture once it is loaded.
    /// </summary>
    public Texture2D GetVideoFrame2D(int Index)
    {
        //burden off the main thread
        InitIfNecessary();

        // Videos must be initialized so that _duration, Width and Height are known before frames
        // are planned.
        if (MediaType == MediaType.Video && _isInitialized)
        {
            
            // The first request schedules ten frames spread over the whole video.
            if (_frames.Count == 0)
            {
                InitVideoFrames(
                    10, 
                    new TimeSpan(0), 
                    _duration
                );
            }
            
            // An index outside the lists falls through to the picture path below.
            if (Index < _frames.Count && Index < _framesLoaded.Count && Index < _framesBuffer.Count)
            {
                // Decoded once: the buffer is cleared and the flag set, so later calls return the
                // cached texture; until the bytes arrive the placeholder is returned.
                if (!_framesLoaded[Index] && _framesBuffer[Index] != null)
                {
                    _frames[Index].Resize(Width / 2, Height / 2);
                    _frames[Index].LoadImage(_framesBuffer[Index], false);
                    _framesBuffer[Index] = null;
                    _framesLoaded[Index] = true;
                }

                return _frames[Index];
            }
        }

        // The split texture is built once and reused until FreeTexture destroys it.
        if (_texture2D != null)
        {
            return _texture2D;
        }
        else
        {
            if (TextureLoaded)
            {
                // Keeps the left half, e.g. a 4096x2048 side-by-side picture becomes 2048x2048.
                if (_mediaCameraMode == MediaCameraMode.SideBySide)
                {
                    _texture2D = new Texture2D(_texture.width / 2, _texture.height, _texture.format, false);
                    var pixels = _texture.GetPixels(0, 0, _texture.width / 2, _texture.height, 0);
                    _texture2D.SetPixels(pixels);
                    _texture2D.Apply();
                }
                else if (_mediaCameraMode == MediaCameraMode.TopBottom)
                {
                    // Unity's pixel origin is the bottom-left corner, so GetPixels from row 0
                    // copies the lower half, e.g. 2048x2048 becomes 2048x1024.
                    _texture2D = new Texture2D(_texture.width, _texture.height / 2, _texture.format, false);
                    var pixels = _texture.GetPixels(0, 0, _texture.width, _texture.height / 2, 0);
                    _texture2D.SetPixels(pixels);
                    _texture2D.Apply();
                }
                else
                {
                    // Mono pictures share the same Texture2D object, so destroying one reference
                    // destroys both.
                    _texture2D = _texture;
                }

                return _texture2D;
            }
            else
            {
                // Not loaded yet: GetTexture starts or polls the load and may hand back the
                // thumbnail meanwhile.
                return GetTexture();
            }
        }


    }

    /// <summary>
    /// Polled from the main thread for pictures: the first call starts LoadTexture on a worker,
    /// calls before it finishes return the thumbnail, and the first call after it finishes decodes
    /// the bytes into a clamped RGBA32 texture. For other media types it returns whatever _texture
    /// holds.
    /// </summary>
    public Texture2D GetTexture()
    {
        if (MediaType == MediaType.Picture && !TextureLoaded)
        {
            if (LoadTextureOperation == null)
            {
                LoadTextureOperation =
                    new ThreadOperation(LoadTexture, IntPtr.Zero);
                LoadTextureOperation.Start();
            }

            // ThreadSafeTexture stays null until the operation reports IsDone, which keeps the
            // main thread from reading a buffer still being written.
            if (ThreadSafeTexture != null && _textureWidth > 0 && _textureHeight > 0)
            {
                _texture = new Texture2D(_textureWidth, _textureHeight, TextureFormat.RGBA32, false);
                _texture.LoadImage(ThreadSafeTexture, false);
                _texture.wrapMode = TextureWrapMode.Clamp;
                // Clearing the buffer drops the encoded copy; TextureLoaded stops further polling.
                ThreadSafeTexture = null;
                TextureLoaded = true;
            }
            else
            {
                _texture = GetThumb(true);
            }
        }

        return _texture;
    }


    public bool HasThumb()
    {
        return _thumbLoaded;
    }

    /// <summary>
    /// Center-cropped square preview for pictures and videos; VRX and VRS fall back to the regular
    /// thumbnail. Without ForceInit nothing starts the background read, so the result stays null or
    /// the placeholder until some other call initializes the file.
    /// </summary>
    public Texture2D GetThumbSquare(bool ForceInit = false)
    {
        if (Type == VRMediaFileType.VRX || MediaType == MediaType.Vrs)
        {
            //VRX are prerendered
            return GetThumb(ForceInit);
        }

        if (ForceInit)
        {
            InitIfNecessary();
        }

        if ((MediaType == MediaType.Picture || MediaType == MediaType.Video))
        {
            // The handoff getter returns bytes only after _thumbLoaded is set, and the workers set
            // that flag after _thumbSquareSize, so the size used below is already valid.
            if (_thumbSquareSize > 0)
            {
                if (!_thumbSquare)
                {
                    // Placeholder that is replaced in place once the square bytes arrive.
                    _thumbSquare = new Texture2D(120, 120);
                }

                if (ThreadSafeSquarePreviewImage != null)
                {
                    _thumbSquare.Resize(_thumbSquareSize, _thumbSquareSize);
                    _thumbSquare.LoadImage(ThreadSafeSquarePreviewImage, false);
                    // Cleared so the same bytes are decoded only once.
                    ThreadSafeSquarePreviewImage = null;
                }
            }
        }

        return _thumbSquare;
    }

    /// <summary>
    /// Returns the preview thumbnail for pictures, videos, VRX and VRS; audio and unknown types get
    /// null unless _thumb was set elsewhere. VRS thumbnails are assigned directly by
    /// ReadMetadataFromVRS, so no bytes arrive here for them.
    /// </summary>
    public Texture2D GetThumb(bool ForceInit = false)
    {
        if (ForceInit)
        {
            InitIfNecessary();
        }

        if (MediaType == MediaType.Picture || Type == VRMediaFileType.VRX || MediaType == MediaType.Vrs ||
            MediaType == MediaType.Video)
        {
            if (!_thumb)
            {
                _thumb = new Texture2D(120, 120);
            }

            // Needs positive sizes as well; a VRX without embedded thumbnail data keeps the
            // 120x120 placeholder because no bytes are ever published.
            if (ThreadSafePreviewImage != null && _thumbWidth > 0 && _thumbHeight > 0)
            {
                _thumb.Resize(_thumbWidth, _thumbHeight);
                _thumb.LoadImage(ThreadSafePreviewImage, false);
                ThreadSafePreviewImage = null;
            }
        }

        return _thumb;
    }


    public string Filename
    {
        get
        {
            return Path.GetFileNameWithoutExtension(_name);
        }
    }

    public string Fileextension
    {
        get
        {
            return Path.GetExtension(_name);
        }
    }

    public string Directory
    {
        get
        {
            return Path.GetDirectoryName(_fullPath);
        }
    }

    /// <summary>
    /// Rechecks the disk on every call, independent of the _exists flag captured at construction.
    /// </summary>
    public Boolean Exists()
    {
        FileInfo fileInf = new FileInfo(_fullPath);
        return fileInf.Exists;
    }

    /// <summary>
    /// Depends on which step wrote last: the 120 placeholder from SetTypeFromExt, the single-eye
    /// source size or the cached preview size from LoadPreviewPicture, the rotation-corrected video
    /// resolution, or the downscaled size from LoadTexture.
    /// </summary>
    public int Width
    {
        get { return _textureWidth; }
    }

    public int Height
    {
        get { return _textureHeight; }
    }

    //Private

    private byte[] ThreadSafePreviewImage
    {
        // Bytes become visible only once a preview operation exists and _thumbLoaded is true; the
        // workers set that flag after writing, so the main thread never sees partial data.
        get
        {
            if (LoadPreviewOperation != null && HasThumb())
            {
                return _threadSafePreviewImage;
            }

            return null;
        }
        set { _threadSafePreviewImage = value; }
    }

    private byte[] ThreadSafeSquarePreviewImage
    {
        get
        {
            if (LoadPreviewOperation != null && HasThumb())
            {
                return _threadSafeSquarePreviewImage;
            }

            return null;
        }
        set { _threadSafeSquarePreviewImage = value; }
    }

    private byte[] ThreadSafeTexture
    {
        get
        {
            // Gated on IsDone rather than on a flag, because LoadTexture publishes its bytes
            // before returning.
            if (LoadTextureOperation != null && LoadTextureOperation.IsDone)
            {
                return _threadSafeTexture;
            }

            return null;
        }
        set { _threadSafeTexture = value; }
    }

    /// <summary>
    /// Only this class or subclasses can mark the texture as loaded.
    /// </summary>
    public bool TextureLoaded
    {
        get
        {
            return _textureLoaded;
        }

        protected set
        {
            _textureLoaded = value;
        }
    }

    private bool _textureLoaded = false;

    /// <summary>
    /// Runs on a worker and classifies projection, stereo layout and resolution from
    /// _textureWidth/_textureHeight, which must already be set, and from the XMP profile. After the
    /// first call it only sets _isInitialized, so later calls made with cropped sizes change
    /// nothing.
    /// </summary>
    private void ReadPictureMetadataThread(MagickImage image)
    {
        if (_pictureMetaDataRead == true)
        {
            _isInitialized = true;
            return;
        }
        
        _pictureMetaDataRead = true;
        
        // A 2:1 frame such as 4096x2048 is taken as an equirectangular sphere.
        if (_textureWidth == _textureHeight << 1 && _textureWidth != 0)
        {
            _mediaCanvasMode = MediaCanvasMode.Sphere;
        }
          

        var xmlp = image.GetXmpProfile();
        if (xmlp != null)
        {
            // The XMP packet is read as ASCII and searched as plain text, not parsed, so the words
            // can match anywhere in it.
            string xmltxt = Encoding.ASCII.GetString(xmlp.ToByteArray());

            if (xmltxt.Contains("equirectangular"))
            {
                _mediaCanvasMode = MediaCanvasMode.Sphere;
            }

            // The layout is set only when StereoMode appears; the left-right or top-bottom value
            // is then searched anywhere in the text.
            if (xmltxt.Contains("StereoMode"))
            {
                if (xmltxt.Contains("left-right"))
                {
                    _mediaCameraMode = MediaCameraMode.SideBySide;
                }
                else if (xmltxt.Contains("top-bottom"))
                {
                    _mediaCameraMode = MediaCameraMode.TopBottom;
                }
            }
        }
        
        // File-name markers are a fallback only when metadata gave no layout; the match is
        // case-sensitive.
        if (_mediaCameraMode == MediaCameraMode.Mono)
        {
            if (_name.Contains("_SBS"))
            {
                _mediaCameraMode = MediaCameraMode.SideBySide;
            }
            else if (_name.Contains("_TB"))
            {
                _mediaCameraMode = MediaCameraMode.TopBottom;
            }
        }
        
        // Both thresholds must hold: 3840x1920 misses UHD because 1920 < 2000 but qualifies as HD;
        // anything smaller stays at the default SD.
        if (_textureWidth >= 3000 && _textureHeight >= 2000)
        {
            _mediaResolutionCategory = MediaResolutionCategory.UHD;
        }
        else if (_textureWidth >= 1920 && _textureHeight >= 1080)
        {
            _mediaResolutionCategory = MediaResolutionCategory.HD;
        }

        // Side-by-side sphere frames are 4:1, two 2:1 eyes next to each other, e.g. 8192x2048.
        if (_mediaCameraMode == MediaCameraMode.SideBySide)
        {
            if (_textureWidth == _textureHeight << 2 && _textureWidth != 0)
            {
                _mediaCanvasMode = MediaCanvasMode.Sphere;
            }
        }
        else if (_mediaCameraMode == MediaCameraMode.TopBottom)
        {
            // Top-bottom sphere frames are square, two 2:1 eyes stacked, e.g. 4096x4096.
            if (_textureWidth == _textureHeight && _textureWidth != 0)
            {
                _mediaCanvasMode = MediaCanvasMode.Sphere;
            }
        }

        // Set last so the main thread sees the classification complete.
        _isInitialized = true;

    }

    /// <summary>
    /// Worker for pictures. Two cache names exist per source, a _360 and a _Flat variant, so a
    /// cache hit restores the sphere projection without reading the source. A cache file counts
    /// only if its LastWriteTime equals the source's; otherwise it is deleted. A miss decodes the
    /// source, crops to one eye, classifies, downscales to 120 pixels high, writes the cache and
    /// builds the square crop.
    /// </summary>
    private void LoadPreviewPicture(IntPtr param)
    {    
        FileInfo fiSource = new FileInfo(_fullPath);
        string _360pathflat = Singleton<FileManager>.Instance.CachePath + fiSource.Name + "_Flat" + ".jpg";
        string _360path360 = Singleton<FileManager>.Instance.CachePath + fiSource.Name + "_360" + ".jpg";

        FileInfo fiCache = new FileInfo(_360path360);
        // The sphere variant is checked first and wins if both exist.
        if (fiCache.Exists)
        {
            _mediaCanvasMode = MediaCanvasMode.Sphere;
        }
        else
        {
            fiCache = new FileInfo(_360pathflat);
        }

        if (fiCache.Exists)
        {
            // Exact equality; the source's write time is stamped onto the cache file when it is
            // written.
            if (fiCache.LastWriteTime == fiSource.LastWriteTime)
            {
                // The access time is refreshed on every cache hit.
                fiCache.LastAccessTime = System.DateTime.Now;

                MagickImage previewImage = new MagickImage(fiCache.FullName);

                ReadPictureMetadataThread(previewImage);
                _thumbWidth = (int)previewImage.Width;
                _thumbHeight = (int)previewImage.Height;
                // On a cache hit the texture size becomes the preview size, not the source size.
                _textureWidth = _thumbWidth;
                _textureHeight = _thumbHeight;
                ThreadSafePreviewImage = previewImage.ToByteArray();
                float minSize = Math.Min(previewImage.Width, previewImage.Height);
                _thumbSquareSize = (int) minSize;
                // Center crop to the shorter side, e.g. 240x120 gives a 120 square taken from x
                // 60, y 0.
                previewImage.Crop(new MagickGeometry((int) (previewImage.Width - minSize) / 2,
                    (int) (previewImage.Height - minSize) / 2, (uint) minSize, (uint) minSize));
                ThreadSafeSquarePreviewImage = previewImage.ToByteArray();
                _thumbLoaded = true;

                return;
            }
            else
            {
                fiCache.Delete();
            }
        }
        
        // Full decode of the source on the worker thread.
        MagickImage sourceImage = new MagickImage(_fullPath);
        // JPEG output is what ToByteArray and the cache file receive.
        sourceImage.Format = MagickFormat.Jpg;
        _textureWidth = (int)sourceImage.Width;
        _textureHeight = (int)sourceImage.Height;

        ReadPictureMetadataThread(sourceImage);

        if (_mediaCameraMode == MediaCameraMode.TopBottom)
        {
            // ImageMagick measures from the top-left corner, so this keeps the top half; the
            // second ReadPictureMetadataThread call below only sets _isInitialized.
            sourceImage.Crop(new MagickGeometry(0, 0, sourceImage.Width, (sourceImage.Height / 2)));
            _textureWidth = (int)sourceImage.Width;
            _textureHeight = (int)sourceImage.Height;
            ReadPictureMetadataThread(sourceImage);
        }
        else if (_mediaCameraMode == MediaCameraMode.SideBySide)
        {
            sourceImage.Crop(new MagickGeometry(0, 0, (sourceImage.Width / 2), sourceImage.Height));
            _textureWidth = (int)sourceImage.Width;
            _textureHeight = (int)sourceImage.Height;
            ReadPictureMetadataThread(sourceImage);
        }

        // The cache name is chosen after classification so that it records the projection.
        if (_mediaCanvasMode == MediaCanvasMode.Sphere)
        {
            fiCache = new FileInfo(_360path360);
        }
        else
        {
            fiCache = new FileInfo(_360pathflat);
        }
        
        // downscale image a bit
        float aspect = (float) _textureWidth / (float) _textureHeight;
        // The height is fixed at 120 and the width follows the aspect, e.g. 4096x2048 becomes
        // 240x120.
        float destHeight = 120;
        float destWidth = (aspect * destHeight);
        _thumbWidth = (int) destWidth;
        _thumbHeight = (int) destHeight;
        sourceImage.Resize((uint) destWidth, (uint) destHeight);
        
        // Published before the cache write, but the getters wait for _thumbLoaded.
        ThreadSafePreviewImage = sourceImage.ToByteArray();

        if (!fiCache.Directory.Exists)
        {
            fiCache.Directory.Create();
        }

        // Written in the image's JPEG format; the cache directory is created first if missing.
        sourceImage.Write(fiCache);
        // Stamping the source's write time is what makes the equality test succeed on later runs.
        fiCache.LastWriteTime = fiSource.LastWriteTime;
        fiCache.LastAccessTime = System.DateTime.Now;
        
        // now create square thumb preview image with cropping
        float squareSize = Math.Min(destHeight, destWidth);
        // e.g. 240x120 gives a 120 square, offset 60 pixels horizontally.
        _thumbSquareSize = (int) squareSize;
        sourceImage.Crop(new MagickGeometry((int) ((destWidth - squareSize) / 2), (int) ((destHeight - squareSize) / 2), (uint) squareSize, (uint) squareSize));
        ThreadSafeSquarePreviewImage = sourceImage.ToByteArray();

        // Set last so the getters only release complete buffers.
        _thumbLoaded = true;
    }

    /// <summary>
    /// Worker for audio that reads only the duration. The finally block marks the file initialized
    /// and loaded even when opening fails, so callers stop waiting, while any exception still
    /// leaves the method.
    /// </summary>
    private void LoadPreviewAudio(IntPtr param)
    {
        try
        {
            // Every GetBlockedVideoImageTools call is paired with FreeBlockedVideoImageTools in
            // finally.
            VideoImageTools vit = VideoImageTools.GetBlockedVideoImageTools();
            vit.OpenFile(_fullPath);
            VideoImageTools.sVideoInfo videoInfo = vit.GetVideoInfo();
            _duration = videoInfo.Duration;
        }
        finally
        {
            VideoImageTools.FreeBlockedVideoImageTools();
            _isInitialized = true;
            _thumbLoaded = true;
        }
    }

    /// <summary>
    /// Worker for videos: reads stream metadata for rotation, stereo layout and projection, swaps
    /// the dimensions for quarter turns and classifies the frame, then either reuses the cached
    /// JPEG or extracts one frame synchronously through VideoExtractionCallback.
    /// </summary>
    private void LoadPreviewVideo(IntPtr param)
    {
        try
        {
            VideoImageTools vit = VideoImageTools.GetBlockedVideoImageTools();
            vit.OpenFile(_fullPath);
            VideoImageTools.sVideoInfo videoInfo = vit.GetVideoInfo();

            foreach (FFmpeg.FFmpegStreamInfo streamInfo in videoInfo.Streams)
            {
                if (streamInfo.StreamType == FFmpeg.FFmpegStreamInfo.sStreamType.eVideo)
                {
                    // Keys and values are compared in lower case; a rotation value that fails to
                    // parse sets _rotation to 0.
                    foreach (string key in streamInfo.MetaData.Keys)
                    {
                        string lkey = key.ToLower();
                        string lvalue = streamInfo.MetaData[key].ToLower();
                        
                        if (lkey.Contains("rotate") || lkey.Contains("rotation"))
                        {
                            Int32.TryParse(streamInfo.MetaData[key], out _rotation);
                        }
                        else if (lkey.Contains("stereomode"))
                        {
                            if (lvalue.Contains("left-right"))
                            {
                                _mediaCameraMode = MediaCameraMode.SideBySide;
                            }
                            else if (lvalue.Contains("top-bottom"))
                            {
                                _mediaCameraMode = MediaCameraMode.TopBottom;
                            }
                        }
                        else if (lvalue.Contains("equirectangular"))
                        {
                            // Any other key whose value mentions equirectangular marks a sphere.
                            _mediaCanvasMode = MediaCanvasMode.Sphere;
                        }
                    }
                }
            }
            
            // Quarter turns swap the axes, e.g. a 1920x1080 stream with rotation 90 yields width
            // 1080 and height 1920.
            if (_rotation == 90 || _rotation == -90 || _rotation == 270 || _rotation == -270)
            {
                _textureHeight = videoInfo.VideoResolution.Width;
                _textureWidth = videoInfo.VideoResolution.Height;
            }
            else
            {
                _textureHeight = videoInfo.VideoResolution.Height;
                _textureWidth = videoInfo.VideoResolution.Width;
            }

            // 2:1 frames such as 3840x1920 are taken as spheres.
            if (_textureWidth == _textureHeight << 1 && _textureWidth != 0)
            {
                _mediaCanvasMode = MediaCanvasMode.Sphere;
            }


            // Same thresholds as pictures: width at least 3000 and height at least 2000 for UHD,
            // 1920x1080 for HD.
            if (_textureWidth >= 3000 && _textureHeight >= 2000)
            {
                _mediaResolutionCategory = MediaResolutionCategory.UHD;
            }
            else if (_textureWidth >= 1920 && _textureHeight >= 1080)
            {
                _mediaResolutionCategory = MediaResolutionCategory.HD;
            }

            _duration = videoInfo.Duration;

            // Name markers are used only if stream metadata gave no stereo layout.
            if (_mediaCameraMode == MediaCameraMode.Mono)
            {
                if (_name.Contains("_SBS"))
                {
                    _mediaCameraMode = MediaCameraMode.SideBySide;
                }
                else if (_name.Contains("_TB"))
                {
                    _mediaCameraMode = MediaCameraMode.TopBottom;
                }
            }

            // Further sphere detection runs only while the canvas is still Flat: an exact
            // container metadata value first, then the stereo aspect rules, and for mono videos a
            // "360" in the name.
            if (_mediaCanvasMode == MediaCanvasMode.Flat)
            {
                if (videoInfo.Metadata.ContainsValue("equirectangular"))
                {
                    _mediaCanvasMode = MediaCanvasMode.Sphere;
                }
                else
                {
                    if (_mediaCameraMode != MediaCameraMode.Mono)
                    {
                        // Uses the full frame, 4:1 for side-by-side and square for top-bottom.
                        if (_textureWidth == _textureHeight << 2 && _mediaCameraMode == MediaCameraMode.SideBySide)
                        {
                            _mediaCanvasMode = MediaCanvasMode.Sphere;
                        }
                        else if (_textureWidth == _textureHeight && _mediaCameraMode == MediaCameraMode.TopBottom)
                        {
                            _mediaCanvasMode = MediaCanvasMode.Sphere;
                        }
                    }
                    else
                    {
                        if (_name.Contains("360"))
                        {
                            _mediaCanvasMode = MediaCanvasMode.Sphere;
                        }
                    }
                }
            }

            // Set before the thumbnail work so that metadata is usable while the frame is still
            // being extracted.
            _isInitialized = true;

            FileInfo fiSource = new FileInfo(_fullPath);
            // Videos use one cache name without a projection suffix, the same name
            // VideoExtractionCallback writes.
            string _360path = Singleton<FileManager>.Instance.CachePath + fiSource.Name + ".jpg";

            FileInfo fiCache = new FileInfo(_360path);
            if (fiCache.Exists)
            {
                if (fiCache.LastWriteTime == fiSource.LastWriteTime)
                {
                    fiCache.LastAccessTime = System.DateTime.Now;

                    MagickImage previewImage = new MagickImage(fiCache.FullName);
                    // Unlike the picture path, the texture size is not overwritten from the cached
                    // image.
                    _thumbWidth = (int)previewImage.Width;
                    _thumbHeight = (int)previewImage.Height;
                    ThreadSafePreviewImage = previewImage.ToByteArray();
                    float minSize = Math.Min(previewImage.Width, previewImage.Height);
                    _thumbSquareSize = (int) minSize;
                    previewImage.Crop(new MagickGeometry((int) (previewImage.Width - minSize) / 2,
                        (int) (previewImage.Height - minSize) / 2, (uint) minSize, (uint) minSize));
                    ThreadSafeSquarePreviewImage = previewImage.ToByteArray();

                    _thumbLoaded = true;

                    return;
                }
                else
                {
                    fiCache.Delete();
                }
            }

            // Without a known size no frame is extracted and the thumbnail stays unloaded.
            if (_textureHeight > 0 && _textureWidth > 0)
            {
                float aspect = (float) _textureWidth / (float) _textureHeight;
                // Height is capped at 320, e.g. 3840x1920 gives 640x320, and 640x360 gives about
                // 568x320 after truncation.
                float destHeight = Mathf.Min(_textureHeight, 320);
                float destWidth = (aspect * destHeight);

                // Clamping to the duration lets short clips still yield a frame, e.g. a 6-second
                // clip uses 6 s.
                if (_defaultFrameTimespan > _duration)
                {
                    _defaultFrameTimespan = _duration;
                }

                // Synchronous: the callback runs before finally releases the tools.
                vit.ExtractPictureFromVideoSync(_defaultFrameTimespan, (int) destWidth, (int) destHeight, false,
                    VideoExtractionCallback);
            }
            else
            {
                _isInitialized = true;
            }
        }
        finally
        {
            VideoImageTools.FreeBlockedVideoImageTools();
        }
    }


    /// <summary>
    /// Per-frame callback for LoadVideoFrames: count is the frame index into _framesBuffer. The raw
    /// BGRA pixels become a JPEG cropped to one eye for GetVideoFrame2D to decode. It returns false
    /// after storing a frame and true for an index past the buffer.
    /// </summary>
    public bool VideoMultiFramesExtractionCallback(int count, TimeSpan pos, byte[] bmp,
        FFmpeg.FFmpegUtils.sPictureProperties pictureProperties)
    {
        if (count < _framesBuffer.Count)
        {
            // Raw pixel data has no header, so width, height, pixel format and color type must be
            // given explicitly.
            MagickReadSettings settings = new MagickReadSettings();
            settings.Width = (uint)pictureProperties.Width;
            settings.Height = (uint)pictureProperties.Height;
            settings.Format = MagickFormat.Bgra;
            settings.ColorType = ColorType.TrueColorAlpha;
            MagickImage image = new MagickImage(bmp, settings);
            image.Format = MagickFormat.Jpg;

            if (_mediaCameraMode == MediaCameraMode.TopBottom)
            {
                // Crops use the callback's dimensions and keep the top or left half.
                image.Crop(new MagickGeometry(0, 0, (uint)pictureProperties.Width, (uint)(pictureProperties.Height / 2)));
            }
            else if (_mediaCameraMode == MediaCameraMode.SideBySide)
            {
                image.Crop(new MagickGeometry(0, 0, (uint)(pictureProperties.Width / 2), (uint)pictureProperties.Height));
            }

            _framesBuffer[count] = image.ToByteArray();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Single-frame callback for LoadPreviewVideo: decodes the raw frame, crops to one eye,
    /// publishes the preview, writes the cache JPEG stamped with the source's write time, then
    /// builds the square crop and marks the thumbnail loaded. It always returns true.
    /// </summary>
    public bool VideoExtractionCallback(int count, TimeSpan pos, byte[] bmp,
        FFmpeg.FFmpegUtils.sPictureProperties pictureProperties)
    {
        FileInfo fiSource = new FileInfo(_fullPath);

        MagickReadSettings settings = null;

        try
        {
            settings = new MagickReadSettings();
            settings.Width = (uint)pictureProperties.Width;
            settings.Height = (uint)pictureProperties.Height;
            settings.Format = MagickFormat.Bgra;
            settings.ColorType = ColorType.TrueColorAlpha;
        }
        catch (Exception)
        {
        }

        MagickImage image = null;

        try
        {
            image = new MagickImage(bmp, settings);
            image.Format = MagickFormat.Jpg;
        }
        catch (Exception)
        {
        }

        if (_mediaCameraMode == MediaCameraMode.TopBottom)
        {
            image.Crop(new MagickGeometry(0, 0, (uint)pictureProperties.Width, (uint)(pictureProperties.Height / 2)));
        }
        else if (_mediaCameraMode == MediaCameraMode.SideBySide)
        {
            image.Crop(new MagickGeometry(0, 0, (uint)(pictureProperties.Width / 2), (uint)pictureProperties.Height));
        }

        ThreadSafePreviewImage = image.ToByteArray();

        // Same cache name that LoadPreviewVideo checks on later runs.
        string filename360 = Singleton<FileManager>.Instance.CachePath + fiSource.Name + ".jpg";

        FileInfo fiThumb = new FileInfo(filename360);
        _thumbHeight = (int)image.Height;
        _thumbWidth = (int)image.Width;
        image.Write(fiThumb);
        // Matching write times make this file a cache hit next time.
        fiThumb.LastWriteTime = fiSource.LastWriteTime;
        fiThumb.LastAccessTime = System.DateTime.Now;

        // now create square thumb preview image with cropping
        float minSize = Math.Min(image.Width, image.Height);
        // e.g. a 640x320 frame gives a 320 square from x 160.
        _thumbSquareSize = (int) minSize;
        image.Crop(new MagickGeometry((int) ((image.Width - minSize) / 2), (int) ((image.Height - minSize) / 2),
            (uint) minSize, (uint) minSize));
        ThreadSafeSquarePreviewImage = image.ToByteArray();
        // Set last, after both buffers are published.
        _thumbLoaded = true;

        return true;
    }

    /// <summary>
    /// Worker for VRX files: copies the embedded thumbnail only when data and both sizes are
    /// present. _thumbLoaded is set regardless, so a missing thumbnail leaves GetThumb on its
    /// placeholder.
    /// </summary>
    private void LoadPreviewVRX(IntPtr param)
    {
        IMetaData md = ExperienceSerializer.GetMetadata(_fullPath);

        if (md != null)
        {
            byte[] imgdata = md.ThumbnailData;
            int sizeW = md.ThumbnailWidth;
            int sizeH = md.ThumbnailHeight;

            if (imgdata != null && sizeW > 0 && sizeH > 0)
            {
                _thumbWidth = sizeW;
                _thumbHeight = sizeH;
                ThreadSafePreviewImage = imgdata;
            }
        }

        _thumbLoaded = true;
    }


    /// <summary>
    /// Worker behind GetTexture: decodes the full picture and shrinks it when either side exceeds
    /// FileManager's MaxTextureSize, fixing the longer side to that limit, e.g. 8192x4096 with a
    /// limit of 4096 takes the width branch.
    /// </summary>
    private void LoadTexture(IntPtr param)
    {
        MagickImage image = new MagickImage(_fullPath);

        int maxTextureSize = Singleton<FileManager>.Instance.MaxTextureSize;

        if (image.Width > maxTextureSize || image.Height > maxTextureSize)
        {
            Percentage p;

            if (image.Width > image.Height)
            {
                p = new Percentage(((float) maxTextureSize / (float) image.Width) * 100);
                image.Resize((uint)maxTextureSize, (uint) (p.ToDouble() * image.Height));
            }
            else
            {
                p = new Percentage(((float) maxTextureSize / (float) image.Height) * 100);
                image.Resize((uint) (p.ToDouble() * image.Width), (uint)maxTextureSize);
            }
        }

        // The decoded size replaces earlier values; GetTexture uses it to create the texture and
        // Width/Height report it.
        _textureWidth = (int)image.Width;
        _textureHeight = (int)image.Height;

        // If the preview already classified the picture, this only sets _isInitialized.
        ReadPictureMetadataThread(image);
        
        // Published before returning; the getter releases it only once the operation reports
        // IsDone.
        ThreadSafeTexture = image.ToByteArray();
        image.Dispose();
    }

    /// <summary>
    /// Worker started by InitVideoFrames; extracts every planned timestamp at the current Width and
    /// Height and skips extraction when the size is unknown.
    /// </summary>
    private void LoadVideoFrames(IntPtr param)
    {
        try
        {
            VideoImageTools vit = VideoImageTools.GetBlockedVideoImageTools();
            vit.OpenFile(_fullPath);
            if (Width > 0 && Height > 0)
            {
                vit.ExtractPicturesFromVideoSync(_framesTimestamps, Width, Height, false, VideoMultiFramesExtractionCallback);
            }
        }
        finally
        {
            VideoImageTools.FreeBlockedVideoImageTools();
        }
    }

    private ThreadOperation LoadVideoFramesOperation;
    /// <summary>
    /// Timestamps passed to the extractor; the three lists below are indexed in parallel with the
    /// extractor's frame count.
    /// </summary>
    private List<TimeSpan> _framesTimestamps = new List<TimeSpan>();
    private List<bool> _framesLoaded = new List<bool>();
    private List<byte[]> _framesBuffer = new List<byte[]>();
    private List<Texture2D> _frames = new List<Texture2D>();

    //members
    private string _name = string.Empty;

    private string _fullPath = string.Empty;
    private string _description = string.Empty;
    /// <summary>
    /// Shared between workers and the main thread; the handoff getters use it as the publish
    /// signal.
    /// </summary>
    private volatile bool _thumbLoaded;
    private VRMediaFileType _type = VRMediaFileType.UNKNOWN;
    private MediaType _mediaType = MediaType.None;
    private MediaCanvasMode _mediaCanvasMode = MediaCanvasMode.Flat;
    private MediaCameraMode _mediaCameraMode = MediaCameraMode.Mono;
    private MediaResolutionCategory _mediaResolutionCategory = MediaResolutionCategory.SD;
    private bool _exists;
    private DateTime _creationTime;
    private TimeSpan _duration = new TimeSpan(0);
    /// <summary>
    /// Preview frames are taken 10 seconds in, clamped to the duration.
    /// </summary>
    private TimeSpan _defaultFrameTimespan = new TimeSpan(0, 0, 10);
    private byte[] _threadSafePreviewImage;
    private byte[] _threadSafeSquarePreviewImage;
    private byte[] _threadSafeTexture;
    private ThreadOperation LoadPreviewOperation;
    private ThreadOperation LoadTextureOperation;

    private Texture2D _thumb;
    private Texture2D _thumbSquare;
    private Texture2D _texture;
    private Texture2D _texture2D;
    /// <summary>
    /// Written by workers and read on the main thread.
    /// </summary>
    private volatile int _textureWidth = 0;
    private volatile int _textureHeight = 0;
    private volatile int _thumbWidth = 0;
    private volatile int _thumbHeight = 0;
    private volatile int _thumbSquareSize = 0;
    /// <summary>
    /// Degrees parsed from stream metadata; only quarter turns change the reported size.
    /// </summary>
    private Int32 _rotation = 0;

    private volatile bool _pictureMetaDataRead;
    private volatile bool _isInitialized = false;
    private volatile bool _initStarted = false;
    private object _lockHandle = new object();

    //constants
    private const string _pictureExtensions = ".jpg#.jpeg#.png";

    /// <summary>
    /// SetTypeFromExt tests these '#'-joined lists with Contains, so an extension that is a
    /// substring of an entry, such as ".mp", also matches.
    /// </summary>
    private const string _videoExtensions = ".mp4#.mpeg4";
    private const string _audioExtensions = ".mp3";
    private const string _vrxExtensions = ".vrx";
    private const string _vrsExtensions = ".vrs";

    public bool IsInitialized()
    {
        return _isInitialized;
    }

    public bool InitStarted()
    {
        return _initStarted;
    }

    /// <summary>
    /// _initStarted is set at the start of DoInit, so this path starts the work at most once per
    /// object.
    /// </summary>
    public void InitIfNecessary()
    {
        if (!IsInitialized() && !InitStarted())
        {
            DoInit();
        }
    }

    //Methods

    public void DoInit()
    {
        // Set first so repeated InitIfNecessary calls don't start a second worker; if _exists is
        // false nothing else happens and _isInitialized stays false.
        _initStarted = true;

        if (_exists)
        {
            if (_mediaType == MediaType.Picture)
            {
                ReadMetadataFromPicture();
            }
            else if (_mediaType == MediaType.Video)
            {
                ReadMetadataFromVideo();
            }
            else if (_type == VRMediaFileType.VRX)
            {
                ReadMetadataFromVRX();
            }
            else if (_mediaType == MediaType.Vrs)
            {
                ReadMetadataFromVRS();
            }
            else if (_mediaType == MediaType.Audio)
            {
                ReadMetadataFromAudio();
            }
            else
            {
                // Unknown types have nothing to read and are finished immediately.
                _isInitialized = true;
                _thumbLoaded = true;
            }
        }
    }

    /// <summary>
    /// URLs are marked as existing without any check; the header checks in SetTypeFromExt pass
    /// because they return true when no local file exists.
    /// </summary>
    private void InitFromURL(String url)
    {
        if (url != null)
        {
            _fullPath = url;
            _name = Path.GetFileName(url);
            SetTypeFromExt(Path.GetExtension(url));
            _exists = true;
            _creationTime = DateTime.Now;
        }
    }

    /// <summary>
    /// _fullPath must be assigned before SetTypeFromExt, since the header checks open that path.
    /// </summary>
    private void InitFromFileinfo(FileInfo fi)
    {
        if (fi != null)
        {
            _fullPath = fi.FullName;
            _name = fi.Name;
            SetTypeFromExt(fi.Extension);
            _exists = fi.Exists;
            _creationTime = fi.CreationTime;
        }
    }

    private void ReadMetadataFromPicture()
    {
        LoadPreviewOperation = new ThreadOperation(LoadPreviewPicture, IntPtr.Zero);
        LoadPreviewOperation.Start();
    }

    private void ReadMetadataFromVideo()
    {
        LoadPreviewOperation = new ThreadOperation(LoadPreviewVideo, IntPtr.Zero);
        LoadPreviewOperation.Start();
    }

    private void ReadMetadataFromAudio()
    {
        LoadPreviewOperation = new ThreadOperation(LoadPreviewAudio, IntPtr.Zero);
        LoadPreviewOperation.Start();
    }
    /// <summary>
    /// Description and creation time are read synchronously on the calling thread; zero ticks means
    /// no creation time, so the file's own time is kept.
    /// </summary>
    private void ReadMetadataFromVRX()
    {
        IMetaData md = ExperienceSerializer.GetMetadata(_fullPath);

        if (md != null)
        {
            _description = md.Description;

            if (md.CreationTime.Ticks != 0)
            {
                _creationTime = md.CreationTime;
            }
        }

        _isInitialized = true;

        // load preview async
        LoadPreviewOperation = new ThreadOperation(LoadPreviewVRX, IntPtr.Zero);
        LoadPreviewOperation.Start();
    }

    /// <summary>
    /// Fully synchronous: the name is replaced by the one stored in the VRS and the preview texture
    /// is assigned directly, without a byte handoff.
    /// </summary>
    private void ReadMetadataFromVRS()
    {
        VRS vrs = VRSLoader.LoadVRS(_fullPath);
        _name = vrs.Name;
        _description = vrs.Description;

        _thumbHeight = 100;
        _thumbWidth = 100;
        _thumb = vrs.PreviewImage;
        _thumbLoaded = true;
        _isInitialized = true;
    }

    //helper Methods

    public void SetTypeFromExt(string ext)
    {
        // Reset first, so an empty or unknown extension leaves camera and canvas modes at None
        // rather than Mono and Flat.
        _type = VRMediaFileType.UNKNOWN;
        _mediaType = MediaType.None;
        _mediaCameraMode = MediaCameraMode.None;
        _mediaCanvasMode = MediaCanvasMode.None;

        if (string.IsNullOrEmpty(ext))
        {
            return;
        }

        // iOS capitalizes
        ext = ext.ToLower();

        // Only pictures and videos are checked against the file header; a failed check falls
        // through to the later extension tests.
        if (_pictureExtensions.Contains(ext) && VerifyPngOrJpg())
        {
            _type = VRMediaFileType.MEDIA;
            _mediaType = MediaType.Picture;
            _mediaCameraMode = MediaCameraMode.Mono;
            _mediaCanvasMode = MediaCanvasMode.Flat; // early guess
            // 120-pixel placeholders until a worker reads the real size.
            _thumbWidth = 120;
            _thumbHeight = 120;
            _textureWidth = _thumbWidth;
            _textureHeight = _thumbHeight;
        }
        else if (_videoExtensions.Contains(ext) && VerifyMp4())
        {
            _type = VRMediaFileType.MEDIA;
            _mediaType = MediaType.Video;
            _mediaCameraMode = MediaCameraMode.Mono;
            _mediaCanvasMode = MediaCanvasMode.Flat; // early guess
            _thumbWidth = 120;
            _thumbHeight = 120;
            _textureWidth = _thumbWidth;
            _textureHeight = _thumbHeight;
        }
        else if (_audioExtensions.Contains(ext))
        {
            // Audio gets no placeholder sizes, so GetThumb never builds a texture for it.
            _type = VRMediaFileType.MEDIA;
            _mediaType = MediaType.Audio;
            _mediaCameraMode = MediaCameraMode.None;
            _mediaCanvasMode = MediaCanvasMode.None;
        }
        else if (_vrxExtensions.Contains(ext))
        {
            _type = VRMediaFileType.VRX;
            _mediaType = MediaType.None;
            _mediaCameraMode = MediaCameraMode.None;
            _mediaCanvasMode = MediaCanvasMode.None;
            _thumbWidth = 120;
            _thumbHeight = 120;
            _textureWidth = _thumbWidth;
            _textureHeight = _thumbHeight;
        }
        else if (_vrsExtensions.Contains(ext))
        {
            _type = VRMediaFileType.MEDIA;
            _mediaType = MediaType.Vrs;
            _mediaCameraMode = MediaCameraMode.None;
            _mediaCanvasMode = MediaCanvasMode.None;
            _thumbWidth = 100;
            _thumbHeight = 100;
            _textureWidth = _thumbWidth;
            _textureHeight = _thumbHeight;
        }
    }

    /// <summary>
    /// Guesses projection and layout from the name alone, without reading the file; underscore and
    /// dash markers are both accepted, and top-bottom wins over side-by-side.
    /// </summary>
    public void EasyInitMediaInfos()
    {
        if (_name.Contains("360"))
        {
            _mediaCanvasMode = MediaCanvasMode.Sphere;
        }

        if ((_name.Contains("_TB") || _name.Contains("-TB")))
        {
            _mediaCameraMode = MediaCameraMode.TopBottom;
        }
        else if ((_name.Contains("_SBS") || _name.Contains("-SBS")))
        {
            _mediaCameraMode = MediaCameraMode.SideBySide;
        }
    }

    /// <summary>
    /// Reads the first eight bytes and accepts the file if they start with either of two fixed
    /// signatures. A missing file returns true; a file shorter than eight bytes leaves zeros in the
    /// buffer and fails.
    /// </summary>
    private Boolean VerifyPngOrJpg()
    {
        if (File.Exists(_fullPath))
        {
            byte[] checkBytes = new byte[8];
            using (FileStream f_stream = System.IO.File.OpenRead(_fullPath))
            {
                f_stream.Read(checkBytes, 0, 8);
            }

            // A match on the first two bytes accepts the file without checking the longer
            // signature.
            if (checkBytes[0] != 0xFF || checkBytes[1] != 0xD8)
            {
                if (checkBytes[0] != 0x89 ||
                    checkBytes[1] != 0x50 ||
                    checkBytes[2] != 0x4E ||
                    checkBytes[3] != 0x47 ||
                    checkBytes[4] != 0x0D ||
                    checkBytes[5] != 0x0A ||
                    checkBytes[6] != 0x1A ||
                    checkBytes[7] != 0x0A)
                {
                    Debug.LogWarning("picture, but not valid - " +
                                     System.BitConverter.ToString(checkBytes));
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Reads twelve bytes: bytes 4 to 7 must equal one fixed marker and bytes 8 to 11 one of six
    /// accepted four-byte codes. A missing file returns true; a file shorter than twelve bytes
    /// returns false.
    /// </summary>
    private Boolean VerifyMp4()
    {
        Debug.Log("VerifyMp4: " + _fullPath);

        if (File.Exists(_fullPath))
        {
            Debug.Log("Exists: " + _fullPath);

            byte[] checkBytes = new byte[12];
            int count;
            using (FileStream f_stream = System.IO.File.OpenRead(_fullPath))
            {
                count = f_stream.Read(checkBytes, 0, 12);
            }

            if (count != 12)
            {
                Debug.LogWarning("error read checkBytes");
                return false;
            }

            // The first four bytes are skipped and not checked.
            int offset = 4;

            if (checkBytes[offset] != 0x66 ||
                checkBytes[offset + 1] != 0x74 ||
                checkBytes[offset + 2] != 0x79 ||
                checkBytes[offset + 3] != 0x70)
            {
                Debug.LogWarning("no video - " + System.BitConverter.ToString(checkBytes));
                return false;
            }

            // Each nested test is entered only on a mismatch, so matching any one of the six codes
            // accepts the file.
            if (checkBytes[offset + 4] != 0x4D ||
                checkBytes[offset + 5] != 0x53 ||
                checkBytes[offset + 6] != 0x4E ||
                checkBytes[offset + 7] != 0x56)
            {
                if (checkBytes[offset + 4] != 0x69 ||
                    checkBytes[offset + 5] != 0x73 ||
                    checkBytes[offset + 6] != 0x6F ||
                    checkBytes[offset + 7] != 0x6D)
                {
                    if (checkBytes[offset + 4] != 0x6D ||
                        checkBytes[offset + 5] != 0x70 ||
                        checkBytes[offset + 6] != 0x34 ||
                        checkBytes[offset + 7] != 0x32)
                    {
                        if (checkBytes[offset + 4] != 0x6D ||
                            checkBytes[offset + 5] != 0x70 ||
                            checkBytes[offset + 6] != 0x34 ||
                            checkBytes[offset + 7] != 0x31)
                        {
                            if (checkBytes[offset + 4] != 0x68 ||
                                checkBytes[offset + 5] != 0x76 ||
                                checkBytes[offset + 6] != 0x63 ||
                                checkBytes[offset + 7] != 0x31)
                            {
                                if (checkBytes[offset + 4] != 0x71 ||
                                    checkBytes[offset + 5] != 0x74 ||
                                    checkBytes[offset + 6] != 0x20 ||
                                    checkBytes[offset + 7] != 0x20)
                                {
                                    Debug.LogWarning("video, but not valid - " +
                                                     System.BitConverter.ToString(checkBytes));
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
        }

        UnityEngine.Debug.Log("VerifyMp4 - is valid file: " + _fullPath);

        return true;
    }
}
