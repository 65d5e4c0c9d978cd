using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Host
{
    /// <summary>
    /// The engine's part of the scenes: for each scene name that LevelManager and the scene managers
    /// load and that has a program class to hold, the root objects and program components the
    /// scene needs to start, and the content that the code finds in it (SceneContent.cs).
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The player's first scene: its start check, then PlayerWelcome or PlayerPlay.</summary>
        public const string PlayerStart = "PlayerInitialize";
        /// <summary>The editor's first scene (named here; LevelManager loads none for it): its start check, then Welcome.</summary>
        public const string EditorStart = "Initialize";
        /// <summary>The UDP port on which the play scene's IdMulticastListener hears second-screen devices make themselves known.</summary>
        public const int IdListenerPort = 18217;

        /// <summary>Registers every scene with the engine stand-in.</summary>
        public static void RegisterAll()
        {
            Register(PlayerStart, () => BuildStart("PlayerInitChecker", string.Empty));
            Register(EditorStart, () => BuildStart("InitChecker", "Create"));

            // The editor's scenes.
            Register("Intro", BuildIntro);
            Register("Welcome", BuildWelcome);
            Register("PhotoWizard", () => Root<PhotoStoryWizardSceneManager>("PhotoWizard"));
            Register("WorldEdit", BuildWorldEdit);
            Register("Edit", BuildEdit);

            // The player's scenes; the play scene has cameras of its own (BuildPlayContent).
            Register("PlayerIntro", () => Root<IntroSceneHelper>("IntroSceneHelper"));
            Register("PlayerWelcome", BuildPlayerWelcome);
            SceneManager.RegisterScene("PlayerPlay", BuildPlayerPlay);

            // What a style package's 3D scene holds.
            AssetBundle.RegisterScene(BuildStyleScene);
        }

        /// <summary>
        /// A start scene: the InitCheck object, named as InitCheck tells the editor from the player,
        /// with its Host field, and the LevelManager that InitCheck finds with FindObjectOfType.
        /// </summary>
        static void BuildStart(string checkerName, string host)
        {
            Root<InitCheck>(checkerName, check => SetField(check, "Host", host));
            Root<LevelManager>("LevelManager");
        }

        /// <summary>The intro: its manager and the video tagged Intro_Player, a blank clip of three seconds that plays on awake.</summary>
        static void BuildIntro()
        {
            Root<IntroSceneManager>("IntroSceneManager");
            GameObject intro = Inactive(null, "IntroPlayer", typeof(VideoPlayer));
            intro.tag = "Intro_Player";
            intro.GetComponent<VideoPlayer>().clip = new VideoClip { name = "Intro", length = 3.0 };
            intro.SetActive(true);
        }

        /// <summary>The start menu; its child "PhotoWizard" holds the wizard that the menu and the command line open.</summary>
        static void BuildWelcome()
        {
            WelcomeSceneManager manager = Root<WelcomeSceneManager>("WelcomeSceneManager");
            Child<PhotoStoryWizardSceneManager>(manager.gameObject, "PhotoWizard");
        }

        /// <summary>The room overview, with the cube-mapping queue it finds with FindObjectOfType.</summary>
        static void BuildWorldEdit()
        {
            Root<WorldSceneManager>("WorldSceneManager");
            Root<CubemappingQueueManager>("CubemappingQueueManager");
        }

        /// <summary>
        /// The room editor. EditSceneManager is a Singleton that WorldEdit makes and that builds the
        /// room when this scene loads; it parents the room's containers under the object tagged
        /// "EnrichmentSphere" and clones them from the templates.
        /// </summary>
        static void BuildEdit()
        {
            BuildEditContent(Root<EditEventManager>("EditEventManager"));
            new GameObject("EnrichmentSphere").tag = "EnrichmentSphere";
        }

        /// <summary>The player's start menu, with the live-presentation listener that ExperienceManager finds with FindObjectOfType.</summary>
        static void BuildPlayerWelcome()
        {
            Root<WelcomePlayerSceneManager>("WelcomePlayerSceneManager");
            Root<PlayerEventManager>("PlayerEventManager");
            Root<PresentationListener>("PresentationListener");
        }

        /// <summary>
        /// The play scene's entry, with the live-presentation notifier that PlaySceneManager finds
        /// with FindObjectOfType and the listener whose devices it notifies.
        /// </summary>
        static void BuildPlayerPlay()
        {
            BuildKeptObjects();
            BuildPlayContent();
            Root<PlaySceneHelper>("PlaySceneHelper");
            Root<PresentationNotifier>("PresentationNotifier");
            Root<IdMulticastListener>("IdMulticastListener", listener => listener.ListenerPort = IdListenerPort);
        }

        /// <summary>A scene with the kept objects (built by the first scene that loads), a main camera and its own objects.</summary>
        static void Register(string name, Action build)
        {
            SceneManager.RegisterScene(name, () =>
            {
                BuildKeptObjects();
                MainCamera();
                build();
            });
        }

        static T Root<T>(string name, Action<T> serializedFields = null) where T : MonoBehaviour
        {
            return Child(null, name, serializedFields);
        }

        /// <summary>
        /// An object with one component. As the engine does when it loads a scene, the component's
        /// serialized fields are set before its Awake: the object is activated only afterwards.
        /// </summary>
        static T Child<T>(GameObject parent, string name, Action<T> serializedFields = null) where T : MonoBehaviour
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            T component = go.AddComponent<T>();
            if (serializedFields != null)
                serializedFields(component);
            go.SetActive(true);
            return component;
        }

        static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
