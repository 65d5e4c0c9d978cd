using UnityEngine;

/// <summary>
/// File references for the six faces of a cube map. An empty string means unset, and the sources
/// only use a set when all six are filled.
/// </summary>
public class CubemapFaces {
	public string Front = string.Empty;
	public string Left = string.Empty;
	public string Right = string.Empty;
	public string Top = string.Empty;
	public string Back = string.Empty;
	public string Bottom = string.Empty;
}

/// <summary>
/// Base class holding the properties of an Experience object.
/// </summary>
public class EnrichmentPropsImpl : IEnrichmentProps, IMediaPlayerProps, IMediaType
{
    /// <summary>
    /// Reads a number that WriteXml wrote in any culture. The writers use no group separators, so
    /// a comma or a point is the decimal separator. Null reads as 0, as with Convert.
    /// </summary>
    protected static float ToSingle(string value)
    {
        return System.Convert.ToSingle(value?.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
    }

    protected static double ToDouble(string value)
    {
        return System.Convert.ToDouble(value?.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
    }

    // Properties

    #region Basic Properties

    public string Name { get; set; }
    public Vector3 Position { get; set; }
    public Quaternion Orientation { get; set; }
    public Vector3 Scale { get; set; }

    // Clip related property
    public double StartMarkerPosition
    {
        get { return Clip.StartMarkerPosition; }
        set { Clip.SetStartMarkerPosition( value ); }

    }
    public double EndMarkerPosition
    {
        get { return Clip.EndMarkerPosition; }
        set { Clip.SetEndMarkerPosition( value ); }

    }
    public double ArrangerStartOffset { get; set; }

    public float Width { get; set; }
    public float Height { get; set; }

    Clip        _clip = new Clip( 0, 0 );
    VisibilityMode _visibilityMode = VisibilityMode.Visible;
    /// <summary>
    /// By default the sorting order is -1 and one sorting layer is required.
    /// </summary>
    int         _sortingOrder = -1;
    int         _requiredSortingOrderLayers = 1;

    public VisibilityMode VisibilityMode
    {
        get { return _visibilityMode; }
        set { _visibilityMode = value; }
    }

    public bool IsBackgroundMedia { get; set; }


    /// <summary>
    /// Specifies the time in seconds to delay before revealing an enrichment on the next Start into the Trigger State.
    /// </summary>
	public double PopupDelay { get; set; }

	#endregion

    #region MathStuff
   
    public double Duration { get { return Clip.GetDuration(); } }
    public double SourceDuration { 
        get {
            return Clip.SourceDuration;
        }

        // The setter stores nothing; the value always comes from Clip.
        internal set {

        }
    }

    /// <summary>
    /// The marker positions, Duration and SourceDuration all read from this Clip, so assigning a
    /// new one replaces all of them.
    /// </summary>
    public Clip Clip { 
		get {
            return _clip;
		} 
		set	{
            _clip = value;
		}
	}

    #endregion

    #region Editor Methods


    public virtual bool IsStartMarkerPlacementValid( double MarkerPosition )
    {
        return Clip.IsStartMarkerPlacementValid( MarkerPosition );
    }

    public virtual bool IsEndMarkerPlacementValid( double MarkerPosition )
    {
        return Clip.IsEndMarkerPlacementValid( MarkerPosition );
    }

    #endregion

    #region Serialization

    /// <summary>
    /// The base returns null; subclasses that need XML output override this.
    /// </summary>
    public virtual string SerializeToXml()
    {
        return null;
    }

    #endregion

    #region Media Player Properties

    public bool IsAutoplay
    {
        get;
        set;
    }
    public bool IsLoop
    {
        get;
        set;
    }

    public bool ShowPlayerControls
    {
        get;
        set;
    }
    #endregion

    #region IMediaType Properties

    public MediaType Type
    {
        get;
        set;
    }

    #endregion

    #region Language Specific Properties
    public string ExcludeLanguage { get; set; }
    public string IncludeLanguage { get; set; }
    #endregion


    public int SortingOrder
    {
        get { return _sortingOrder; }
        set { _sortingOrder = value; }
    }

    public int RequiredSortingOrderLayers
    {
        get { return _requiredSortingOrderLayers; }
        set { _requiredSortingOrderLayers = value; }
    }


    /// <summary>
    /// Specifies the action to take when the object is clicked.
    /// </summary>
    public ClickAction ClickAction { get; set; }

    // Specifies the URL used by the click action
    public string ClickActionURL { get; set; }
}
