using System;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The scenes' content as blank placeholders: each object named as the program's code looks it
    /// up, with the components it gets from it, inactive where the code clones it as a template.
    /// No art: a plain Material where the code reads one, blank textures in the icons.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The objects kept over scene loads: the controller with its item templates and icons, the
        /// file browsers' managers, the cleaner of the temporary files. Built by whichever scene
        /// loads first.
        /// </summary>
        static void BuildKeptObjects()
        {
            if (GameObject.Find("Controller") != null)
                return;
            GameObject controller = Inactive(null, "Controller");
            UnityEngine.Object.DontDestroyOnLoad(controller);
            controller.AddComponent<ControllerItemFactory>();
            controller.AddComponent<ControllerManager>();
            Node(controller, "Headline", typeof(Text));
            Node(controller, "Subline", typeof(Text));
            SphereTemplate<SettingsControl>(controller, "TemplateSettingsControl");
            SphereTemplate<VRXControl>(controller, "TemplateVRXControl");
            SphereTemplate<RoomEditControl>(controller, "TemplateRoomEditControl");
            GameObject room = SphereTemplate<RoomControl>(controller, "TemplateRoomControl");
            Node(Node(room, "ButtonSubDescription"), "NameEdit", typeof(InputField));
            StaticButtonTemplate(room, "BorderBtnConnect");
            StaticButtonTemplate(room, "BorderBtnDisconnect");
            GameObject play = SphereTemplate<PlaySceneControl>(controller, "TemplatePlaySceneControl");
            Node(play, "BorderSphere", typeof(Image));
            StaticButtonTemplate(controller, "TemplateStaticButton");
            Template(controller, "TemplateSeparator", typeof(Separator));
            GameObject mediaFile = Template(controller, "TemplateMediaFileButton", typeof(InputItem), typeof(MediaFileButton));
            Renderer(Node(mediaFile, "BorderSphere"));
            GameObject icons = Template(controller, "Icons");
            foreach (string icon in new[] { "circlefull", "circlehandle", "vrstudio_colorscheme2" })
                Node(icons, icon, typeof(RawImage)).GetComponent<RawImage>().texture = new Texture2D(2, 2);
            controller.SetActive(true);

            GameObject fileManager = Inactive(null, "FileManager");
            UnityEngine.Object.DontDestroyOnLoad(fileManager);
            fileManager.AddComponent<FileManager>();
            FileBrowser browser = BrowserTemplate<FileBrowser>(fileManager, "FileBrowser");
            Listen(browser.gameObject, "Headline_Area/Button_FilterPicture", browser.OnBtnFilterPicture);
            Listen(browser.gameObject, "Headline_Area/Button_FilterVideo", browser.OnBtnFilterVideo);
            Listen(browser.gameObject, "Headline_Area/Button_Filter360", browser.OnBtnFilter360);
            Listen(browser.gameObject, "FileBrowser_Buttons/Button_SubmitFolder", browser.OnSubmitFolder);
            Node(Find(browser.gameObject, "FileBrowser_Items"), "Edit_Filename", typeof(InputField));
            BrowserButtons(browser.gameObject, browser.OnSubmit, browser.OnCancel, browser.OnBtnHome, browser.OnBtnUp,
                browser.BeginMoveLeft, browser.EndMoveLeft, browser.BeginMoveRight, browser.EndMoveRight);
            fileManager.SetActive(true);

            GameObject wizardFileManager = Inactive(null, "PhotoWizardFileManager");
            UnityEngine.Object.DontDestroyOnLoad(wizardFileManager);
            wizardFileManager.AddComponent<PhotoWizardFileManager>();
            PhotoWizardFileBrowser wizardBrowser = BrowserTemplate<PhotoWizardFileBrowser>(wizardFileManager, "PhotoWizardFileBrowser");
            BrowserButtons(wizardBrowser.gameObject, wizardBrowser.OnSubmit, wizardBrowser.OnCancel, wizardBrowser.OnBtnHome, wizardBrowser.OnBtnUp,
                wizardBrowser.BeginMoveLeft, wizardBrowser.EndMoveLeft, wizardBrowser.BeginMoveRight, wizardBrowser.EndMoveRight);
            wizardFileManager.SetActive(true);

            // Removes the projects' unpacked files when the program quits.
            UnityEngine.Object.DontDestroyOnLoad(Node(null, "DeleteTempHelper", typeof(DeleteTempHelper)));
        }

        /// <summary>A sphere-button item: its control, the sub-buttons' background, the icon and the tooltip.</summary>
        static GameObject SphereTemplate<T>(GameObject parent, string name) where T : Component
        {
            GameObject template = Template(parent, name, typeof(RectTransform), typeof(InputItem));
            Node(template, "ActiveSphereButtonBackground", typeof(Image));
            Node(template, "Icon", typeof(RawImage));
            GameObject toolTip = Node(template, "ToolTippBackground");
            Node(toolTip, "TTText", typeof(Text));
            Node(toolTip, "TTSubText", typeof(Text));
            template.AddComponent<T>();
            return template;
        }

        static void StaticButtonTemplate(GameObject parent, string name)
        {
            GameObject button = Template(parent, name, typeof(InputItem));
            Renderer(Node(button, "Sphere"));
            button.AddComponent<StaticButton>();
        }

        /// <summary>A file browser's layout: the headline, the buttons, the item area with its cell template and movers.</summary>
        static T BrowserTemplate<T>(GameObject manager, string name) where T : Component
        {
            GameObject browser = Template(manager, name);
            GameObject headline = Node(browser, "Headline_Area");
            Node(headline, "Title_FileBrowser", typeof(Text));
            Node(headline, "Title_FolderName", typeof(Text));
            GameObject buttons = Node(browser, "FileBrowser_Buttons");
            Node(Node(buttons, "Button_Submit", typeof(InputItem)), "Text", typeof(Text));
            GameObject items = Node(browser, "FileBrowser_Items", typeof(RectTransform));
            ((RectTransform)items.transform).sizeDelta = new Vector2(900, 600);
            GameObject cell = Node(items, "Template_VRMediaitem", typeof(RectTransform), typeof(InputItem), typeof(VRMediaItemButton));
            ((RectTransform)cell.transform).sizeDelta = new Vector2(300, 200);
            Node(items, "Button_MoverLeft", typeof(RectTransform), typeof(InputItem));
            Node(items, "Button_MoverRight", typeof(RectTransform), typeof(InputItem));
            return browser.AddComponent<T>();
        }

        /// <summary>The handlers that the browser's buttons call, as the scene file holds them.</summary>
        static void BrowserButtons(GameObject browser, UnityAction submit, UnityAction cancel, UnityAction home, UnityAction up,
            UnityAction beginLeft, UnityAction endLeft, UnityAction beginRight, UnityAction endRight)
        {
            Listen(browser, "FileBrowser_Buttons/Button_Submit", submit);
            Listen(browser, "FileBrowser_Buttons/Button_Cancel", cancel);
            Listen(browser, "Headline_Area/Button_Home", home);
            Listen(browser, "Headline_Area/Button_Up", up);
            InputItem left = Find(browser, "FileBrowser_Items/Button_MoverLeft").GetComponent<InputItem>();
            UnityEventTools.AddPersistentListener(left.OnDown, beginLeft);
            UnityEventTools.AddPersistentListener(left.OnEndOfClick, endLeft);
            InputItem right = Find(browser, "FileBrowser_Items/Button_MoverRight").GetComponent<InputItem>();
            UnityEventTools.AddPersistentListener(right.OnDown, beginRight);
            UnityEventTools.AddPersistentListener(right.OnEndOfClick, endRight);
        }

        /// <summary>The room editor's templates (TemplateManager finds the active root "Templates") and its main canvas with the add buttons.</summary>
        static void BuildEditContent(EditEventManager events)
        {
            GameObject templates = Inactive(null, "Templates");
            GameObject container = Template(templates, "EnrichmentContainer");
            GameObject controls = SphereTemplate<EnrichmentControl>(container, "Ctrls_Enrichment");
            controls.AddComponent<EnrichmentContainerDragController>();
            Node(container, "ChildContainer");
            Node(container, "ContainerBackground", typeof(RawImage));
            // The scaling knob: dragging it (InputItem's drag events) scales the container.
            GameObject knob = Node(Node(container, "Ctrls_Scale"), "DragKnobCR", typeof(InputItem));
            EnrichmentScaleDragController drag = knob.AddComponent<EnrichmentScaleDragController>();
            drag.DragKnobTypeValue = EnrichmentScaleDragController.DragKnobType.Center;
            UnityEventTools.AddPersistentListener(knob.GetComponent<InputItem>().OnDragMove, drag.OnDrag);
            UnityEventTools.AddPersistentListener(knob.GetComponent<InputItem>().OnDragEnd, drag.OnDragEnd);
            GameObject text = Template(templates, "TextEnrichment");
            Node(text, "InputField", typeof(InputField));
            Node(text, "Text", typeof(Text));
            Template(templates, "PictureEnrichment");
            Template(templates, "AudioEnrichment");
            Template(templates, "VideoEnrichment");
            Template(templates, "OrientationMarker");
            Node(Template(templates, "RoomConnector"), "BackgroundImage", typeof(RawImage), typeof(InputItem));
            Renderer(Template(templates, "360Sphere"));
            Template(templates, "360Cube6S");
            GameObject field = Template(templates, "InputField", typeof(InputField), typeof(InputItem));
            field.GetComponent<InputField>().textComponent = Node(field, "Text", typeof(Text)).GetComponent<Text>();
            templates.SetActive(true);

            GameObject canvas = Inactive(null, "MainCanvas", typeof(Canvas));
            canvas.tag = "MainCanvas";
            Listen(canvas, "Button_AddText", events.AddTextEnrichment);
            Listen(canvas, "Button_AddPicture", events.AddPictureEnrichment);
            Listen(canvas, "Button_AddAudio", events.AddAudioEnrichment);
            Listen(canvas, "Button_AddVideo", events.AddVideoEnrichment);
            canvas.SetActive(true);
        }

        /// <summary>
        /// The play scene's world: the canvas with the templates that PlaySceneManager hands to the
        /// player, the player spheres, the fade and the live presentation's network manager.
        /// </summary>
        static void BuildPlayContent()
        {
            GameObject world = Inactive(null, "World");
            GameObject templates = Node(Node(world, PlaySceneManager.GuiCanvas), PlaySceneManager.TemplateContainerName);
            Node(templates, "EnrichmentRoom");
            Node(templates, "EnrichmentTransparentSphere");
            Node(templates, "PermanentPlayer");
            GameObject container = Node(templates, "EnrichmentContainer");
            Node(container, "ChildContainer");
            Node(container, "ContainerBackground", typeof(RawImage));
            Renderer(Node(templates, "PictureEnrichment"));
            Node(Node(templates, "AudioEnrichment"), "PlayAtPosition", typeof(AudioSource));
            Renderer(Node(templates, "360Sphere"));
            Node(templates, "VideoEnrichment");
            GameObject text = Node(templates, "TextEnrichment");
            Node(text, "InputField", typeof(InputField));
            Node(text, "Text", typeof(Text));
            Node(Node(templates, "RoomConnector"), "BackgroundImage", typeof(RawImage), typeof(InputItem));
            GameObject minimize = Node(templates, "EnrichmentMinimizeBtn");
            Node(minimize, "Button", typeof(InputItem), typeof(MinimizeButton));
            Node(minimize, "EnrichmentMinimizeBtnFg", typeof(RawImage));
            // The controls' hover area is the manager's own collider and InputItem.
            GameObject interaction = Node(templates, "Ctrls_EnrichmentInteraction", typeof(BoxCollider), typeof(InputItem), typeof(EnrichmentControlsManager));
            foreach (string button in new[] { "EnrichmentVideoPlayBtn", "EnrichmentVideoPauseBtn", "EnrichmentVideoReplayBtn", "EnrichmentLinkBtn" })
                Node(interaction, button, typeof(BoxCollider), typeof(RawImage), typeof(InputItem));
            foreach (string player in new[] { PlaySceneManager.FullPlayerName, PlaySceneManager.FullPlayerLeftName, PlaySceneManager.FullPlayerRightName,
                PlaySceneManager.HalfPlayerName, PlaySceneManager.HalfPlayerLeftName, PlaySceneManager.HalfPlayerRightName,
                PlaySceneManager.FlatPlayerName, PlaySceneManager.FlatPlayerLeftName, PlaySceneManager.FlatPlayerRightName })
                Renderer(Node(world, player));
            world.SetActive(true);

            GameObject cameras = Inactive(null, PlaySceneManager.CameraContainerName);
            Node(cameras, PlaySceneManager.MainCameraLeftName, typeof(Camera)).tag = "MainCamera";
            Node(cameras, PlaySceneManager.MainCameraRightName, typeof(Camera));
            cameras.SetActive(true);

            // The fade's clip: one second, its events calling the transition's three steps.
            GameObject fade = Inactive(null, "BWFade");
            AnimationClip clip = new AnimationClip { name = "BWFade", length = 1f };
            clip.AddEvent(new AnimationEvent { time = 0f, functionName = "OnTransitionStart" });
            clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnTransitionMid" });
            clip.AddEvent(new AnimationEvent { time = 1f, functionName = "OnTransitionEnd" });
            Animation animation = fade.AddComponent<Animation>();
            animation.AddClip(clip, clip.name);
            animation.clip = clip;
            fade.AddComponent<BWFadeTransition>().Animation = animation;
            fade.SetActive(true);

            GameObject networking = Inactive(null, "Networking");
            Template(networking, "NetworkManager", typeof(NetworkManager), typeof(NetworkStateMachine));
            networking.SetActive(true);
        }

        /// <summary>
        /// A style package's 3D scene, as the engine loads it from the package: blank, with the
        /// "Enrichments" object holding the three picture slots around the viewer that the photo
        /// wizard lays the photos over.
        /// </summary>
        static GameObject BuildStyleScene()
        {
            GameObject scene = Inactive(null, "StyleScene");
            GameObject enrichments = Node(scene, "Enrichments");
            foreach (float angle in new[] { -60f, 0f, 60f })
            {
                GameObject slot = Node(enrichments, "PictureOrVideo_PlaceHolder");
                slot.transform.SetPositionAndRotation(Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, 0f, 4f), Quaternion.Euler(0f, angle, 0f));
            }
            return scene;
        }

        /// <summary>A camera tagged MainCamera, as every scene holds one.</summary>
        static void MainCamera()
        {
            Node(null, "Main Camera", typeof(Camera)).tag = "MainCamera";
        }

        /// <summary>
        /// An inactive object with its components: as the engine does when it loads a scene, the
        /// components wake only when the object is activated, once the content under it is built.
        /// </summary>
        static GameObject Inactive(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            foreach (Type component in components)
                go.AddComponent(component);
            return go;
        }

        static GameObject Node(GameObject parent, string name, params Type[] components)
        {
            GameObject go = Inactive(parent, name, components);
            go.SetActive(true);
            return go;
        }

        /// <summary>An object that the code clones and that the scene keeps hidden.</summary>
        static GameObject Template(GameObject parent, string name, params Type[] components)
        {
            return Inactive(parent, name, components);
        }

        static void Renderer(GameObject go)
        {
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
        }

        /// <summary>Finds the object at path under root, making the missing ones.</summary>
        static GameObject Find(GameObject root, string path)
        {
            foreach (string name in path.Split('/'))
            {
                Transform child = root.transform.Find(name);
                root = child != null ? child.gameObject : Node(root, name);
            }
            return root;
        }

        /// <summary>A button (InputItem) at path whose click calls handler, as a serialized listener.</summary>
        static void Listen(GameObject root, string path, UnityAction handler)
        {
            GameObject button = Find(root, path);
            InputItem item = button.GetComponent<InputItem>() ?? button.AddComponent<InputItem>();
            UnityEventTools.AddPersistentListener(item.OnClick, handler);
        }
    }
}
