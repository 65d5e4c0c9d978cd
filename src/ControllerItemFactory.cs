/*
 * Clones hidden template objects into new controller items of a requested type. CreateItemInstance
 * maps the item type to one Create…Instance method, which reads a template getter, instantiates
 * that template under the factory's own GameObject and returns the item component from the clone,
 * then gives the item its Id. The templates are children of the same GameObject; they are found by
 * fixed names on first use, deactivated and cached in the fields below. A missing template, a
 * missing component or an unmapped type yields null.
 */
using UnityEngine;

public class ControllerItemFactory : MonoBehaviour
{
    /// <summary>
    /// Root searched for templates; TeamplatesParentObject sets it lazily to this component's own
    /// GameObject.
    /// </summary>
    private GameObject _templatesParentObject;

    /// <summary>
    /// Template cache, one field per item type; each stays null until its getter first finds the
    /// named child.
    /// </summary>
    private GameObject _templateStaticButton;
    private GameObject _templateSeparator;
    private GameObject _templateVRXControl;
    private GameObject _templateRoomControl;
    private GameObject _templateRoomEditControl;
    private GameObject _templateMediaFileButton;
    private GameObject _templatePlaySceneControl;
    private GameObject _templateSettingsControl;
    /// <summary>
    /// Empty constructor; Unity creates MonoBehaviours itself, and every field here is filled
    /// lazily by the getters afterwards.
    /// </summary>
    public ControllerItemFactory()
    {
	}

    /// <summary>
    /// Returns a new clone of the template for type with its Id set, or null. Example:
    /// CreateItemInstance(ItemType.Room, "r1") runs CreateRoomControlInstance, which finds and
    /// hides "TemplateRoomControl", clones it under this object and returns its RoomControl;
    /// SetId("r1") then runs on it. Id defaults to an empty string.
    /// </summary>
    public ControllerItem CreateItemInstance(ControllerItem.ItemType type, string Id = "")
    {
        ControllerItem controllerItem = null;

        switch (type)
        {
            case ControllerItem.ItemType.Button:
                controllerItem = CreateStaticButtonInstance();
                break;
            case ControllerItem.ItemType.Separator:
                controllerItem = CreateSeparatorInstance();
                break;
            case ControllerItem.ItemType.VRX:
                controllerItem = CreateVRXControlInstance();
                break;
            case ControllerItem.ItemType.Room:
                controllerItem = CreateRoomControlInstance();
                break;
            case ControllerItem.ItemType.RoomEdit:
                controllerItem = CreateRoomEditControlInstance();
                break;
            case ControllerItem.ItemType.MediaFile:
                controllerItem = CreateMediaFileButtonInstance();
                break;
            case ControllerItem.ItemType.PlaySceneControl:
                controllerItem = CreatePlaySceneControlInstance();
                break;
            case ControllerItem.ItemType.SettingsControl:
                controllerItem = CreateSettingsControlInstance();
                break;
            // Types without a case here leave controllerItem null, so no Id is set and null is
            // returned.
            default:
                break;
        }

        if (controllerItem != null)
        {
            controllerItem.SetId(Id);
        }

        return controllerItem;
    }

    /// <summary>
    /// Each template getter searches the templates root once for its fixed child name, deactivates
    /// the match so the template itself stays hidden, and caches it. Later calls return the cached
    /// object until Unity destroys it; the null check then makes the getter search again.
    /// </summary>
    private GameObject TemplateSeparator
    {
		get
		{
            if (_templateSeparator == null && TeamplatesParentObject != null)
            {
                _templateSeparator = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplateSeparator", false);
				// FindInactiveObject returns null when the named child is absent; the getter then
				// gives null, and so does CreateItemInstance. Each template getter below does the same.
				if (_templateSeparator != null) _templateSeparator.SetActive(false);
            }

            return _templateSeparator;
        }
    }

    private GameObject TemplateStaticButton
    {
        get
        {
            if (_templateStaticButton == null && TeamplatesParentObject != null)
            {
                _templateStaticButton = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplateStaticButton", false);
                if (_templateStaticButton != null) _templateStaticButton.SetActive(false);
            }

            return _templateStaticButton;
        }
    }

    private GameObject TemplateVRXControl
    {
        get
        {
            if (_templateVRXControl == null && TeamplatesParentObject != null)
            {
                _templateVRXControl = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplateVRXControl", false);
                if (_templateVRXControl != null) _templateVRXControl.SetActive(false);
            }

            return _templateVRXControl;
        }
    }

    private GameObject TemplateRoomControl
    {
        get
        {
            if (_templateRoomControl == null && TeamplatesParentObject != null)
            {
                _templateRoomControl = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplateRoomControl", false);
                if (_templateRoomControl != null) _templateRoomControl.SetActive(false);
            }

            return _templateRoomControl;
        }
    }

    private GameObject TemplateRoomEditControl
    {
        get
        {
            if (_templateRoomEditControl == null && TeamplatesParentObject != null)
            {
                _templateRoomEditControl = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplateRoomEditControl", false);
                if (_templateRoomEditControl != null) _templateRoomEditControl.SetActive(false);
            }

            return _templateRoomEditControl;
        }
    }

    private GameObject TemplateMediaFileButton
    {
        get
        {
            if (_templateMediaFileButton == null && TeamplatesParentObject != null)
            {
                // Media file buttons use the "TemplateMediaFileButton" child; if it is absent,
                // CreateItemInstance(ItemType.MediaFile) returns null.
                _templateMediaFileButton = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplateMediaFileButton", false);
                if (_templateMediaFileButton != null) _templateMediaFileButton.SetActive(false);
            }

            return _templateMediaFileButton;
        }
    }

    private GameObject TemplatePlaySceneControl
    {
        get
        {
            if (_templatePlaySceneControl == null && TeamplatesParentObject != null)
            {
                _templatePlaySceneControl = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplatePlaySceneControl", false);
                if (_templatePlaySceneControl != null) _templatePlaySceneControl.SetActive(false);
            }

            return _templatePlaySceneControl;
        }
    }

    private GameObject TemplateSettingsControl
    {
        get
        {
            if (_templateSettingsControl == null && TeamplatesParentObject != null)
            {
                _templateSettingsControl = Singleton<GUIHelper>.Instance.FindInactiveObject(TeamplatesParentObject, "TemplateSettingsControl", false);
                if (_templateSettingsControl != null) _templateSettingsControl.SetActive(false);
            }

            return _templateSettingsControl;
        }
    }

    /// <summary>
    /// Returns the factory's own GameObject, so templates must be its descendants; the cached field
    /// is refilled whenever it reads as null.
    /// </summary>
    private GameObject TeamplatesParentObject
    {
        get
        {
			if (_templatesParentObject == null)
			{
				_templatesParentObject = gameObject;
			}

            return _templatesParentObject;
        }
    }

    /// <summary>
    /// Each Create…Instance method follows this pattern. The Unity bool test on the template fails
    /// for null or destroyed objects. The clone is parented to this factory's transform next to the
    /// templates. GetComponent gives null when the template lacks the expected script.
    /// </summary>
    private StaticButton CreateStaticButtonInstance()
    {
        if (TemplateStaticButton)
        {
            // Instantiate copies the template's inactive state, so the clone stays hidden and runs
            // no Update until a caller activates it.
            GameObject gameObject = GameObject.Instantiate(TemplateStaticButton, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<StaticButton>();
            }
        }

        return null;
    }

    private Separator CreateSeparatorInstance()
    {
        if (TemplateSeparator)
        {
            GameObject gameObject = GameObject.Instantiate(TemplateSeparator, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<Separator>();
            }
        }

        return null;
    }

    private VRXControl CreateVRXControlInstance()
    {
        if (TemplateVRXControl)
        {
            GameObject gameObject = GameObject.Instantiate(TemplateVRXControl, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<VRXControl>();
            }
        }

        return null;
    }

    private RoomControl CreateRoomControlInstance()
    {
        if (TemplateRoomControl)
        {
            GameObject gameObject = GameObject.Instantiate(TemplateRoomControl, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<RoomControl>();
            }
        }

        return null;
    }

    /// <summary>
    /// Clones the room-edit template; the result is null when "TemplateRoomEditControl" is absent
    /// or has no RoomEditControl component.
    /// </summary>
    private RoomEditControl CreateRoomEditControlInstance()
    {
        if (TemplateRoomEditControl)
        {
            GameObject gameObject = GameObject.Instantiate(TemplateRoomEditControl, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<RoomEditControl>();
            }
        }

        return null;
    }

    private MediaFileButton CreateMediaFileButtonInstance()
    {
        if (TemplateMediaFileButton)
        {
            // The local named gameObject shadows the inherited property, so base.gameObject is
            // needed to reach the factory's own object for the parent.
            GameObject gameObject = GameObject.Instantiate(TemplateMediaFileButton, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<MediaFileButton>();
            }
        }

        return null;
    }

    private PlaySceneControl CreatePlaySceneControlInstance()
    {
        if (TemplatePlaySceneControl)
        {
            GameObject gameObject = GameObject.Instantiate(TemplatePlaySceneControl, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<PlaySceneControl>();
            }
        }

        return null;
    }

    /// <summary>
    /// Last mapping: ItemType.SettingsControl clones the "TemplateSettingsControl" child and
    /// returns its SettingsControl component, or null.
    /// </summary>
    private SettingsControl CreateSettingsControlInstance()
    {
        if (TemplateSettingsControl)
        {
            GameObject gameObject = GameObject.Instantiate(TemplateSettingsControl, base.gameObject.transform);
            if (gameObject != null)
            {
                return gameObject.GetComponent<SettingsControl>();
            }
        }

        return null;
    }

}
