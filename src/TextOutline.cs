/*
 * Each frame sets the inherited Outline color to the inverse of the sibling Text's color at alpha
 * 0.3, so the outline contrasts with the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextOutline : Outline
{
    private Text _textComponent;

    private void Start()
    {
        base.Start();

        _textComponent = GetComponent<Text>();
    }

    private void Update()
    {
        if (_textComponent != null)
        {
            this.effectColor = InvertColor(_textComponent.color);
        }
    }

    private Color InvertColor(Color color)
    {
        return new Color(1 - color.r, 1 - color.g, 1 - color.b, 0.3f);
    }
}
