/// <summary>
/// Marks the player of an orientation marker.
/// </summary>
public interface IOrientationMarker
{
}
