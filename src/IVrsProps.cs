/// <summary>
/// Marks the enrichment data of its kind; callers only test for it.
/// </summary>
public interface IVrsProps
{
}
