/*
 * Tests that media files are classified by their contents, that a video yields its length, size,
 * thumbnail and frames, that a zipped style package is read, that CubeMapper turns a 2:1 picture
 * into six faces or reports failure, and that VRMediaItem names a file not yet on disk. Each test
 * builds its inputs in a fresh folder with ImageMagick, raw bytes, TestEnv.Video or a zip. Results
 * that may arrive after a call returns are awaited with WaitFor, and for CubeMapper each poll also
 * steps the engine so its frame-driven work advances while the test waits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using ImageMagick;
using UnityEngine;
using Xunit;

public class MediaFileTests
{
    [Fact]
    public void VRMediaFileTellsJpegPngAndMp4ByTheirBytes()
    {
        string root = TestEnv.Fresh();
        using (MagickImage picture = new MagickImage(MagickColors.Red, 8, 4))
        {
            picture.Write(Path.Combine(root, "photo.jpg"), MagickFormat.Jpeg);
            picture.Write(Path.Combine(root, "drawing.png"), MagickFormat.Png);
        }
        // An MP4 begins with its 'ftyp' box: size, "ftyp", then the brand.
        File.WriteAllBytes(Path.Combine(root, "clip.mp4"), new byte[] { 0, 0, 0, 0x18, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0 });
        // Misnamed files show the extension alone decides nothing: text named .jpg is expected to
        // get MediaType.None, and a real JPEG named .mp4 UNKNOWN rather than MEDIA.
        File.WriteAllText(Path.Combine(root, "fake.jpg"), "not a picture");
        File.Copy(Path.Combine(root, "photo.jpg"), Path.Combine(root, "fake.mp4"));

        Assert.Equal(MediaType.Picture, Open(root, "photo.jpg").MediaType);
        Assert.Equal(MediaType.Picture, Open(root, "drawing.png").MediaType);
        Assert.Equal(MediaType.Video, Open(root, "clip.mp4").MediaType);
        // Type is a second classification beside MediaType; the ftyp header alone is expected to
        // make it MEDIA.
        Assert.Equal(VRMediaFile.VRMediaFileType.MEDIA, Open(root, "clip.mp4").Type);
        Assert.Equal(MediaType.None, Open(root, "fake.jpg").MediaType);
        Assert.Equal(VRMediaFile.VRMediaFileType.UNKNOWN, Open(root, "fake.mp4").Type);
    }

    [Fact]
    public void VideoPreviewReadsTheStreamAndGrabsFrames()
    {
        string root = TestEnv.Fresh();
        TestEnv.Video(Path.Combine(root, "clip.mp4"), 2);

        VRMediaFile file = Open(root, "clip.mp4");
        // The thumbnail may not be ready when DoInit returns, so the test polls HasThumb before
        // reading anything.
        file.DoInit();
        WaitFor(() => file.HasThumb());

        Assert.True(file.IsInitialized());
        Assert.Equal(2.0, file.Duration.TotalSeconds, 1);
        Assert.Equal(256, file.Width);
        Assert.Equal(128, file.Height);
        Assert.Equal(MediaCanvasMode.Sphere, file.MediaCanvasMode);
        // The thumbnail frame is asked for at 10 s, clamped to the 2 s clip.
        Assert.Equal(256, file.GetThumb().width);
        // The thumbnail is also written to a thumbs folder under persistentDataPath, named by the
        // video file's name with .jpg appended.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "thumbs", "clip.mp4.jpg")));

        // Frame grabbing is polled until a full-width frame comes back, so a frame may arrive
        // after its first request.
        WaitFor(() => file.GetVideoFrame2D(9).width == 256);
        Assert.Equal(128, file.GetVideoFrame2D(0).height);
    }

    [Fact]
    public void CubeMapperMakesSixFacesOfAnEquirectangularPicture()
    {
        string root = TestEnv.Fresh();
        string panorama = Path.Combine(root, "pano.jpg");
        // 256×128 gives the 2:1 shape of an equirectangular picture; the gradient gives top and
        // bottom faces colours that can be told apart.
        using (MagickImage picture = new MagickImage("gradient:blue-yellow", 256, 128))
        {
            picture.Write(panorama, MagickFormat.Jpeg);
        }
        // The folder the faces go to is made by the experience loading or saving that comes first in the program.
        Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "Temp"));

        CubeMapper mapper = new GameObject("CubeMapper").AddComponent<CubeMapper>();
        // One engine frame passes after the component is added and before it is configured and
        // started.
        Engine.Step();
        bool finished = false;
        mapper.ProgressCallbackDelegate = percentage => 0;
        mapper.FinishAction = () => finished = true;
        mapper.MediafilePath = panorama;
        mapper.StartCubeMapCalculation();
        WaitFor(() => { Engine.Step(); return finished; });

        foreach (CubeMapper.eFace face in Enum.GetValues(typeof(CubeMapper.eFace)))
        {
            using (MagickImage faceImage = new MagickImage(mapper.CubemapperData.GetImagePath(face)))
            {
                // For the 256×128 source each face is expected to be 64 pixels square.
                Assert.Equal(64u, faceImage.Width);
                Assert.Equal(64u, faceImage.Height);
            }
        }
        // The picture runs from blue at the top to yellow at the bottom.
        using (MagickImage top = new MagickImage(mapper.CubemapperData.GetImagePath(CubeMapper.eFace.Top)))
        using (MagickImage bottom = new MagickImage(mapper.CubemapperData.GetImagePath(CubeMapper.eFace.Bottom)))
        {
            // Pixel (32, 32) is the middle of a 64-pixel face; yellow carries almost no blue, so
            // the two thresholds separate the colours.
            Assert.True(top.GetPixels().GetPixel(32, 32).ToColor().B > 200);
            Assert.True(bottom.GetPixels().GetPixel(32, 32).ToColor().B < 50);
        }
        Assert.NotEmpty(mapper.PreviewImageString);

        // A second calculation, of a file that can't be read, ends with the error action.
        bool failed = false;
        // The FinishAction from the first run stays attached and finished is still true, so this
        // wait watches only failed.
        mapper.ErrorAction = () => failed = true;
        mapper.MediafilePath = Path.Combine(root, "missing.jpg");
        mapper.StartCubeMapCalculation();
        WaitFor(() => { Engine.Step(); return failed; });
        Assert.False(mapper.IsRunning);

        // A third, whose faces can't be written because their folder is gone, also ends with the error action.
        Directory.Delete(Path.Combine(Application.temporaryCachePath, "Temp"), true);
        // Both flags are cleared so the third outcome can be told apart: the error must fire and
        // the finish must not.
        failed = finished = false;
        mapper.MediafilePath = panorama;
        mapper.StartCubeMapCalculation();
        // Waiting on either flag makes a wrong outcome fail the asserts below instead of running
        // into the timeout.
        WaitFor(() => { Engine.Step(); return failed || finished; });
        Assert.True(failed);
        Assert.False(finished);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void VRMediaFileReadsAStylePackage()
    {
        string root = TestEnv.Fresh();
        string content = Directory.CreateDirectory(Path.Combine(root, "content")).FullName;
        File.WriteAllText(Path.Combine(content, "metadata.json"), "{\"Name\": \"Beach\", \"Description\": \"Sand and sea\"}");
        using (MagickImage preview = new MagickImage(MagickColors.Blue, 32, 16))
        {
            preview.Write(Path.Combine(content, "preview.jpg"), MagickFormat.Jpeg);
        }
        // The package is a plain zip with metadata.json and preview.jpg at its root.
        ZipFile.CreateFromDirectory(content, Path.Combine(root, "beach.vrs"));

        VRMediaFile file = Open(root, "beach.vrs");
        file.DoInit();

        Assert.Equal(MediaType.Vrs, file.MediaType);
        Assert.Equal("Beach", file.Name);
        Assert.Equal("Sand and sea", file.Description);
        // The square thumbnail is expected to keep the preview's 32-pixel width.
        Assert.Equal(32, file.GetThumbSquare().width);
    }

    [Fact]
    public void NewFileNameInAFolderIsAFileThere()
    {
        string root = TestEnv.Fresh();
        // As the save browser names a project that doesn't exist yet.
        VRMediaItem item = new VRMediaItem(root, "Tour.vrx");

        Assert.Equal(VRMediaItem.MediaItemType.FILE, item.Type);
        Assert.False(item.IsHiddenOrSystem);
        Assert.Equal(Path.Combine(root, "Tour.vrx"), item.FileItem.FullPath);
        Assert.False(item.FileItem.Exists());
        // The test folder itself, split into parent and name, exists as a directory and is
        // expected to be FOLDER, while the missing name above is FILE.
        Assert.Equal(VRMediaItem.MediaItemType.FOLDER, new VRMediaItem(Path.GetDirectoryName(root), Path.GetFileName(root)).Type);
    }

    private static VRMediaFile Open(string folder, string name)
    {
        // No DoInit here, so the first test's classification comes from construction alone.
        return new VRMediaFile(new FileInfo(Path.Combine(folder, name)));
    }

    private static void WaitFor(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            // Polls every 10 ms and fails the test once 60 seconds pass.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
            Thread.Sleep(10);
        }
    }
}
