/*
 * Holds a container enrichment: background, offscreen and button-mode settings, a child rotation
 * center and angle, and the Guids of the enrichments it groups, which it adds, lists and removes
 * through its own EnrichmentManager. ContainedEnrichments prefers whatever the manager currently
 * holds and falls back to a plain list that is filled by the setter or by ReadXml. SerializeToXml
 * hands the object to XmlSerializer, which calls WriteXml inside an Enrichment root element
 * because the class implements IXmlSerializable. ReadXml reads the same element names back in any
 * order, and values absent from the XML keep what the constructor or an earlier assignment set.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using UnityEngine;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// Represents a container that holds enrichments.
/// </summary>
[XmlRoot("Enrichment")]
public class ContainerEnrichment : EnrichmentPropsImpl, IContainerProps, IGraphicalProps, IXmlSerializable
{
    #region Private Members

    /// <summary>
    /// The transparency of the container background.
    /// </summary>
    private float _backgroundTransparency;

    /// <summary>
    /// The background color of the container.
    /// </summary>
    private Color _backgroundColor = new Color(1, 1, 1, 0);

    /// <summary>
    /// The enrichemnt list.
    /// </summary>
    private List<Guid> _enrichmentList = new List<Guid>();

    /// <summary>
    /// Offscreen indicator enable flag.
    /// </summary>
    private bool _offscreenMarkerEnabled;

    /// <summary>
    /// Controls the auto-hide of a container when not in the camera view.
    ///     true: auto hide is enabled
    ///     false: auto hide is disabled
    /// </summary>
    private bool _autoHideOffscreen;

    /// <summary>
    /// Indicates if the container is acting as a button container, 
    /// only one item in the container can be active at a time.
    /// </summary>
    private bool _buttonMode;

    /// <summary>
    /// Denotes the center of rotation of the container's children.
    /// </summary>
    private Vector3 _childRotationCenter = Vector3.zero;

    /// <summary>
    /// Denotes the axis and angle of rotation for the container's children.
    /// </summary>
    private Quaternion _childRotationAngle = Quaternion.identity;
    #endregion // Private Members

    #region Public Properties

    #region IContainerProps


    // Returns and sets background transparency
    public float BackgroundTransparency
    {
        get { return _backgroundTransparency; }
        set { _backgroundTransparency = value; }
    }

    // Returns and sets background color
    public Color BackgroundColor
    {
        get { return _backgroundColor; }
        set { _backgroundColor = value; }
    }

    /// <summary>
    /// Enables/disables an offscreen marker for a container in the case where the container is out of view of the user.
    /// </summary>
    public bool OffscreenMarkerEnabled
    {
        set { _offscreenMarkerEnabled = value; }
        get { return _offscreenMarkerEnabled; }
    }

    /// <summary>
    /// Enable or disable auto hiding of an container when it is not visible in the camera view.
    /// </summary>
    public bool AutoHideOffscreen 
    {
        set { _autoHideOffscreen = value; }
        get { return _autoHideOffscreen; }
    }

    /// <summary>
    /// Enable or disable button mode.
    /// </summary>
    public bool ButtonMode 
    {
        set { _buttonMode = value; }
        get { return _buttonMode; }
    }

    /// <summary>
    /// List of enrichments stored in the container.
    /// </summary>
    public List<Guid> ContainedEnrichments
    {
        get
        {
            // Asks the manager for enrichments of every type; ContainedEnrichments is the only
            // caller in this class that passes MediaType.All.
            var result = EnumerateEnrichments(MediaType.All);
            // A non-empty manager result wins and _enrichmentList is ignored; for example, a
            // manager holding two Guids returns those two even if ReadXml stored five in the
            // fallback list.
            return result.Count > 0 ? result : _enrichmentList;
        }
        // Replaces only the fallback list and leaves the manager unchanged, so the assigned value
        // shows through the getter only while the manager holds nothing; assigning null makes the
        // getter return null in that case, which WriteXml checks for.
        set { _enrichmentList = value; }
    }

    /// <summary>
    /// The center of rotation for this container as used by AR-90single.
    /// </summary>
    public Vector3 ChildRotationCenter 
    {
        get { return _childRotationCenter; }
        set { _childRotationCenter = value; }
    }

    /// <summary>
    /// The axis and angle of rotation for this container as used by AR-90single.
    /// </summary>
    public Quaternion ChildRotationAngle 
    {
        get { return _childRotationAngle; }
        set { _childRotationAngle = value; }
    }
    #endregion

    #endregion

    #region Private Members
    /// <summary>
    /// Each container owns a separate manager, created with the instance; AddEnrichment,
    /// EnumerateEnrichments and RemoveEnrichment all delegate to it.
    /// </summary>
    private EnrichmentManager _mediaManager = new EnrichmentManager();
    #endregion

    #region Constructor(s)

    /// <summary>
    /// Default constructor
    /// </summary>
    public ContainerEnrichment()
    {
        // Type is set first because Name is derived from it, so the default name is the enum
        // member's name until ReadXml or a caller replaces it.
        Type = MediaType.EnrichmentContainer;
        Name = Type.ToString();
    }
    #endregion

    #region IContainerProps
    public Guid AddEnrichment(IEnrichmentProps Enrichment, Guid GuidToUse)
    {
        // Returns the Guid the manager reports; once the manager holds an enrichment,
        // ContainedEnrichments switches from the fallback list to the manager's contents.
        return _mediaManager.AddEnrichment(Enrichment, GuidToUse);
    }

    public List<Guid> EnumerateEnrichments(MediaType Type)
    {
        // Guid.Empty is passed as the first argument together with the requested type.
        return _mediaManager.EnumerateEnrichments(Guid.Empty, Type);
    }

    public bool RemoveEnrichment(Guid MediaID)
    {
        // Removal affects only the manager; a Guid that is also in the fallback list stays there
        // and reappears in ContainedEnrichments if the manager becomes empty.
        return _mediaManager.RemoveMedia(MediaID);
    }
    #endregion

    #region IEnrichmentProps
    public override string SerializeToXml()
    {
        // Because the class implements IXmlSerializable, XmlSerializer writes the Enrichment root
        // named by the XmlRoot attribute and calls WriteXml for everything inside it.
        XmlSerializer serializer = new XmlSerializer(typeof(ContainerEnrichment));
        StringWriter stringWriter = new StringWriter();
        
        serializer.Serialize(stringWriter, this);

        // The text includes an XML declaration; since the target is a StringWriter, the declared
        // encoding is utf-16.
        return stringWriter.ToString();
    }
    #endregion

    #region IXmlSerializable implemetation

    public XmlSchema GetSchema()
    {
        // Returning null is the usual IXmlSerializable answer when no schema is supplied.
        return null;
    }

    /// <summary>
    /// Reads until the end element of this container and then moves past it, so only elements
    /// inside this container are taken as belonging to it. Unknown elements
    /// are skipped, and missing ones leave the current values unchanged.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        var enrichmentGuids = new List<Guid>();
        // Depth of the container's own element; an end element at exactly this depth marks the end
        // of its content.
        int startDepth = reader.Depth;
        // A self-closing container element has no separate end element, so the loop is skipped and
        // the Read after it just moves past the element.
        bool isEmpty = reader.IsEmptyElement;
        while (!isEmpty && reader.Read())
        {
            // MoveToContent skips whitespace and the comment that WriteXml writes first, so the
            // depth test sees the next real node; end elements of child elements sit one level
            // deeper and do not stop the loop.
            if (reader.MoveToContent() == XmlNodeType.EndElement && reader.Depth == startDepth)
            {
                break;
            }
            if (reader.IsStartElement())
            {
                // Skips children that are empty and carry no attributes, such as a self-closing
                // name element, so that property keeps its value; attribute-only elements like
                // position still pass this test.
                if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                {
                    switch (reader.Name)
                    {
                        case "media_type":
                            // Text-valued cases step onto the text node and read its Value; the
                            // loop's next Read then lands on the child's end element, which is one
                            // level deeper and ignored.
                            reader.Read();
                            // Convert.ToInt32 throws FormatException on non-numeric text, which
                            // aborts the rest of the read.
                            this.Type = (MediaType)(Convert.ToInt32(reader.Value));
                            break;
                        case "position":
                            float x, y, z = 0;

                            // A missing attribute makes the indexer return null, and
                            // ToSingle(null) gives 0. A decimal comma or point from the
                            // culture-dependent ToString in WriteXml reads under any culture.
                            x = ToSingle(reader["x"]);
                            y = ToSingle(reader["y"]);
                            z = ToSingle(reader["z"]);

                            this.Position = new Vector3(x, y, z);
                            break;
                        case "orientation":
                            float qx, qy, qz, qw = 0;

                            qx = ToSingle(reader["x"]);
                            qy = ToSingle(reader["y"]);
                            qz = ToSingle(reader["z"]);
                            qw = ToSingle(reader["w"]);

                            this.Orientation = new Quaternion(qx, qy, qz, qw);
                            break;
                        case "scale":
                            float sc_x, sc_y, sc_z = 0;

                            sc_x = ToSingle(reader["x"]);
                            sc_y = ToSingle(reader["y"]);
                            sc_z = ToSingle(reader["z"]);

                            this.Scale = new Vector3(sc_x, sc_y, sc_z);
                            break;
                        case "clip":
                            // Attribute-only element: all three values come from attributes of the
                            // clip element, looked up by name, so their written order does not
                            // matter.
                            this.EndMarkerPosition = ToDouble(reader["end_marker_position"]);
                            this.StartMarkerPosition = ToDouble(reader["start_marker_position"]);
                            this.ArrangerStartOffset = ToDouble(reader["arranger_start_offset"]);
                            break;
                        case "visibility":
                            reader.Read();
                            VisibilityMode = (VisibilityMode)(Convert.ToInt32(reader.Value));
                            break;
                        case "popup_delay":
                            reader.Read();
                            this.PopupDelay = ToSingle(reader.Value.Trim());
                            break;
                        case "name":
                            reader.Read();
                            this.Name = reader.Value;
                            break;
                        case "auto_play":
                            reader.Read();
                            // Any trimmed text other than "0" counts as true, so "1" and "yes"
                            // both read as true; WriteXml only ever writes "1" or "0".
                            this.IsAutoplay = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "loop":
                            reader.Read();
                            this.IsLoop = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "width":
                            reader.Read();
                            this.Width = ToSingle(reader.Value);
                            break;
                        case "height":
                            reader.Read();
                            this.Height = ToSingle(reader.Value);
                            break;
                        case "contained_enrichment":
                            reader.Read();
                            // Guids collect in a local list, one per element in document order,
                            // and are applied only after the loop; the Guid constructor throws
                            // FormatException when the text is not a Guid.
                            enrichmentGuids.Add(new Guid(reader.Value.Trim()));
                            break;
                        case "background_transparency":
                            reader.Read();
                            this.BackgroundTransparency = ToSingle(reader.Value.Trim());
                            break;
                        case "background_color":
                            // Starting from white only gives the variable a value; all four
                            // channels are overwritten from the attributes below.
                            Color color = Color.white;

                            color.r = ToSingle(reader["r"]);
                            color.g = ToSingle(reader["g"]);
                            color.b = ToSingle(reader["b"]);
                            color.a = ToSingle(reader["a"]);

                            this.BackgroundColor = color;
                            break;
                        case "offscreen_marker_enabled":
                            reader.Read();
                            this.OffscreenMarkerEnabled = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "autohide_offscreen":
                            reader.Read();
                            AutoHideOffscreen = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "button_mode":
                            reader.Read();
                            ButtonMode = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "child_rotation_center":
                            float rc_x, rc_y, rc_z = 0;

                            rc_x = ToSingle(reader["x"]);
                            rc_y = ToSingle(reader["y"]);
                            rc_z = ToSingle(reader["z"]);

                            this.ChildRotationCenter = new Vector3(rc_x, rc_y, rc_z);
                            break;
                        case "child_rotation_angle":
                            float ra_x, ra_y, ra_z, ra_w = 0;

                            ra_x = ToSingle(reader["x"]);
                            ra_y = ToSingle(reader["y"]);
                            ra_z = ToSingle(reader["z"]);
                            ra_w = ToSingle(reader["w"]);

                            this.ChildRotationAngle = new Quaternion(ra_x, ra_y, ra_z, ra_w);
                            break;
                        case "includeLanguage":
                            reader.Read();
                            this.IncludeLanguage = reader.Value;
                            break;
                        case "excludeLanguage":
                            reader.Read();
                            this.ExcludeLanguage = reader.Value;
                            break;
                        case "sortingOrder":
                            reader.Read();
                            this.SortingOrder = Convert.ToInt32(reader.Value);
                            break;
                        case "requiredSortingOrderLayers":
                            reader.Read();
                            this.RequiredSortingOrderLayers = Convert.ToInt32(reader.Value);
                            break;
                    }
                }
            }
        }

        // Moves past the container's end element, or past the self-closing element, leaving the
        // reader on the node after this container as XmlSerializer expects when ReadXml returns.
        reader.Read();

        // The list is replaced only when at least one contained_enrichment was read, so a
        // container written without any keeps its previous list; assignment goes through the
        // setter and does not add anything to the manager.
        if (enrichmentGuids.Count > 0)
        {
            ContainedEnrichments = enrichmentGuids;
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        // The comment carries the type's name for readers of the file; ReadXml skips it through
        // MoveToContent.
        writer.WriteComment(Type.ToString());

        // worldspace data
        writer.WriteElementString("media_type", ((int)Type).ToString());
        // Vector components go into attributes rather than text, and ReadXml reads them with the
        // reader's attribute indexer while still on the element.
        writer.WriteStartElement("position");
        // Floats are written with the current culture, so a comma-decimal locale writes "1,5",
        // which ReadXml reads back under any culture.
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

        // worldspace data

        // clip data
        writer.WriteStartElement("clip");
        // Attributes are written start, end, offset while ReadXml assigns end, start, offset; each
        // is read by name, so the written order is irrelevant.
        writer.WriteAttributeString("start_marker_position", StartMarkerPosition.ToString());
        writer.WriteAttributeString("end_marker_position", EndMarkerPosition.ToString());
        writer.WriteAttributeString("arranger_start_offset", ArrangerStartOffset.ToString());
        writer.WriteEndElement();

        // sequencing data
        writer.WriteElementString("visibility", ((int)VisibilityMode).ToString());
        writer.WriteElementString("popup_delay", PopupDelay.ToString());

        writer.WriteElementString("name", Name);
        // Booleans are written as "1" or "0" to match ReadXml's test against "0".
        writer.WriteElementString("auto_play", (IsAutoplay == true ? "1" : "0"));
        writer.WriteElementString("loop", (IsLoop == true ? "1" : "0"));
        writer.WriteElementString("width", Width.ToString());
        writer.WriteElementString("height", Height.ToString());
        writer.WriteElementString("background_transparency", BackgroundTransparency.ToString());

        writer.WriteStartElement("background_color");
        writer.WriteAttributeString("r", BackgroundColor.r.ToString());
        writer.WriteAttributeString("g", BackgroundColor.g.ToString());
        writer.WriteAttributeString("b", BackgroundColor.b.ToString());
        writer.WriteAttributeString("a", BackgroundColor.a.ToString());
        writer.WriteEndElement();

        writer.WriteElementString("offscreen_marker_enabled", (OffscreenMarkerEnabled == true ? "1" : "0"));
        writer.WriteElementString("autohide_offscreen", (AutoHideOffscreen == true ? "1" : "0"));

        // The getter runs once for the null test and again for the foreach, each time choosing
        // between the manager's list and the fallback list; when it returns null no
        // contained_enrichment elements are written.
        if (ContainedEnrichments != null)
        {
            foreach (Guid EnrichmentGuid in ContainedEnrichments)
            {
                // Format "D" gives the 36-character hyphenated form, which the Guid string
                // constructor in ReadXml accepts.
                writer.WriteElementString("contained_enrichment", EnrichmentGuid.ToString("D"));
            }
        }

        // ReadXml dispatches on element names, so button_mode following the Guid list is read like
        // any other element regardless of position.
        writer.WriteElementString("button_mode", (ButtonMode == true ? "1" : "0"));

        // AR-90single support
        writer.WriteStartElement("child_rotation_center");
        writer.WriteAttributeString("x", ChildRotationCenter.x.ToString());
        writer.WriteAttributeString("y", ChildRotationCenter.y.ToString());
        writer.WriteAttributeString("z", ChildRotationCenter.z.ToString());
        writer.WriteEndElement();

        writer.WriteStartElement("child_rotation_angle");
        writer.WriteAttributeString("x", ChildRotationAngle.x.ToString());
        writer.WriteAttributeString("y", ChildRotationAngle.y.ToString());
        writer.WriteAttributeString("z", ChildRotationAngle.z.ToString());
        writer.WriteAttributeString("w", ChildRotationAngle.w.ToString());
        writer.WriteEndElement();
        // End AR-90single support
        // i18n support
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
        // End i18n support
        writer.WriteElementString("sortingOrder", SortingOrder.ToString());
        // Every element written here has a matching case in ReadXml, so a written container reads
        // back with the same values for these properties.
        writer.WriteElementString("requiredSortingOrderLayers", RequiredSortingOrderLayers.ToString());
    }

    #endregion // IXmlSerializable implemetation
}
