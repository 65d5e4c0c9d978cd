/*
 * Binds a text enrichment's data to an InputField and a Text component found under this object.
 * Initialization copies content, font size, colour with its transparency, and alignment into the
 * UI, and routes every edit back into the enrichment. The colour and transparency handlers update
 * the UI text and the enrichment separately, keeping alpha apart from the colour choice, and the
 * stored width, height and container background settings are pushed to the container view model.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TextEnrichmentAttributesManager : EnrichmentAttributesManager
{
    private InputField _textInputField;
    private Text _text;

    private Guid _enrichmentID = Guid.Empty;

    public TextEnrichment TextEnrichment
    {
        get { return Enrichment as TextEnrichment; }
    }

    public Player_Text TextEnrichmentPlayer
    {
        get { return EnrichmentPlayer as Player_Text; }
    }


    private Font TryToLoadFont()
    {
        try
        {
            return Resources.GetBuiltinResource(typeof(Font), TextEnrichment.FontName) as Font;
        }
        catch
        {
            return null;
        }
    }

    public override void InitFromEnrichment(Guid roomID, Guid EnrichmentID)
    {
        // Base initialization runs first so Enrichment and the view model are available to
        // InitComponents.
        base.InitFromEnrichment(roomID, EnrichmentID);
        InitComponents();
    }

    /// <summary>
    /// Each target keeps its own current alpha, so picking a colour never changes transparency.
    /// </summary>
    public override void OnColorChangedClicked(Color color)
    {
        if (_text)
        {
            color.a = _text.color.a;
            _text.color = color;
        }
        
        if (TextEnrichment != null)
        {
            color.a = TextEnrichment.Color.a;
            TextEnrichment.Color = color;
        }
    }

    public override void OnTransparentValueChangedClicked(float value)
    {
        if (_text)
        {
            Color col = _text.color;
            col.a = value;
            _text.color = col;
        }

        // Transparency is stored both in its own field and in the colour's alpha.
        if (TextEnrichment != null)
        {
            Color col = TextEnrichment.Color;
            col.a = value;
            TextEnrichment.Transparency = value;
            TextEnrichment.Color = col;
        }
    }

    /// <summary>
    /// Runs on each value change and again at end of edit, resizing after every change.
    /// </summary>
    private void SetText(string newText)
    {
        if (TextEnrichment != null)
        {
            TextEnrichment.Content = newText;
            UpdateSize();
        }
    }

    #region MISC

    /// <summary>
    /// The InputField is activated even if binding later fails; the listeners and initial values
    /// are applied only when the enrichment, input field and text are all found.
    /// </summary>
    private void InitComponents()
    {
        GameObject guiTextInputField = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "InputField");
        if (guiTextInputField != null) {
            guiTextInputField.gameObject.SetActive(true);
            _textInputField = guiTextInputField.GetComponent<InputField>();
        }
        GameObject guiText = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "Text");
        if (guiText != null)
        {
            _text = guiText.GetComponent<Text>(); ;
        }

        if (TextEnrichment != null && _textInputField != null && _text != null)
        {
            _textInputField.onEndEdit.AddListener(SetText);
            _textInputField.onValueChanged.AddListener(SetText);
            _textInputField.text = TextEnrichment.Content;
            _text.fontSize = TextEnrichment.FontSize;
            Color col = TextEnrichment.Color;
            col.a = TextEnrichment.Transparency;
            _text.color = col;
            _text.alignment = TextEnrichment.Alignment;

            SetCanvas(_text.gameObject);
            // The container is looked up only when a view model exists; its stored width and
            // height drive the container size.
            ContainerEnrichment container = _containerViewModel != null
                ? (Experience.Instance.GetEnrichment(_containerViewModel.ContainerID)) as ContainerEnrichment
                : null;
            if (_containerViewModel != null && container != null)
            {
                _containerViewModel.SetWidthAndHeight(TextEnrichment.Width, TextEnrichment.Height);
                _containerViewModel.ChangeBackgroundColorValue(container.BackgroundColor);
                _containerViewModel.ChangeBackgroundTransparentValue(container.BackgroundTransparency);
            }
        }
    }

        #endregion
    }
