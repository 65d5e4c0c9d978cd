/*
 * Drives the editor end to end through the host's scenes. Most tests begin with TestEnv.Fresh and
 * StartProject, which loads Welcome and saves an empty Tour.vrx, and then work in the Edit or
 * WorldEdit scene. User input is simulated by invoking InputItem events, SphereSubButton callbacks
 * and file-browser buttons. Between actions, TestEnv steps frames so scene loads, handlers and
 * background cube-mapping can run. Results are read from the Experience singleton or from the
 * saved .vrx reopened with ExperienceSourceTar, and every test ends by requiring Engine.Exceptions
 * to be empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The editor: the world scene lays the rooms out as RoomControls, the edit scene builds one room
/// with its containers, in the host's scenes.
/// </summary>
public class EditorTests
{
    [Fact]
    public void TextAddedInTheEditSceneGoesIntoANewContainerAndIntoTheVrx()
    {
        // TestEnv.Fresh returns the folder that this test's project and generated pictures are
        // written into.
        string root = TestEnv.Fresh();
        Experience experience = StartProject(root);
        // The room is created from a generated panorama before the Edit scene loads. Its Guid keys
        // the enumerations below and the back button's item id, "EDIT_" + room.
        Guid room = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Hall.jpg"));
        Load("Edit");
        // A snapshot of the room's containers, taken so the container the button adds can be told
        // apart from any already there.
        List<Guid> before = experience.EnumerateEnrichments(room, MediaType.EnrichmentContainer);

        // The main canvas's add-text button.
        GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("Button_AddText").GetComponent<InputItem>().Invoke_ClickExtern();
        // Five frames give the click's handlers time to create the container and its text.
        TestEnv.Step(5);

        List<Guid> after = experience.EnumerateEnrichments(room, MediaType.EnrichmentContainer);
        Assert.Equal(before.Count + 1, after.Count);
        // Find returns the first id missing from the snapshot. With the count check above, that is
        // the added container.
        Guid container = after.Find(id => !before.Contains(id));
        List<Guid> texts = experience.EnumerateEnrichments(container, MediaType.Text);
        // Assert.Single requires exactly one Text enrichment inside the new container.
        Assert.Single(texts);

        // Its x-rotation scroller turns the container by the angle typed into its field.
        Component containerPlayer = (Component)experience.GetEnrichmentPlayer(container);
        // The player is cast to Component to reach its children. The EnrichmentControl beneath it
        // carries the sphere sub-buttons.
        EnrichmentControl control = containerPlayer.GetComponentInChildren<EnrichmentControl>();
        // OnEnter stands for the pointer entering the control before any of its sub-buttons is
        // used.
        control.GetComponent<InputItem>().OnEnter.Invoke();
        // Edit, Rotate and Rotate_X are clicked in that order. ClickSubButton also searches
        // inactive children, so buttons of a menu that is not shown yet are still found.
        ClickSubButton(control, "RoomEdit_CT_RoomEnricht_COMMON_Edit");
        ClickSubButton(control, "RoomEdit_CT_RoomEnricht_COMMON_Rotate");
        ClickSubButton(control, "RoomEdit_CT_RoomEnricht_COMMON_Rotate_X");
        // No frame is stepped between typing and the assertion, so the rotation must follow from
        // the field's text change alone.
        control.GetComponentInChildren<SphereScrollController>().GetComponentInChildren<InputField>().text = "30";
        // A typed 30 is expected as a rotation of -30 degrees about x on the ChildContainer child,
        // within half a degree.
        Assert.True(Quaternion.Angle(Quaternion.Euler(-30, 0, 0), containerPlayer.transform.Find("ChildContainer").localRotation) < 0.5f);

        // Back to the world scene, and back from there, which saves the tour.
        ClickSubButton("EDIT_" + room, "RoomEdit_CT_Back");
        TestEnv.Step(5);
        // Leaving the Edit scene lands in the world scene, and its cube-mapping queue has to
        // finish before that scene's back button is used.
        WaitForCubemapping();
        ControllerManager.Instance.GetItem("WorldEdit_CT_Back").OnClick.Invoke();
        // StepUntil keeps stepping frames until the active scene's name is Welcome.
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "Welcome");

        // The saved archive is opened anew, so the checks below see what was written to disk and
        // not the in-memory experience.
        Assert.True(File.Exists(Path.Combine(root, "Tour.vrx")));
        ExperienceSourceTar saved = new ExperienceSourceTar();
        saved.Init(Path.Combine(root, "Tour.vrx"));
        Assert.Contains(texts[0], saved.GetEnrichmentRawData().Keys);
        // The container is checked as well as the text, since both were created by the single
        // add-text click.
        Assert.Contains(container, saved.GetEnrichmentRawData().Keys);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RoomConnectorsVisibilityButtonHidesItAndShowsItAgain()
    {
        string root = TestEnv.Fresh();
        Guid hall, garden, toGarden, toHall;
        // toGarden and toHall are the containers that StartProjectWithLinkedRooms gets from
        // ConnectRooms, one in each room.
        Experience experience = StartProjectWithLinkedRooms(root, out hall, out garden, out toGarden, out toHall);
        // The current room is chosen before the Edit scene loads, so the scene is built for the
        // hall and the toGarden container has a player.
        Singleton<EditSceneManager>.Instance.CurrentRoomID = hall;
        Load("Edit");
        // The door is the first RoomConnector inside the hall's toGarden container.
        IEnrichmentProps door = experience.GetEnrichment(experience.EnumerateEnrichments(toGarden, MediaType.RoomConnector)[0]);
        EnrichmentControl control = ((Component)experience.GetEnrichmentPlayer(toGarden)).GetComponentInChildren<EnrichmentControl>();

        // The button is clicked on the container's control, yet the connector inside it is what
        // changes. From the default Visible, one click gives Disabled and a second click gives
        // Visible again.
        ClickSubButton(control, "RoomEdit_CT_RoomEnricht_COMMON_Visibility_V2");
        Assert.Equal(VisibilityMode.Disabled, door.VisibilityMode);
        ClickSubButton(control, "RoomEdit_CT_RoomEnricht_COMMON_Visibility_V2");
        Assert.Equal(VisibilityMode.Visible, door.VisibilityMode);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RoomAddedInTheWorldSceneIsConnectedAndRemovedConsistently()
    {
        string root = TestEnv.Fresh();
        Experience experience = StartProject(root);
        // Only the hall is added directly. The garden picture is written into Pictures for the
        // file browser to list.
        Guid hall = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Hall.jpg"));
        Directory.CreateDirectory(Path.Combine(root, "Pictures"));
        MediaFile(root, "Pictures/Garden.jpg");
        // The folder the browser opened last for pictures and videos.
        Singleton<SettingsManager>.Instance.SetSetting("MediaPaths", FileManager.FileBrowserFilter.VIDEOANDPICTURES.ToString(), Path.Combine(root, "Pictures"));
        Load("WorldEdit");
        WaitForCubemapping();

        // The add button opens the file browser; the picture is picked and submitted.
        ControllerManager.Instance.GetItem("WorldEdit_CT_AddRoom").OnClick.Invoke();
        // The browser is looked up right after the click. The two frames that follow let it fill
        // its list.
        FileBrowser browser = UnityEngine.Object.FindObjectOfType<FileBrowser>();
        TestEnv.Step(2);
        // Pictures holds only Garden.jpg, so the first media item button is taken as that picture.
        browser.GetComponentInChildren<VRMediaItemButton>().GetComponent<InputItem>().OnClick.Invoke();
        browser.transform.Find("FileBrowser_Buttons/Button_Submit").GetComponent<InputItem>().Invoke_ClickExtern();
        TestEnv.Step(2);
        WaitForCubemapping();
        List<Guid> rooms = experience.GetRoomIDs();
        // The room count must go from one to two: the hall plus the room added through the
        // browser.
        Assert.Equal(2, rooms.Count);
        Guid garden = rooms.Find(id => id != hall);
        // The new room is expected to be named after the picture file without its extension.
        Assert.Equal("Garden", experience.GetEnrichment(garden).Name);
        // The new room is appended after the last room, so the hall's NextRoomID points to it.
        Assert.Equal(garden, ((IRoomProps)experience.GetEnrichment(hall)).NextRoomID);

        // The garden is activated and set to connect mode; the hall's connect button links it.
        RoomControl gardenControl = (RoomControl)ControllerManager.Instance.GetItem(garden.ToString());
        // The order matters: the garden is activated and put into connect mode before the hall's
        // OnConnect completes the link.
        gardenControl.OnActivated.Invoke();
        gardenControl.OnSubConnectClick.Invoke();
        ((RoomControl)ControllerManager.Instance.GetItem(hall.ToString())).OnConnect.Invoke();
        TestEnv.Step(2);
        // The link runs both ways. Each room lists only the other.
        Assert.Equal(new List<Guid> { garden }, experience.GetConnectedRooms(hall));
        Assert.Equal(new List<Guid> { hall }, experience.GetConnectedRooms(garden));
        // Two connectors in all, one per direction, as GetConnectedRooms reported.
        Assert.Equal(2, experience.EnumerateAllEnrichments(MediaType.RoomConnector).Count);

        // A removal begun and cancelled leaves the control as it was: it reports an activation once.
        ClickSubButton(garden.ToString(), "WorldEdit_CT_RemoveRoom");
        ClickSubButton(garden.ToString(), "WorldEdit_CT_RoomRemove_Cancel");
        // The counter is attached only after the cancel, so it counts just the activation that the
        // sphere button press below raises.
        int activations = 0;
        gardenControl.OnActivated.AddListener(() => activations++);
        gardenControl.OnSphereButtonActivated.Invoke();
        Assert.Equal(1, activations);

        // Removing the garden takes its connectors with it.
        gardenControl.OnSubRemoveClick.Invoke();
        // After removal, the hall is the only room, the garden's enrichment is gone, no connector
        // is left anywhere and the hall has no next room.
        TestEnv.Step(2);
        Assert.Equal(new List<Guid> { hall }, experience.GetRoomIDs());
        Assert.Null(experience.GetEnrichment(garden));
        Assert.Empty(experience.EnumerateAllEnrichments(MediaType.RoomConnector));
        Assert.Equal(Guid.Empty, ((IRoomProps)experience.GetEnrichment(hall)).NextRoomID);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CubemappingQueuePassesOverARoomWhosePictureWasMappedMeanwhile()
    {
        string root = TestEnv.Fresh();
        Experience experience = StartProject(root);
        // The rooms are added in order, so the hall comes first and its NextRoomID is the garden.
        IRoomProps hall = (IRoomProps)experience.GetEnrichment(Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Hall.jpg")));
        IRoomProps garden = (IRoomProps)experience.GetEnrichment(Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Garden.jpg")));
        // The hall's preview is kept so the end of the test can show the queue did not remap the
        // hall.
        string hallPreview = hall.PreviewTextureString;
        Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "Temp"));
        // The queue is a component on a fresh GameObject, run here without any scene that would
        // own one.
        CubemappingQueueManager queue = new GameObject("Queue").AddComponent<CubemappingQueueManager>();
        // Each room is queued under its id. GetFirstRoomID gives the hall and hall.NextRoomID
        // gives the garden, and both calls are expected to return true.
        Assert.True(queue.AddRoomToList(experience.GetFirstRoomID(), hall));
        Assert.True(queue.AddRoomToList(hall.NextRoomID, garden));

        ((PictureEnrichment)experience.GetEnrichment(hall.BackgroundMediaID)).IsCubeMapped = true;
        // The hall's picture is marked as mapped after it was queued but before the queue starts.
        // This is the case the test name describes.
        queue.StartCubemapping();
        // Waiting on the garden proves the queue got past the hall's entry.
        TestEnv.StepUntil(() => ((PictureEnrichment)experience.GetEnrichment(garden.BackgroundMediaID)).IsCubeMapped);
        // An unchanged preview string shows that the hall's entry was passed over and not mapped
        // again.
        Assert.Equal(hallPreview, hall.PreviewTextureString);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RoomDroppedRightAfterTheRoomItFollowsKeepsTheOrder()
    {
        string root = TestEnv.Fresh();
        Experience experience = StartProject(root);
        Guid hall = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Hall.jpg"));
        Guid garden = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Garden.jpg"));
        Load("WorldEdit");
        WaitForCubemapping();
        // Added in order, so the garden already follows the hall before the drag.
        Assert.Equal(garden, ((IRoomProps)experience.GetEnrichment(hall)).NextRoomID);

        // The garden is dragged back, a little after the hall's place, and let go.
        Vector3 hallPlace = ControllerManager.Instance.GetItem(hall.ToString()).transform.position;
        RoomControl gardenControl = (RoomControl)ControllerManager.Instance.GetItem(garden.ToString());
        // The garden is placed 30% of the way from the hall toward its own place. For example,
        // with the hall at x 0 and the garden at x 10 it lands at x 3, just after the hall.
        gardenControl.transform.position = hallPlace + (gardenControl.transform.position - hallPlace) * 0.3f;
        gardenControl.GetComponent<InputItem>().Invoke_Drag(false, gardenControl.GetComponent<InputItem>());
        TestEnv.Step(2);

        // Dropping just after the hall keeps the order unchanged. The hall stays first, and the
        // two rooms point at each other both ways.
        Assert.Equal(hall, experience.GetFirstRoomID());
        Assert.Equal(garden, ((IRoomProps)experience.GetEnrichment(hall)).NextRoomID);
        Assert.Equal(hall, ((IRoomProps)experience.GetEnrichment(garden)).PreviousRoomID);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EditingARoomsNameRenamesTheRoomAndTheConnectorsCarryingItsOldName()
    {
        string root = TestEnv.Fresh();
        Guid hall, garden, toGarden, toHall;
        Experience experience = StartProjectWithLinkedRooms(root, out hall, out garden, out toGarden, out toHall);
        // The hall's door shows the garden's name, the garden's door a name of its own.
        RoomConnectorEnrichment hallDoor = (RoomConnectorEnrichment)experience.GetEnrichment(experience.EnumerateEnrichments(toGarden, MediaType.RoomConnector)[0]);
        RoomConnectorEnrichment gardenDoor = (RoomConnectorEnrichment)experience.GetEnrichment(experience.EnumerateEnrichments(toHall, MediaType.RoomConnector)[0]);
        // Only a connector whose name equals the room's old name is expected to follow the rename.
        // The assertions at the end check both doors.
        hallDoor.Name = "Garden";
        gardenDoor.Name = "Back inside";
        Load("WorldEdit");
        WaitForCubemapping();

        RoomControl gardenControl = (RoomControl)ControllerManager.Instance.GetItem(garden.ToString());
        // Activating the garden's sphere button brings up the description panel that holds the
        // name field.
        gardenControl.OnSphereButtonActivated.Invoke();
        InputField nameField = gardenControl.transform.Find("ButtonSubDescription/NameEdit").GetComponent<InputField>();
        // The field opens with the room's current name, taken from Garden.jpg.
        Assert.Equal("Garden", nameField.text);
        nameField.ActivateInputField();
        // One frame lets the field take focus before its text is replaced.
        TestEnv.Step(1);
        nameField.text = "Rose garden";
        // Deactivating the field ends the edit. The assertions that follow expect the rename to
        // have happened by this point.
        nameField.DeactivateInputField();

        Assert.Equal("Rose garden", experience.GetEnrichment(garden).Name);
        // The hall's door carried the old name "Garden", so it is renamed with the room. The
        // garden's own door keeps "Back inside", and the hall's name is untouched.
        Assert.Equal("Rose garden", hallDoor.Name);
        Assert.Equal("Back inside", gardenDoor.Name);
        Assert.Equal("Hall", experience.GetEnrichment(hall).Name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NewProjectMadeThroughTheMenusKeepsItsRoomAndLeadsTheRecentList()
    {
        string root = TestEnv.Fresh();
        // The test starts from Welcome without StartProject, so no project exists until the menus
        // create one.
        Host.Scenes.RegisterAll();
        Load("Welcome");
        Directory.CreateDirectory(Path.Combine(root, "Pictures"));
        MediaFile(root, "Pictures/Garden.jpg");
        // The folder the browser opened last for pictures.
        Singleton<SettingsManager>.Instance.SetSetting("MediaPaths", FileManager.FileBrowserFilter.VIDEOANDPICTURES.ToString(), Path.Combine(root, "Pictures"));

        // New project: the save browser takes a name.
        FileBrowser browser = OpenNewProjectBrowser(root);
        // The name is typed without an extension. The saved file is expected as Tour.vrx.
        browser.transform.Find("FileBrowser_Items/Edit_Filename").GetComponent<InputField>().text = "Tour";
        ClickBrowserButton(browser, "FileBrowser_Buttons/Button_Submit");
        // Submitting the save browser creates the project and switches to WorldEdit.
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "WorldEdit");

        // Add a room from the media browser, then leave, which saves the project.
        ControllerManager.Instance.GetItem("WorldEdit_CT_AddRoom").OnClick.Invoke();
        TestEnv.Step(2);
        // A different browser is open now, the media browser, so it is looked up again.
        browser = UnityEngine.Object.FindObjectOfType<FileBrowser>();
        browser.GetComponentInChildren<VRMediaItemButton>().GetComponent<InputItem>().OnClick.Invoke();
        ClickBrowserButton(browser, "FileBrowser_Buttons/Button_Submit");
        TestEnv.Step(2);
        WaitForCubemapping();
        // Assert.Single returns the only room's id for the archive check below.
        Guid room = Assert.Single(Singleton<Experience>.Instance.GetRoomIDs());
        ControllerManager.Instance.GetItem("WorldEdit_CT_Back").OnClick.Invoke();
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "Welcome");
        // Three more frames after reaching Welcome let the recent list and its items be built
        // before they are checked.
        TestEnv.Step(3);

        string tour = Path.Combine(root, "Tour.vrx");
        // The new project leads the recent list, and a controller item is registered under its
        // full path.
        Assert.Equal(tour, Singleton<ExperienceManager>.Instance.GetUserExperiences()[0].Path);
        Assert.NotNull(ControllerManager.Instance.GetItem(tour));
        ExperienceSourceTar saved = new ExperienceSourceTar();
        saved.Init(tour);
        Assert.Contains(room, saved.GetEnrichmentRawData().Keys);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NewProjectSaveBrowserRefusesTheNameOfAnExistingProject()
    {
        string root = TestEnv.Fresh();
        // The project Tour.vrx lies in the folder the browser opens.
        StartProject(root);
        FileBrowser browser = OpenNewProjectBrowser(root);
        InputField name = browser.transform.Find("FileBrowser_Items/Edit_Filename").GetComponent<InputField>();
        InputItem submit = browser.transform.Find("FileBrowser_Buttons/Button_Submit").GetComponent<InputItem>();
        // One frame after each change lets the browser re-check the name. "Tour 2" is free and
        // leaves submit enabled, while "Tour" matches the existing project and disables it.
        name.text = "Tour 2";
        TestEnv.Step(1);
        Assert.True(submit.Interactable);
        name.text = "Tour";
        TestEnv.Step(1);
        Assert.False(submit.Interactable);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PhotoWizardLaysThePicturesAndTheVideoOverTheStylesSlotsAndOpensTheStory()
    {
        string root = TestEnv.Fresh();
        Host.Scenes.RegisterAll();
        Load("Welcome");
        // A style package: its metadata and preview; its scene is the host's placeholder.
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "vrs"));
        // ZipArchiveMode.Create writes a new package. The using blocks close every entry and the
        // archive before the wizard reads it.
        using (ZipArchive style = ZipFile.Open(Path.Combine(Application.streamingAssetsPath, "vrs", "Garden.vrs"), ZipArchiveMode.Create))
        {
            using (StreamWriter metadata = new StreamWriter(style.CreateEntry("metadata.json").Open()))
                metadata.Write("{\"Name\":\"Garden\"}");
            using (Stream preview = style.CreateEntry("preview.jpg").Open())
                preview.Write(new Texture2D(64, 32).EncodeToJPG());
        }
        // The project folder setting points at root, so the wizard's save step writes Story.vrx
        // there.
        Singleton<SettingsManager>.Instance.SetSetting("MediaPaths", FileManager.FileBrowserFilter.VRXONLY.ToString(), root);
        // Two generated pictures and a two-second video from TestEnv.Video, passed to the wizard
        // as full paths.
        List<string> files = new List<string> { MediaFile(root, "a.jpg").FullPath, MediaFile(root, "b.jpg").FullPath, TestEnv.Video(Path.Combine(root, "c.mp4"), 2) };

        // The media step opens with the files chosen, the style step takes the package, the save step a name.
        UnityEngine.Object.FindObjectOfType<WelcomeSceneManager>().OpenPhotoWizard(files);
        TestEnv.Step(2);
        PhotoWizardFileBrowser wizardBrowser = UnityEngine.Object.FindObjectOfType<PhotoWizardFileBrowser>();
        // This first submit accepts the media step with the files passed in.
        ClickBrowserButton(wizardBrowser, "FileBrowser_Buttons/Button_Submit");
        TestEnv.Step(2);
        // The style step shows a new browser. Its first item button is taken as the Garden
        // package.
        wizardBrowser = UnityEngine.Object.FindObjectOfType<PhotoWizardFileBrowser>();
        wizardBrowser.GetComponentInChildren<VRMediaItemButton>().GetComponent<InputItem>().OnClick.Invoke();
        ClickBrowserButton(wizardBrowser, "FileBrowser_Buttons/Button_Submit");
        TestEnv.Step(2);
        FileBrowser browser = UnityEngine.Object.FindObjectOfType<FileBrowser>();
        browser.transform.Find("FileBrowser_Items/Edit_Filename").GetComponent<InputField>().text = "Story";
        ClickBrowserButton(browser, "FileBrowser_Buttons/Button_Submit");
        // Submitting the name saves the story and opens it in WorldEdit.
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "WorldEdit");

        string story = Path.Combine(root, "Story.vrx");
        Assert.True(File.Exists(story));
        Assert.NotNull(ControllerManager.Instance.GetItem(story));
        Experience experience = Singleton<Experience>.Instance;
        Guid roomId = Assert.Single(experience.GetRoomIDs());
        IRoomProps room = (IRoomProps)experience.GetEnrichment(roomId);
        // The wizard's room is read-only, has the style package as its background and loops at its
        // end.
        Assert.True(room.ReadOnly);
        Assert.IsType<VrsEnrichment>(experience.GetEnrichment(room.BackgroundMediaID));
        Assert.Equal(eFinalRoomAction.ActionLoop, room.FinalRoomAction);
        // The style's picture slots are read straight from the package, to compare against the
        // positions the wizard gave the containers.
        List<IEnrichmentProps> slots = VRSLoader.LoadVRS(Path.Combine(Application.streamingAssetsPath, "vrs", "Garden.vrs")).GetPossibleEnrichments(MediaType.Picture);
        List<double> offsets = new List<double>();
        HashSet<Vector3> usedSlots = new HashSet<Vector3>();
        // Each container must sit on a slot position. The positions are gathered in a set to count
        // distinct slots, and the start offsets of the items inside are collected in enumeration
        // order.
        foreach (Guid container in experience.EnumerateEnrichments(roomId, MediaType.EnrichmentContainer))
        {
            Assert.Contains(slots, slot => slot.Position == experience.GetEnrichment(container).Position);
            usedSlots.Add(experience.GetEnrichment(container).Position);
            foreach (Guid item in experience.EnumerateEnrichments(container))
                offsets.Add(experience.GetEnrichment(item).ArrangerStartOffset);
        }
        // The items play one after another. Each picture takes 5 seconds, so the offsets are 0, 5
        // and 10, with the video last.
        Assert.Equal(new List<double> { 0, 5, 10 }, offsets);
        // Three items over the style's three slots: one each.
        Assert.Equal(3, usedSlots.Count);
        // Two pictures of 5 s, then the video of 2 s.
        Assert.Equal(12, ((IEnrichmentProps)room).EndMarkerPosition, 1);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Helper that clicks a browser button by its path under the browser.
    /// </summary>
    private static void ClickBrowserButton(Component browser, string path)
    {
        // One frame is stepped first, so the browser has caught up with the previous text or
        // selection change before the button fires.
        TestEnv.Step(1);
        browser.transform.Find(path).GetComponent<InputItem>().Invoke_ClickExtern();
    }

    /// <summary>The welcome menu's new-project button opens the save browser in the folder it opened last for projects.</summary>
    private static FileBrowser OpenNewProjectBrowser(string root)
    {
        // The VRXONLY entry holds the folder last used for projects, so the browser opens in root.
        Singleton<SettingsManager>.Instance.SetSetting("MediaPaths", FileManager.FileBrowserFilter.VRXONLY.ToString(), root);
        ControllerManager.Instance.GetItem("Button_NewVRX").OnClick.Invoke();
        TestEnv.Step(2);
        return UnityEngine.Object.FindObjectOfType<FileBrowser>();
    }

    /// <summary>A sphere button's sub-button, as the user's click on it calls it.</summary>
    private static void ClickSubButton(string itemId, string subButtonId)
    {
        // The item is found by its id in ControllerManager, for example a room's Guid string or
        // "EDIT_" plus the room id.
        ClickSubButton(ControllerManager.Instance.GetItem(itemId), subButtonId);
    }

    /// <summary>
    /// Helper that calls the sub-button with the given id from the component's children.
    /// </summary>
    private static void ClickSubButton(Component item, string subButtonId)
    {
        // The true argument includes inactive children, so buttons of hidden menus are found.
        // Every button with a matching id is invoked, and an id that matches nothing does nothing;
        // only the caller's later assertions show it.
        foreach (SphereSubButton button in item.GetComponentsInChildren<SphereSubButton>(true))
        {
            if (button.Id == subButtonId)
            {
                button.InvokeCallback();
            }
        }
    }

    /// <summary>A new project from the welcome scene, saved empty first as the welcome scene does.</summary>
    private static Experience StartProject(string root)
    {
        // The host's scenes are registered before any scene is loaded by name.
        Host.Scenes.RegisterAll();
        Load("Welcome");
        Experience experience = Singleton<Experience>.Instance;
        // SaveExperience writes to the experience's FilePath, so the path is set first.
        experience.FilePath = Path.Combine(root, "Tour.vrx");
        ExperienceSerializer.SaveExperience(experience);
        return experience;
    }

    /// <summary>A new project with a hall and a garden, linked: each room holds a container with a door to the other.</summary>
    private static Experience StartProjectWithLinkedRooms(string root, out Guid hall, out Guid garden, out Guid toGarden, out Guid toHall)
    {
        Experience experience = StartProject(root);
        hall = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Hall.jpg"));
        garden = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(MediaFile(root, "Garden.jpg"));
        // ConnectRooms returns the two containers: toGarden lies in the hall and toHall in the
        // garden.
        experience.ConnectRooms(hall, garden, out toGarden, out toHall);
        return experience;
    }

    /// <summary>The world scene cube-maps picture rooms in the background.</summary>
    private static void WaitForCubemapping()
    {
        // Steps until the scene's CubemappingQueueManager stops running. The loaded scene must
        // hold one, since FindObjectOfType is used without a null check.
        TestEnv.StepUntil(() => !UnityEngine.Object.FindObjectOfType<CubemappingQueueManager>().Running);
    }

    private static void Load(string scene)
    {
        // SceneManager.LoadScene finishes on a later frame, so three frames are stepped before the
        // new scene is used.
        SceneManager.LoadScene(scene);
        TestEnv.Step(3);
    }

    /// <summary>
    /// Writes a generated JPG panorama to root plus name, and returns the FileManager's media file
    /// for it. A name with a subfolder needs that folder to exist already, as the callers ensure.
    /// </summary>
    private static VRMediaFile MediaFile(string root, string name)
    {
        // A coloured 2:1 panorama.
        Texture2D picture = new Texture2D(256, 128);
        // 256 × 128 pixels, one colour each. The colour depends only on the column i % 256.
        Color[] pixels = new Color[256 * 128];
        for (int i = 0; i < pixels.Length; i++)
        {
            // Red rises and blue falls across the width while green stays at 0.5. Column 0 is (0,
            // 0.5, 1) and column 255 is (1, 0.5, 0).
            pixels[i] = new Color((i % 256) / 255f, 0.5f, 1f - (i % 256) / 255f, 1f);
        }
        picture.SetPixels(pixels);
        string path = Path.Combine(root, name);
        File.WriteAllBytes(path, picture.EncodeToJPG());
        return Singleton<FileManager>.Instance.GetVRMediaFileFromPath(path);
    }
}
