/*
 * Exercises saving and loading of .vrx files. BuildExperience fills the Experience singleton with
 * a small fixed tour, which is saved through ExperienceManager or ExperienceSerializer and loaded
 * back. The results are compared through the raw enrichment data of ExperienceSourceMemory and
 * ExperienceSourceTar and the ExperienceSourceTest diff helpers. Asynchronous saves and loads
 * report through events whose listeners write the outcome into _result, and Await steps the engine
 * until it is set, then clears it. CopyTar builds damaged archives by dropping or rewriting one
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Tar;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>The .vrx reader and writer, with the experience sources the editors compare it by.</summary>
public class ExperienceDataTests
{
    /// <summary>
    /// Ids from BuildExperience, kept as fields for the assertions after a save and load.
    /// </summary>
    private Guid _room1, _room2, _textId, _pictureId, _doorId, _connectorId, _videoId;
    private string _picturePath;

    /// <summary>
    /// Two rooms: the first holds a text and a door (a container with a connector to the second),
    /// the second a picture whose file is named by a GUID, as loaded media are, and a stabilized
    /// video without a file.
    /// </summary>
    private Experience BuildExperience(string root)
    {
        Experience experience = Singleton<Experience>.Instance;
        // The singleton persists between tests, so it is cleared before the tour is built.
        experience.Clear();
        experience.MetaData = new ExperienceMetadata();
        experience.MetaData.Description = "Two rooms";
        _room1 = experience.CreateNewRoom(Guid.Empty);
        // Rooms created in this order are expected back in the same order after loading.
        _room2 = experience.CreateNewRoom(Guid.Empty);

        TextEnrichment text = new TextEnrichment();
        text.Content = "Welcome";
        text.VisibilityMode = VisibilityMode.Minimized;
        _textId = experience.AddEnrichmentToRoom(_room1, text, Guid.Empty);

        _doorId = experience.AddEnrichmentToRoom(_room1, new ContainerEnrichment(), Guid.Empty);
        RoomConnectorEnrichment connector = new RoomConnectorEnrichment();
        connector.ConnectedRoomId = _room2;
        connector.ContainingRoomId = _room1;
        connector.Name = "To the garden";
        _connectorId = experience.AddEnrichmentToContainer(_doorId, connector, Guid.Empty);

        // A GUID file name, as loaded media have. The bytes are compared after loading, so four
        // fixed bytes are enough.
        _picturePath = Path.Combine(root, Guid.NewGuid().ToString("D") + ".jpg");
        File.WriteAllBytes(_picturePath, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        PictureEnrichment picture = new PictureEnrichment();
        picture.MediaPath = _picturePath;
        _pictureId = experience.AddEnrichmentToRoom(_room2, picture, Guid.Empty);
        MPMPVideoPlayerEnrichment video = new MPMPVideoPlayerEnrichment();
        video.Stabilized = true;
        _videoId = experience.AddEnrichmentToRoom(_room2, video, Guid.Empty);
        return experience;
    }

    /// <summary>
    /// Null means no outcome has been reported yet. Run's listeners and the manager listeners both
    /// set it.
    /// </summary>
    private bool? _result;

    /// <summary>Steps frames until a listener has set the result.</summary>
    private bool Await()
    {
        // At most 1000 frames with a 1 ms sleep each. If nothing arrives, Assert.NotNull fails the
        // test.
        for (int frame = 0; _result == null && frame < 1000; frame++)
        {
            Engine.Step();
            Thread.Sleep(1);
        }
        Assert.NotNull(_result);
        bool result = _result.Value;
        // Cleared so the next Await waits for a fresh event.
        _result = null;
        return result;
    }

    /// <summary>Runs a serializer coroutine on the experience's object until one of its events comes.</summary>
    private bool Run(IEnumerator coroutine, UnityEvent success, UnityEvent error)
    {
        // The serializer's events are static and outlive each test, so earlier listeners are
        // dropped before new ones are attached.
        success.RemoveAllListeners();
        error.RemoveAllListeners();
        success.AddListener(() => _result = true);
        error.AddListener(() => _result = false);
        // The coroutine runs on the Experience singleton's object.
        Singleton<Experience>.Instance.StartCoroutine(coroutine);
        return Await();
    }

    private bool Save(Experience experience, string root, string fileName)
    {
        return Run(ExperienceSerializer.SaveExperienceAsync(root, fileName, experience, eSaveType.vrx), ExperienceSerializer.OnSavedSuccess, ExperienceSerializer.OnSavedError);
    }

    private bool Load(string path)
    {
        return Run(ExperienceSerializer.LoadExperience(path), ExperienceSerializer.OnLoadedSuccess, ExperienceSerializer.OnLoadedError);
    }

    [Fact]
    public void SavedExperienceLoadsBackEqual()
    {
        string root = TestEnv.Fresh();
        Experience experience = BuildExperience(root);
        ExperienceSourceMemory built = new ExperienceSourceMemory();
        built.Init(experience);
        Dictionary<Guid, string> before = built.GetEnrichmentRawData();
        string path = Path.Combine(root, "tour.vrx");

        ExperienceManager manager = Singleton<ExperienceManager>.Instance;
        // Both handlers write the first argument, the success flag, into _result for Await.
        manager.OnSaved.AddListener((saved, file) => _result = saved);
        manager.OnLoaded.AddListener((loaded, file) => _result = loaded);

        manager.StartSaveExperience(experience, path);
        Assert.True(Await());
        // A successful save stores the path in the experience.
        Assert.Equal(path, experience.FilePath);
        // Cleared before loading, so everything checked below comes from the file.
        experience.Clear();
        manager.StartLoadExperience(path);
        Assert.True(Await());

        ExperienceSourceMemory loaded = new ExperienceSourceMemory();
        loaded.Init(experience);
        ExperienceSourceTar file = new ExperienceSourceTar();
        file.Init(path);
        Dictionary<Guid, string> after = loaded.GetEnrichmentRawData();
        Dictionary<Guid, string> saved = file.GetEnrichmentRawData();
        // Seven enrichments: two rooms, the text, the container, the connector, the picture and
        // the video.
        Assert.Equal(7, after.Count);
        Assert.Empty(ExperienceSourceTest.GetNewEnrichmentIds(after, saved));
        Assert.Empty(ExperienceSourceTest.GetRemovedEnrichmentIDs(saved, after));
        Assert.Empty(ExperienceSourceTest.GetChangedEnrichmentIDs(after, saved));
        // Comparing the data built before saving with the data loaded afterwards shows the round
        // trip changed no enrichment.
        Assert.Empty(ExperienceSourceTest.GetChangedEnrichmentIDs(before, after));
        Assert.False(ExperienceSourceTest.HasMetadataChanged(loaded, file));
        Assert.False(ExperienceSourceTest.HasHierarchyChanged(loaded, file));

        Assert.Equal(new List<Guid> { _room1, _room2 }, experience.GetRoomIDs());
        Assert.Equal(_room1, experience.GetFirstRoomID());
        Assert.Equal("Two rooms", experience.MetaData.Description);
        Assert.Equal(VisibilityMode.Minimized, experience.GetEnrichment(_textId).VisibilityMode);
        Assert.Equal(new List<Guid> { _connectorId }, ((IContainerProps)experience.GetEnrichment(_doorId)).ContainedEnrichments);
        Assert.Equal("To the garden", experience.GetEnrichment(_connectorId).Name);
        Assert.True(((MPMPVideoPlayerEnrichment)experience.GetEnrichment(_videoId)).Stabilized);
        string loadedPicture = ((IMediaLoaderProps)experience.GetEnrichment(_pictureId)).MediaPath;
        // Loading extracts the picture into the temporary cache, and its bytes must match the file
        // that was written.
        Assert.StartsWith(Application.temporaryCachePath, loadedPicture);
        Assert.Equal(File.ReadAllBytes(_picturePath), File.ReadAllBytes(loadedPicture));
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData("missing")]
    [InlineData("broken")]
    [InlineData("no file")]
    public void DamagedVrxLoadsWithTheErrorEvent(string damage)
    {
        string root = TestEnv.Fresh();
        Experience experience = BuildExperience(root);
        Assert.True(Save(experience, root, "tour.vrx"));
        string damaged = Path.Combine(root, "damaged.vrx");
        // For "no file", damaged.vrx is never created, so the load targets a missing path.
        if (damage != "no file")
        {
            // The text's entry is left out, or its font size is no number.
            CopyTar(Path.Combine(root, "tour.vrx"), damaged, _textId.ToString("D") + ".xml",
                damage == "missing" ? null : "<Enrichment><media_type>5</media_type><font_size>big</font_size></Enrichment>");
        }

        Assert.False(Load(damaged));
        // A failed load leaves the experience without rooms.
        Assert.Empty(experience.GetRoomIDs());
    }

    [Fact]
    public void ExperienceSourceTarReadsWhatTheSerializerWrote()
    {
        string root = TestEnv.Fresh();
        Experience experience = BuildExperience(root);
        experience.FilePath = Path.Combine(root, "new.vrx");
        // The synchronous save writes to the experience's FilePath.
        ExperienceSerializer.SaveExperience(experience);

        ExperienceSourceTar file = new ExperienceSourceTar();
        Assert.True(file.Init(experience.FilePath));
        Assert.Equal("Two rooms", file.GetMetadata().Description);
        // Saving gives the metadata a non-empty identifier, and ExperienceSerializer.GetMetadata
        // reads the same one from the file.
        Assert.NotEqual(Guid.Empty, file.GetMetadata().Identifier);
        Assert.Equal(experience.MetaData.Identifier, ExperienceSerializer.GetMetadata(experience.FilePath).Identifier);
        Assert.NotNull(file.GetHierarchy());
        Dictionary<Guid, string> saved = file.GetEnrichmentRawData();
        Assert.Equal(new HashSet<Guid>(experience.EnumerateAllEnrichments(MediaType.All)), new HashSet<Guid>(saved.Keys));
        // Inside the archive, the picture is referenced as content/ plus its file name. The next
        // line shows the in-memory MediaPath keeps the original path.
        Assert.Contains("content/" + Path.GetFileName(_picturePath), saved[_pictureId]);
        Assert.Equal(_picturePath, ((IMediaLoaderProps)experience.GetEnrichment(_pictureId)).MediaPath);
    }

    [Fact]
    public void NewEmptyProjectIsSavedAndLoads()
    {
        // As the start screen makes a new project: cleared experience, a path, SaveExperience.
        string root = TestEnv.Fresh();
        Experience experience = Singleton<Experience>.Instance;
        experience.Clear();
        // With no metadata set, the load below is still expected to yield metadata with an
        // identifier.
        experience.MetaData = null;
        experience.FilePath = Path.Combine(root, "empty.vrx");
        ExperienceSerializer.SaveExperience(experience);

        Assert.True(File.Exists(Path.Combine(root, "empty.vrx")));
        Assert.True(Load(Path.Combine(root, "empty.vrx")));
        Assert.Empty(experience.GetRoomIDs());
        Assert.NotEqual(Guid.Empty, experience.MetaData.Identifier);
    }

    [Fact]
    public void ClearedExperienceWithoutItsBackgroundAudioIsSavedAndLoads()
    {
        string root = TestEnv.Fresh();
        Experience experience = Singleton<Experience>.Instance;
        experience.Clear();
        experience.CreateNewRoom(Guid.Empty);
        experience.CreateNewBackgroundAudio(Guid.Empty);
        // Clear is called after background audio exists, and must reset its id to Guid.Empty.
        experience.Clear();
        Assert.Equal(Guid.Empty, experience.GetBackgroundAudioID());
        Guid room = experience.CreateNewRoom(Guid.Empty);
        Assert.True(Save(experience, root, "tour.vrx"));

        Assert.True(Load(Path.Combine(root, "tour.vrx")));
        Assert.Equal(new List<Guid> { room }, experience.GetRoomIDs());
        Assert.Equal(Guid.Empty, experience.GetBackgroundAudioID());
    }

    [Fact]
    public void SavedAndLoadedVrxLeadTheRecentListAndAFailedSaveIsReported()
    {
        string root = TestEnv.Fresh();
        Experience experience = BuildExperience(root);
        ExperienceManager manager = Singleton<ExperienceManager>.Instance;
        manager.OnSaved.AddListener((saved, file) => _result = saved);
        manager.OnLoaded.AddListener((loaded, file) => _result = loaded);

        // No path given and none held: the save fails through its events.
        experience.FilePath = string.Empty;
        manager.StartSaveExperience(experience, "");
        Assert.False(Await());
        // The failed save adds nothing to the recent list.
        Assert.Empty(manager.GetUserExperiences());

        string tour = Path.Combine(root, "tour.vrx");
        string other = Path.Combine(root, "other.vrx");
        manager.StartSaveExperience(experience, tour);
        Assert.True(Await());
        // The picture tools write into the cache's Temp folder after a new project is saved.
        Assert.True(Directory.Exists(Path.Combine(Application.temporaryCachePath, "Temp")));
        experience.FilePath = other;
        ExperienceSerializer.SaveExperience(experience);
        // The newest save comes first, so other.vrx leads tour.vrx.
        Assert.Equal(new[] { other, tour }, manager.GetUserExperiences().ConvertAll(ue => ue.Path));

        // Opening a known file moves it to the front, once.
        manager.StartLoadExperience(tour);
        Assert.True(Await());
        Assert.Equal(new[] { tour, other }, manager.GetUserExperiences().ConvertAll(ue => ue.Path));
        // The entry's Name is the file name without its extension.
        Assert.Equal("tour", manager.GetUserExperiences()[0].Name);
        // The list is stored under root/Persistent, in the same order as in memory.
        string list = File.ReadAllText(Path.Combine(root, "Persistent", "experiences.vr"));
        Assert.True(list.IndexOf(tour) >= 0 && list.IndexOf(tour) < list.IndexOf(other));

        // Removing both, the last one too, leaves neither in the stored list.
        foreach (ExperienceManager.UserExperience entry in manager.GetUserExperiences().ToArray())
        {
            manager.RemoveExperience(entry);
        }
        list = File.ReadAllText(Path.Combine(root, "Persistent", "experiences.vr"));
        Assert.DoesNotContain(tour, list);
        Assert.DoesNotContain(other, list);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>Copies a tar file, leaving out one entry (replacement null) or giving it other text.</summary>
    private static void CopyTar(string source, string target, string entryName, string replacement)
    {
        using (TarInputStream tarIn = new TarInputStream(File.OpenRead(source), Encoding.UTF8))
        using (TarOutputStream tarOut = new TarOutputStream(File.Create(target), Encoding.UTF8))
        {
            TarEntry entry;
            // Every entry is copied in order. Each one is read fully into memory, and only its
            // name and size go into the new header.
            while ((entry = tarIn.GetNextEntry()) != null)
            {
                MemoryStream data = new MemoryStream();
                tarIn.CopyEntryContents(data);
                byte[] bytes = data.ToArray();
                // The match is on the exact entry name. A null replacement skips the entry, and
                // any other text replaces its contents.
                if (entry.Name == entryName)
                {
                    if (replacement == null)
                    {
                        continue;
                    }
                    bytes = Encoding.UTF8.GetBytes(replacement);
                }
                TarEntry copy = TarEntry.CreateTarEntry(entry.Name);
                copy.Size = bytes.Length;
                tarOut.PutNextEntry(copy);
                tarOut.Write(bytes, 0, bytes.Length);
                tarOut.CloseEntry();
            }
        }
    }
}
