/*
 * Defines the editable properties of an enrichment: placement and size, timing through its Clip
 * and markers, visibility, popup delay, language filters, sorting order and click behaviour, plus
 * marker validation and XML serialization. Because it extends IMediaType, Type is available to the
 * factories that switch on it to pick a player or a template.
 */
using UnityEngine;

public interface IEnrichmentProps : IMediaPlayerProps, IMediaType
{
    Vector3 Position { get; set; }

    Quaternion Orientation { get; set; }

    Vector3 Scale { get; set; }

    double StartMarkerPosition { get; set; }

    double EndMarkerPosition { get; set; }

    double ArrangerStartOffset { get; set; }

    float Width { get; set; }

    float Height { get; set; }

    VisibilityMode VisibilityMode { get; set; }

    bool IsBackgroundMedia { get; set; }

    double PopupDelay { get; set; }

    /// <summary>
    /// Duration has no setter; EnrichmentPropsImpl computes it from the Clip.
    /// </summary>
    double Duration { get; }

    double SourceDuration { get; }

    string Name { get; set; }

    Clip Clip { get; set; }

    string ExcludeLanguage { get; set; }

    string IncludeLanguage { get; set; }

    int SortingOrder { get; set; }

    ClickAction ClickAction { get; set; }

    string ClickActionURL { get; set; }

    bool IsStartMarkerPlacementValid(double MarkerPosition);

    bool IsEndMarkerPlacementValid(double MarkerPosition);

    string SerializeToXml();
}
