/*
 * Background color, plus switches to enable and auto-hide offscreen markers.
 */
using UnityEngine;

public interface IGraphicalProps
{
    Color BackgroundColor { get; set; }

    bool OffscreenMarkerEnabled { get; set; }

    bool AutoHideOffscreen { get; set; }
}
