/*
 * Gives lazy, cached access to one named child of a controller item and to that child's Renderer,
 * Material, RawImage and Image. Each getter looks its object up on first use and reuses the stored
 * result after that. The Material getter also puts a private copy of the material onto the
 * renderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerItemComponents
{
	private GameObject _controllerItem;
	private string _gameObjectName = string.Empty;

	private GameObject _gameObject;
	private Renderer _renderer;
	private Material _material;
	private RawImage _rawImage;
	private Image _image;


	public ControllerItemComponents(GameObject controllerItem, string gameObjectName)
	{
		_controllerItem = controllerItem;
		_gameObjectName = gameObjectName;
	}

	public GameObject ComponentGameObject
	{
		get
		{
			if (_gameObject == null && _controllerItem != null)
			{
                _gameObject = Singleton<GUIHelper>.Instance.FindInactiveObject(_controllerItem, _gameObjectName, false);
			}
			return _gameObject;
		}
	}

	public Material ComponentMaterial
	{
		get
		{
			if (_material == null && ComponentRenderer != null)
			{
				// Copies the renderer's material and assigns the copy back, so later edits through
				// ComponentMaterial change only this renderer's new material.
				_material = new Material(ComponentRenderer.material);
				ComponentRenderer.material = _material;
			}

			return _material;
		}
	}

	public Renderer ComponentRenderer
	{
		get
		{
			if (_renderer == null && ComponentGameObject != null)
			{
				_renderer = ComponentGameObject.GetComponent<Renderer>();
			}

			return _renderer;
		}
	}

	public RawImage ComponentRawImage
	{
		get
		{
			if (_rawImage == null)
			{
				_rawImage = ComponentGameObject.GetComponent<RawImage>();
			}

			return _rawImage;
		}
	}

	public Image ComponentImage
	{
		get
		{
			if (_image == null)
			{
				_image = ComponentGameObject.GetComponent<Image>();
			}

			return _image;
		}
	}


}
