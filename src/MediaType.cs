/// <summary>
/// The media kinds an enrichment can have, including the None and All members.
/// </summary>
public enum MediaType
{
    None,
    All,
    Video,
    Audio,
    Picture,
    Text,
    RoomConnector,
    Room,
    EnrichmentContainer,
    Vrs,
    OrientationMarker
}
