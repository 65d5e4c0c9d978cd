/// <summary>
/// An enrichment's data and the player that shows it, kept together in EnrichmentManager.
/// </summary>
public class EnrichmentPair<TProps, TPlayer>
{
    public TProps Enrichment { get; set; }

    public TPlayer Player { get; set; }
}
