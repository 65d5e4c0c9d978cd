/*
 * Sets text content, alignment and color on a text enrichment through its named children: text
 * goes to "InputField", while alignment and color go to "Text". Each method requires both the
 * GameObject and the Enrichment, and returns without changes otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextBuilder : Builder
{
    public TextBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }

    public void SetText(string text)
    {
        // Null or empty text is ignored, so this method cannot clear the field.
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null || _creationObject.Enrichment == null || string.IsNullOrEmpty(text))
        {
            return;
        }

        GameObject inputField = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "InputField");
        Singleton<GUIHelper>.Instance.SetTextToInputFieldGameObject(inputField, text);
    }

    public void SetTextAlignment(TextAnchor alignment)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null || _creationObject.Enrichment == null)
        {
            return;
        }

        // Alignment goes to the "Text" child, not the InputField that received the content.
        GameObject textElement = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "Text");
        Singleton<GUIHelper>.Instance.SetTextAlignmentToGameObject(textElement, alignment);
    }

    public void SetColor(Color color)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null || _creationObject.Enrichment == null)
        {
            return;
        }

        GameObject textElement = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "Text");
        Singleton<GUIHelper>.Instance.SetColorToTextGameObject(textElement, color);
    }
}
