/*
 * Saves and restores two kinds of scene enrichment, a picture and a room connector, as flat XML
 * through the IXmlSerializable hooks. SerializeToXml hands each object to XmlSerializer, which
 * wraps the elements written by WriteXml in an Enrichment root. ReadXml walks every following node
 * and switches on the element name, filling the object's own fields and the position, clip,
 * visibility and language values held in EnrichmentPropsImpl. In the picture reader the face
 * elements only take effect after a cubemap element has set IsCubeMapped, so document order
 * matters; WriteXml keeps that order by nesting the faces inside cubemap.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Both classes in this file use the same Enrichment root name, so the root alone does not tell
/// them apart; the media_type element carries the kind as an integer.
/// </summary>
[XmlRoot("Enrichment")]
public class PictureEnrichment : EnrichmentPropsImpl, IPictureProps, IMediaLoaderProps, IXmlSerializable
{
    /// <summary>
    /// Gates both directions: WriteXml emits the cubemap block only when it is true, and ReadXml
    /// stores face names only after a cubemap element has set it.
    /// </summary>
    private bool _cubeMapped = false;

    /// <summary>
    /// Three independent face sets, written under unprefixed, left_ and right_ element names; each
    /// starts empty, so a set only appears in the XML once all six of its faces have been filled.
    /// </summary>
    private CubemapFaces _cubemapFaces = new CubemapFaces();
    private CubemapFaces _leftEyeCubemapFaces = new CubemapFaces();
    private CubemapFaces _rightEyeCubemapFaces = new CubemapFaces();
    private float _transparency = 1.0f;
    private string _mediaPath = String.Empty;
    private MediaCanvasMode _canvasMode = MediaCanvasMode.Sphere;
    private MediaCameraMode _cameraMode = MediaCameraMode.Mono;

    /// <summary>
    /// Name starts as the enum's text for Type, for example "Picture"; a name element read later
    /// replaces it.
    /// </summary>
    public PictureEnrichment()
    {
        Type = MediaType.Picture;
        Name = Type.ToString();
    }

    #region IMediaLoaderProps Members

    public MediaCanvasMode CanvasMode
    {
        get { return _canvasMode; }
        set { _canvasMode = value; }
    }

    public MediaCameraMode CameraMode
    {
        get { return _cameraMode; }
        set { _cameraMode = value; }
    }

    #endregion

    #region IPictureProps Members

    public float Transparency
    {
        get { return _transparency; }
        set { _transparency = value; }
    }

    public string MediaPath
    {
        get { return _mediaPath; }
        set { _mediaPath = value; }
    }

    public bool IsCubeMapped
    {
        get { return _cubeMapped; }
        set { _cubeMapped = value; }
    }

    public CubemapFaces CubeFaces
    {
        get { return _cubemapFaces; }
        set { _cubemapFaces = value; }
    }

    public CubemapFaces LeftCubeFaces
    {
        get { return _leftEyeCubemapFaces;  }
        set { _leftEyeCubemapFaces = value; } 
    }

    public CubemapFaces RightCubeFaces
    {
        get { return _rightEyeCubemapFaces; }
        set { _rightEyeCubemapFaces = value; }
    }
    #endregion

    /// <summary>
    /// XmlSerializer sees IXmlSerializable and calls WriteXml between the Enrichment start and end
    /// tags; the StringWriter collects the whole document, including the XML declaration, as one
    /// string.
    /// </summary>
    public override string SerializeToXml()
    {
        XmlSerializer x = new XmlSerializer(typeof (PictureEnrichment));
        StringWriter w = new StringWriter();
        x.Serialize(w, this);
        return w.ToString();
    }

    /// <summary>
    /// IXmlSerializable allows null here; no schema is published for this format.
    /// </summary>
    public XmlSchema GetSchema()
    {
       return null;
    }

    /// <summary>
    /// Element names are matched exactly and case-sensitively; names with no case below, and
    /// comments, are passed over without error. Because the loop only stops when Read returns
    /// false, it consumes everything after the reader's current position, not only this element's
    /// subtree.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        // Each pass moves one node forward, so text, end tags and whitespace also come through
        // here and are dropped by the start-element test below.
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                // Self-closing elements with no attributes carry no data and are skipped, so a
                // property whose element was written empty keeps its current value; attribute-only
                // elements such as position still get through.
                if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                {
                    switch (reader.Name)
                    {
                        case "media_type":
                            // Moves from the start tag onto its text node so Value holds the
                            // content; Convert.ToInt32 throws on non-numeric text, and the enum
                            // cast accepts any integer, defined or not.
                            reader.Read();
                            Type = (MediaType)Convert.ToInt32(reader.Value);
                            break;
                        case "media_canvas_mode":
                            reader.Read();
                            CanvasMode = (MediaCanvasMode)Convert.ToInt32(reader.Value);
                            break;
                        case "media_camera_mode":
                            reader.Read();
                            CameraMode = (MediaCameraMode)Convert.ToInt32(reader.Value);
                            break;

                        case "media_path":
                            reader.Read();
                            // Trimmed because surrounding whitespace in the element would
                            // otherwise become part of the path.
                            MediaPath = reader.Value.Trim();
                            break;
                        case "position":
                            float x, y;
                            float z = 0;
                            // A missing attribute returns null, and ToSingle(null) gives
                            // 0, so a "position" without "z" gets z = 0.
                            x = ToSingle(reader["x"]);
                            y = ToSingle(reader["y"]);
                            z = ToSingle(reader["z"]);
                            Position = new Vector3(x, y, z);
                            break;
                        // The four components are stored as read, with no normalisation; each
                        // absent attribute gives 0 as described for position.
                        case "orientation":
                            float xo, yo, zo;
                            float w = 0;
                            xo = ToSingle(reader["x"]);
                            yo = ToSingle(reader["y"]);
                            zo = ToSingle(reader["z"]);
                            w = ToSingle(reader["w"]);
                            Orientation = new Quaternion(xo, yo, zo, w);
                            break;
                        case "scale":
                            float xs, ys;
                            float zs = 0;
                            xs = ToSingle(reader["x"]);
                            ys = ToSingle(reader["y"]);
                            zs = ToSingle(reader["z"]);
                            Scale = new Vector3(xs, ys, zs);
                            break;
                        // Three attribute values on one element; attribute order in the file does
                        // not matter because each is fetched by name.
                        case "clip":
                            EndMarkerPosition = ToDouble(reader["end_marker_position"]);
                            StartMarkerPosition = ToDouble(reader["start_marker_position"]);
                            ArrangerStartOffset = ToDouble(reader["arranger_start_offset"]);
                            break;
                        case "visibility":
                            reader.Read();
                            // Set through base explicitly, so the value lands on the
                            // EnrichmentPropsImpl member even if a derived member of the same name
                            // is added.
                            base.VisibilityMode = (VisibilityMode)Convert.ToInt32(reader.Value);
                            break;
                        case "popup_delay":
                            reader.Read();
                            PopupDelay = ToSingle(reader.Value.Trim());
                            break;
                        case "name":
                            reader.Read();
                            Name = reader.Value;
                            break;
                        case "auto_play":
                            reader.Read();
                            // Any text other than "0" counts as true, so "1", "yes" and even
                            // "false" all give true; WriteXml itself only ever writes "1" or "0".
                            IsAutoplay = reader.Value.Trim() != "0" ? true : false;
                            break;
                        case "loop":
                            reader.Read();
                            IsLoop = reader.Value.Trim() != "0" ? true : false;
                            break;
                        case "width":
                            reader.Read();
                            Width = ToSingle(reader.Value);
                            break;
                        case "height":
                            reader.Read();
                            Height = ToSingle(reader.Value);
                            break;
                        case "background_media":
                            reader.Read();
                            IsBackgroundMedia = reader.Value.Trim() != "0" ? true : false;
                            break;
                        case "includeLanguage":
                            reader.Read();
                            IncludeLanguage = reader.Value;
                            break;
                        case "excludeLanguage":
                            reader.Read();
                            ExcludeLanguage = reader.Value;
                            break;
                        // Only raises the flag; the face names arrive as later sibling elements
                        // nested inside it. If the element was written self-closing with no
                        // attributes, the empty-element check above skips it and the flag stays
                        // false.
                        case "cubemap":
                            IsCubeMapped = true;
                            break;
						// Without the flag the text is not consumed here; the next loop pass steps
						// onto that text node, which is not a start element, so it is simply
						// ignored.
						case "front":
							if (IsCubeMapped)
							{
                                reader.Read();
								CubeFaces.Front = reader.Value;
							}
							break;
						// Read regardless of cube mapping; WriteXml places it after the cubemap
						// block, but the switch does not depend on that position.
						case "transparency":
							reader.Read();
							Transparency = ToSingle(reader.Value.Trim());
							break;
						case "left":
							if (IsCubeMapped)
							{
								reader.Read();
								CubeFaces.Left = reader.Value;
							}
							break;
						case "right":
							if (IsCubeMapped)
							{
								reader.Read();
								CubeFaces.Right = reader.Value;
							}
							break;
						case "top":
							if (IsCubeMapped)
							{
								reader.Read();
								CubeFaces.Top = reader.Value;
							}
							break;
						case "back":
							if (IsCubeMapped)
							{
								reader.Read();
								CubeFaces.Back = reader.Value;
							}
							break;
						case "bottom":
							if (IsCubeMapped)
							{
								reader.Read();
								CubeFaces.Bottom = reader.Value;
							}
							break;
                        // The left_ and right_ names map onto the second and third face sets in
                        // the same way the plain names map onto CubeFaces; each face is stored on
                        // its own, so a partial set can be read in even though WriteXml only
                        // writes complete ones.
                        case "left_left":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                LeftCubeFaces.Left = reader.Value;
                            }
                            break;
                        case "left_right":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                LeftCubeFaces.Right = reader.Value;
                            }
                            break;
                        case "left_top":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                LeftCubeFaces.Top = reader.Value;
                            }
                            break;
                        case "left_front":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                LeftCubeFaces.Front = reader.Value;
                            }
                            break;
                        case "left_back":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                LeftCubeFaces.Back = reader.Value;
                            }
                            break;
                        case "left_bottom":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                LeftCubeFaces.Bottom = reader.Value;
                            }
                            break;
                        case "right_left":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                RightCubeFaces.Left = reader.Value;
                            }
                            break;
                        case "right_right":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                RightCubeFaces.Right = reader.Value;
                            }
                            break;
                        case "right_top":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                RightCubeFaces.Top = reader.Value;
                            }
                            break;
                        case "right_back":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                RightCubeFaces.Back = reader.Value;
                            }
                            break;
                        case "right_front":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                RightCubeFaces.Front = reader.Value;
                            }
                            break;
                        case "right_bottom":
                            if (IsCubeMapped)
                            {
                                reader.Read();
                                RightCubeFaces.Bottom = reader.Value;
                            }
                            break;
                        // Plain integer with no enum cast; non-numeric text throws FormatException
                        // out of ReadXml.
                        case "sortingOrder":
                            reader.Read();
                            SortingOrder = Convert.ToInt32(reader.Value);
                            break;
                        case "clickAction":
                            reader.Read();
                            ClickAction = (ClickAction)Convert.ToInt32(reader.Value);
                            break;
                        // Stored whatever ClickAction holds, although WriteXml only emits this
                        // element when ClickAction is URL.
                        case "clickActionURL":
                            reader.Read();
                            ClickActionURL = reader.Value;                            
                            break;
                        case "requiredSortingOrderLayers":
                            reader.Read();
                            RequiredSortingOrderLayers =  Convert.ToInt32(reader.Value);
                            break;
                    }
                }
            } 
        }
    }

    /// <summary>
    /// Writes child elements only; the surrounding Enrichment element comes from XmlSerializer.
    /// Element names here must stay in step with the case labels in ReadXml, or a value will save
    /// but never load.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        // The XML comment holds the enum name for readers of the file; ReadXml passes over
        // comments, so it carries no data.
        writer.WriteComment(Type.ToString());
        writer.WriteElementString("media_type", ((int)Type).ToString());
        writer.WriteElementString("media_canvas_mode", ((int)CanvasMode).ToString());
        writer.WriteElementString("media_camera_mode", ((int)CameraMode).ToString());
        // An empty path is written as an empty element, which ReadXml skips, leaving MediaPath at
        // its String.Empty default on reload.
        writer.WriteElementString("media_path", MediaPath);
        writer.WriteStartElement("position");
        writer.WriteAttributeString("x", Position.x.ToString());
        writer.WriteAttributeString("y", Position.y.ToString());
        writer.WriteAttributeString("z", Position.z.ToString());
        writer.WriteEndElement();
        writer.WriteStartElement("orientation");
        writer.WriteAttributeString("x", Orientation.x.ToString());
        writer.WriteAttributeString("y", Orientation.y.ToString());
        writer.WriteAttributeString("z", Orientation.z.ToString());
        writer.WriteAttributeString("w", Orientation.w.ToString());
        writer.WriteEndElement();
        writer.WriteStartElement("scale");
        writer.WriteAttributeString("x", Scale.x.ToString());
        writer.WriteAttributeString("y", Scale.y.ToString());
        writer.WriteAttributeString("z", Scale.z.ToString());
        writer.WriteEndElement();
        writer.WriteStartElement("clip");
        writer.WriteAttributeString("start_marker_position", StartMarkerPosition.ToString());
        writer.WriteAttributeString("end_marker_position", EndMarkerPosition.ToString());
        writer.WriteAttributeString("arranger_start_offset", ArrangerStartOffset.ToString());
        writer.WriteEndElement();
        writer.WriteElementString("visibility", ((int)base.VisibilityMode).ToString());
        writer.WriteElementString("popup_delay", PopupDelay.ToString());
        writer.WriteElementString("name", Name);
        // Booleans are written as "1" or "0"; ReadXml treats anything except "0" as true.
        writer.WriteElementString("auto_play", IsAutoplay ? "1" : "0");
        writer.WriteElementString("loop", IsLoop ? "1" : "0");
        writer.WriteElementString("width", Width.ToString());
        writer.WriteElementString("height", Height.ToString());
        writer.WriteElementString("background_media", IsBackgroundMedia ? "1" : "0");
        // An empty language string comes out as an empty element, so on reload the property keeps
        // whatever value it had before ReadXml ran.
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
        // The cubemap element wraps every face element, which places each face after the
        // flag-setting start tag when read back.
        if (IsCubeMapped)
        {
            writer.WriteStartElement("cubemap");
            // A face set is written only when all six names are non-empty; with one missing, for
            // example no Bottom, none of that set's six elements is written.
            if (!String.IsNullOrEmpty(CubeFaces.Front) && !String.IsNullOrEmpty(CubeFaces.Left) && !String.IsNullOrEmpty(CubeFaces.Right) && !String.IsNullOrEmpty(CubeFaces.Top) && !String.IsNullOrEmpty(CubeFaces.Back) && !String.IsNullOrEmpty(CubeFaces.Bottom))
            {
                writer.WriteElementString("front", CubeFaces.Front);
                writer.WriteElementString("left", CubeFaces.Left);
                writer.WriteElementString("right", CubeFaces.Right);
                writer.WriteElementString("top", CubeFaces.Top);
                writer.WriteElementString("back", CubeFaces.Back);
                writer.WriteElementString("bottom", CubeFaces.Bottom);
            }
            if (!String.IsNullOrEmpty(LeftCubeFaces.Front) && !String.IsNullOrEmpty(LeftCubeFaces.Left) && !String.IsNullOrEmpty(LeftCubeFaces.Right) && !String.IsNullOrEmpty(LeftCubeFaces.Top) && !String.IsNullOrEmpty(LeftCubeFaces.Back) && !String.IsNullOrEmpty(LeftCubeFaces.Bottom))
            {
                writer.WriteElementString("left_front", LeftCubeFaces.Front);
                writer.WriteElementString("left_left", LeftCubeFaces.Left);
                writer.WriteElementString("left_right", LeftCubeFaces.Right);
                writer.WriteElementString("left_top", LeftCubeFaces.Top);
                writer.WriteElementString("left_back", LeftCubeFaces.Back);
                writer.WriteElementString("left_bottom", LeftCubeFaces.Bottom);
            }
            if (!String.IsNullOrEmpty(RightCubeFaces.Front) && !String.IsNullOrEmpty(RightCubeFaces.Left) && !String.IsNullOrEmpty(RightCubeFaces.Right) && !String.IsNullOrEmpty(RightCubeFaces.Top) && !String.IsNullOrEmpty(RightCubeFaces.Back) && !String.IsNullOrEmpty(RightCubeFaces.Bottom))
            {
                writer.WriteElementString("right_front", RightCubeFaces.Front);
                writer.WriteElementString("right_left", RightCubeFaces.Left);
                writer.WriteElementString("right_right", RightCubeFaces.Right);
                writer.WriteElementString("right_top", RightCubeFaces.Top);
                writer.WriteElementString("right_back", RightCubeFaces.Back);
                writer.WriteElementString("right_bottom", RightCubeFaces.Bottom);
            }
            // When no set is complete the cubemap element has no children and no attributes, and
            // is written empty, so ReadXml's empty-element check skips it on reload.
            writer.WriteEndElement();
        }
        writer.WriteElementString("transparency", Transparency.ToString());
        writer.WriteElementString("sortingOrder", SortingOrder.ToString());
        writer.WriteElementString("requiredSortingOrderLayers", RequiredSortingOrderLayers.ToString());
        writer.WriteElementString("clickAction", ((int)ClickAction).ToString());
        // The URL is written only for the URL click action, so other actions store no URL and a
        // reload leaves ClickActionURL unchanged.
        if (ClickAction == ClickAction.URL)
        {
            writer.WriteElementString("clickActionURL", ClickActionURL);
        }
    }
}
/// <summary>
/// Same root name as PictureEnrichment; the two differ in their child elements and in the
/// media_type value.
/// </summary>
[XmlRoot("Enrichment")]
public class RoomConnectorEnrichment : EnrichmentPropsImpl, IRoomConnectorProps, IEnrichmentProps, IXmlSerializable
{
    private Guid _enrichmentGuid = Guid.Empty;
	private Guid _connectedRoomID = Guid.Empty;
	private Guid _containingRoomID = Guid.Empty;
	private Color _color = Colors.DefaultBGColor;
	/// <summary>
	/// Empty until a name is assigned; the Name getter treats empty, and the literal
	/// "RoomConnector", as having no own name.
	/// </summary>
	private string _name = string.Empty;
    private bool _autoPath = false;
    private TransitionBase.TransitionType _transition;
	private float _transparency = 1.0f;

    /// <summary>
    /// Unlike PictureEnrichment, Name is not set here, so until one is assigned Name resolves
    /// through the connected room's enrichment.
    /// </summary>
    public RoomConnectorEnrichment()
    {
        Type = MediaType.RoomConnector;
    }

    #region IRoomConnectorProps Members

    public Guid ConnectedRoomId
    {
        get
        {
            return _connectedRoomID;
        }
        set
        {
            _connectedRoomID = value;
        }
    }

    public Guid ContainingRoomId
    {
        get
        {
            return _containingRoomID;
        }
        set
        {
            _containingRoomID = value;
        }
    }
    
    public Color Color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;
        }
    }

    public bool AutoPath
    {
        get 
        {
            return _autoPath;
        }
        set 
        {
            _autoPath = value;  
        }
    }

    public TransitionBase.TransitionType TransitionType
    {
        get
        {
            return _transition;
        }
        set
        {
            _transition = value;
        }
    }

    public float Transparency 
    {
        get
        {
            return _transparency;
        }
        set
        {
            _transparency = value;
        }
    }

    /// <summary>
    /// Hides the base Name. The class lists IEnrichmentProps again, so callers through that
    /// interface see this property; code that reaches it as EnrichmentPropsImpl sees the base one.
    /// </summary>
    public new string Name
    {
        get
        {
            if (string.IsNullOrEmpty(_name) || _name.Equals("RoomConnector"))
            {
                // The fallback looks up the enrichment held by the Experience singleton under
                // ConnectedRoomId and returns its name, so a connector without its own name shows
                // the connected room's name; "RoomConnector" is the same text
                // MediaType.RoomConnector produces, so that default counts as unnamed too.
                IEnrichmentProps connectedEnrichment = Singleton<Experience>.Instance.GetEnrichment(ConnectedRoomId);
                return connectedEnrichment.Name;
            }
            else
            {
                return _name;
            }
        }
        set
        {
            _name = value;
        }
    }

    #endregion

    /// <summary>
    /// Works as in PictureEnrichment: XmlSerializer calls this class's WriteXml inside an
    /// Enrichment root and returns the text as one string.
    /// </summary>
    public override string SerializeToXml()
    {
        XmlSerializer x = new XmlSerializer(typeof(RoomConnectorEnrichment));
        StringWriter w = new StringWriter();
        x.Serialize(w, this);
        return w.ToString();
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// Same loop and empty-element rule as PictureEnrichment.ReadXml, with connector fields and a
    /// colour element in place of size, cube faces and click action.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                {
                    switch (reader.Name)
                    {
                        case "connected_room_id":
                            reader.Read();
                            // new Guid throws FormatException when the trimmed text is not a valid
                            // GUID; the "D" form written by WriteXml, 32 hex digits with hyphens,
                            // parses back.
                            ConnectedRoomId = new Guid(reader.Value.Trim());
                            break;
                        case "containing_room_id":
                            reader.Read();
                            ContainingRoomId = new Guid(reader.Value.Trim());
                            break;
                        case "auto_path":
                            reader.Read();
                            AutoPath = reader.Value.Trim() != "0" ? true : false;
                            break;
                        case "media_type":
                            reader.Read();
                            Type = (MediaType)Convert.ToInt32(reader.Value);
                            break;
                        case "position":
                            float x, y;
                            float z = 0;
                            x = ToSingle(reader["x"]);
                            y = ToSingle(reader["y"]);
                            z = ToSingle(reader["z"]);
                            Position = new Vector3(x, y, z);
                            break;
                        case "orientation":
                            float xo, yo, zo;
                            float w = 0;
                            xo = ToSingle(reader["x"]);
                            yo = ToSingle(reader["y"]);
                            zo = ToSingle(reader["z"]);
                            w = ToSingle(reader["w"]);
                            Orientation = new Quaternion(xo, yo, zo, w);
                            break;
                        case "scale":
                            float xs, ys;
                            float zs = 0;
                            xs = ToSingle(reader["x"]);
                            ys = ToSingle(reader["y"]);
                            zs = ToSingle(reader["z"]);
                            Scale = new Vector3(xs, ys, zs);
                            break;
                        case "clip":
                            EndMarkerPosition = ToDouble(reader["end_marker_position"]);
                            StartMarkerPosition = ToDouble(reader["start_marker_position"]);
                            ArrangerStartOffset = ToDouble(reader["arranger_start_offset"]);
                            break;
                        case "visibility":
                            reader.Read();
                            base.VisibilityMode = (VisibilityMode)Convert.ToInt32(reader.Value);
                            break;
                        // The white start value is replaced channel by channel, so none of its
                        // components survive; all four come from the r, g, b and a attributes.
                        case "background_color":
                            Color color = UnityEngine.Color.white;
                            color.r = ToSingle(reader["r"]);
                            color.g = ToSingle(reader["g"]);
                            color.b = ToSingle(reader["b"]);
                            color.a = ToSingle(reader["a"]);
                            Color = color;
                            break;
                        case "transparency":
                            reader.Read();
                            Transparency = ToSingle(reader.Value.Trim());
                            break;
                        case "popup_delay":
                            reader.Read();
                            base.PopupDelay = ToSingle(reader.Value.Trim());
                            break;
                        case "name":
                            reader.Read();
                            // Assigns through the hiding Name property, so _name receives the text
                            // and the fallback lookup no longer applies unless the text is empty
                            // or "RoomConnector".
                            Name = reader.Value;
                            break;
                        case "auto_play":
                            reader.Read();
                            IsAutoplay = reader.Value.Trim() != "0" ? true : false;
                            break;
                        case "loop":
                            reader.Read();
                            IsLoop = reader.Value.Trim() != "0" ? true : false;
                            break;
                        case "includeLanguage":
                            reader.Read();
                            IncludeLanguage = reader.Value;
                            break;
                        case "excludeLanguage":
                            reader.Read();
                            ExcludeLanguage = reader.Value;
                            break;
                        case "transition":
                            reader.Read();
                            // ReadContentAsInt parses the text node that Read moved onto and
                            // leaves the reader past it; text that is not an integer raises an
                            // exception from the reader.
                            TransitionType = (TransitionBase.TransitionType) reader.ReadContentAsInt();
                            break;
                        case "sortingOrder":
                            reader.Read();
                            SortingOrder = Convert.ToInt32(reader.Value);
                            break;  
                        case "requiredSortingOrderLayers":
                            reader.Read();
                            RequiredSortingOrderLayers = Convert.ToInt32(reader.Value);
                            break;  
                    }
                }
            } 
        }
    }

    /// <summary>
    /// Writes connector fields first, then the shared layout values, then the colour and naming
    /// data; names must match the case labels in ReadXml for a value to load back.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        writer.WriteComment(Type.ToString());
        // The "D" format gives the hyphenated 36-character form that the Guid constructor in
        // ReadXml accepts; an unset id comes out as all-zero digits.
        writer.WriteElementString("connected_room_id", ConnectedRoomId.ToString("D"));
        writer.WriteElementString("containing_room_id", ContainingRoomId.ToString("D"));
        writer.WriteElementString("auto_path", AutoPath ? "1" : "0");
        writer.WriteElementString("media_type", ((int)Type).ToString());
        writer.WriteStartElement("position");
        writer.WriteAttributeString("x", Position.x.ToString());
        writer.WriteAttributeString("y", Position.y.ToString());
        writer.WriteAttributeString("z", Position.z.ToString());
        writer.WriteEndElement();
        writer.WriteStartElement("orientation");
        writer.WriteAttributeString("x", Orientation.x.ToString());
        writer.WriteAttributeString("y", Orientation.y.ToString());
        writer.WriteAttributeString("z", Orientation.z.ToString());
        writer.WriteAttributeString("w", Orientation.w.ToString());
        writer.WriteEndElement();
        writer.WriteStartElement("scale");
        writer.WriteAttributeString("x", Scale.x.ToString());
        writer.WriteAttributeString("y", Scale.y.ToString());
        writer.WriteAttributeString("z", Scale.z.ToString());
        writer.WriteEndElement();
        writer.WriteStartElement("clip");
        writer.WriteAttributeString("start_marker_position", StartMarkerPosition.ToString());
        writer.WriteAttributeString("end_marker_position", EndMarkerPosition.ToString());
        writer.WriteAttributeString("arranger_start_offset", ArrangerStartOffset.ToString());
        writer.WriteEndElement();
        writer.WriteElementString("visibility", ((int)base.VisibilityMode).ToString());
        writer.WriteStartElement("background_color");
        writer.WriteAttributeString("r", Color.r.ToString());
        writer.WriteAttributeString("g", Color.g.ToString());
        writer.WriteAttributeString("b", Color.b.ToString());
        writer.WriteAttributeString("a", Color.a.ToString());
        writer.WriteEndElement();
        writer.WriteElementString("transparency", Transparency.ToString());
        writer.WriteElementString("popup_delay", PopupDelay.ToString());
        // Goes through the Name getter, so a connector without its own name saves the connected
        // enrichment's name; after a reload that text sits in _name and no longer tracks the
        // connected room.
        writer.WriteElementString("name", Name);
        writer.WriteElementString("auto_play", IsAutoplay ? "1" : "0");
        writer.WriteElementString("loop", IsLoop ? "1" : "0");
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
        // Stored as the enum's integer value and read back with ReadContentAsInt, so renaming enum
        // members does not change saved files but renumbering them does.
        writer.WriteElementString("transition", ((int)TransitionType).ToString());
        writer.WriteElementString("sortingOrder", SortingOrder.ToString());
        writer.WriteElementString("requiredSortingOrderLayers", RequiredSortingOrderLayers.ToString());
    }
}
