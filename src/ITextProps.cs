/*
 * Text content and appearance: font name, size, color and alignment.
 */
using UnityEngine;

public interface ITextProps
{
    string FontName { get; set; }

    int FontSize { get; set; }

    Color Color { get; set; }

    TextAnchor Alignment { get; set; }

    string Content { get; set; }
}
