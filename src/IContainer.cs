/// <summary>
/// Marks a player that holds other enrichments (a room or an enrichment container).
/// </summary>
public interface IContainer
{
}
