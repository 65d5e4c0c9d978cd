/*
 * Keeps a room connector's prefab in step with its RoomConnectorEnrichment. Initialisation applies
 * the stored colour, its alpha and the preview transparency, shows the editable InputField, hides
 * the RoomConnectorName text and shortens the box collider. The public change methods repaint the
 * BackgroundImage, the input text or the RoomPreview material and write the new value back to the
 * enrichment; the container callbacks route into them. Update restores the enrichment's stored
 * scale once the player is past the Unloaded and ChangingState states while the object sits at
 * zero scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// AttributesManager for Room Connector Enrichment
/// </summary>
public class RoomConnectorEnrichmentAttributesManager : EnrichmentAttributesManager
{
    /// <summary>
    /// Never read.
    /// </summary>
    private Guid _enrichmentID = Guid.Empty;
    private Vector3 _origScale = Vector3.zero;

    /// <summary>
    /// Null when the base Enrichment is not a RoomConnectorEnrichment.
    /// </summary>
    public RoomConnectorEnrichment RoomConnectorEnrichment
    {
        get { return Enrichment as RoomConnectorEnrichment; }
    }

    public Player_RoomConnector RoomConnectorEnrichmentPlayer
    {
        get { return EnrichmentPlayer as Player_RoomConnector; }
    }

    public override void InitFromEnrichment(Guid roomID, Guid EnrichmentID)
    {
        base.InitFromEnrichment(roomID, EnrichmentID);
        InitComponents();
    }

    private void InitComponents()
    {
        _origScale = gameObject.transform.localScale;

        if (_containerViewModel != null)
        {
            _containerViewModel.UpdateBackground();
        }

        ContainerEnrichment containerEnrichment = _containerViewModel != null ? Singleton<Experience>.Instance.GetEnrichment(_containerViewModel.ContainerID) as ContainerEnrichment : null;
        if(_containerViewModel != null && containerEnrichment != null)
        {
            // The container is given zero scale whenever its ID resolves to a ContainerEnrichment.
            _containerViewModel.SetScale(Vector3.zero, true);
        }

        // ChangeBackgroundColor keeps the stored alpha, and the next call re-applies that same
        // alpha, so image, input text and model all end with the stored colour.
        ChangeBackgroundColor(RoomConnectorEnrichment.Color);
        ChangeBackgroundTransparentValue(RoomConnectorEnrichment.Color.a);
        ChangeTransparentValue(RoomConnectorEnrichment.Transparency);

        GameObject inputField = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "InputField");
        Singleton<GUIHelper>.Instance.ShowGameObject(inputField);
        GameObject textField = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "RoomConnectorName");
        Singleton<GUIHelper>.Instance.HideGameObject(textField);

        // Adjust BoxCollider Size
        BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            // Shrinks the collider's height by 25 local units each time InitComponents runs; for
            // example, (200, 60, 1) becomes (200, 35, 1).
            boxCollider.size = new Vector3(boxCollider.size.x, boxCollider.size.y - 25, boxCollider.size.z);
        }
    }

    public void ChangeBackgroundColor(Color color)
    {
        GameObject backgroundImageGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "BackgroundImage");
        GameObject inputField = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "InputField");
        // Nothing changes, the model included, unless both children and the enrichment exist.
        if (backgroundImageGameObject != null && inputField != null && RoomConnectorEnrichment != null)
        {
            RawImage backgroundRawimage = backgroundImageGameObject.GetComponent<RawImage>();
            InputField backgroundInputField = inputField.GetComponent<InputField>();

            if (backgroundRawimage != null && backgroundInputField != null)
            {
                // The incoming alpha is replaced by the stored one: picking (1,0,0,1) with a
                // stored alpha of 0.3 gives (1,0,0,0.3) on the image, the input text and the
                // model.
                color.a = RoomConnectorEnrichment.Color.a;
                backgroundRawimage.color = color;
                backgroundInputField.textComponent.color = color;
                RoomConnectorEnrichment.Color = color;
            }
        }
    }

    public void ChangeBackgroundTransparentValue(float value)
    {
        GameObject backgroundImageGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "BackgroundImage");
        GameObject inputField = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "InputField");
        if (backgroundImageGameObject != null && inputField != null && RoomConnectorEnrichment != null)
        {
            RawImage backgroundRawimage = backgroundImageGameObject.GetComponent<RawImage>();
            InputField backgroundInputField = inputField.GetComponent<InputField>();

            if (backgroundRawimage != null && backgroundInputField != null)
            {
                // Starts from the image's current colour rather than the model's, so only alpha
                // changes: (1,0,0,0.3) with a value of 0.8 becomes (1,0,0,0.8).
                Color newColor = backgroundRawimage.color;
                newColor.a = value;
                backgroundRawimage.color = newColor;
                backgroundInputField.textComponent.color = newColor;
                RoomConnectorEnrichment.Color = newColor;
            }
        }
    }

    public override void OnContainerBackgroundColorChangedClicked(Color newColor)
    {
        ChangeBackgroundColor(newColor);
    }

    public override void OnContainerBackgroundTransparentValueChangedClicked(float value)
    {
        ChangeBackgroundTransparentValue(value);
    }

    public override void OnTransparentValueChangedClicked(float value)
    {
        ChangeTransparentValue(value);
    }

    public void ChangeTransparentValue(float value)
    {
        GameObject roomPreview = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "RoomPreview");
        if (roomPreview != null && RoomConnectorEnrichment != null)
        {
            Renderer rend = roomPreview.GetComponent<Renderer>();
            if (rend != null)
            {
                // Only the preview's alpha changes; its RGB is left as it is.
                Color color = rend.material.color;
                color.a = value;
                rend.material.color = color;
            }
        }
        // Stored even when the RoomPreview child or its renderer is missing.
        if (RoomConnectorEnrichment != null)
        {
            RoomConnectorEnrichment.Transparency = value;
        }
    }

    public void Update()
    {
        if (RoomConnectorEnrichmentPlayer != null
            && RoomConnectorEnrichmentPlayer.CurrentPlayState != PlayMachine.PlayState.Unloaded
            && RoomConnectorEnrichmentPlayer.CurrentPlayState != PlayMachine.PlayState.ChangingState
            && gameObject.transform.localScale == Vector3.zero)
        {
            // The stored Scale is applied with the true flag whatever its value, then UpdateSize
            // runs.
            SetScale(Enrichment.Scale, true);
            UpdateSize();
        }
    }
}
