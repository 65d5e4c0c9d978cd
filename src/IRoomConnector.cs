/// <summary>
/// Marks the player of a room connector.
/// </summary>
public interface IRoomConnector
{
}
