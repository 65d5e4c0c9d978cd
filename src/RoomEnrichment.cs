/*
 * Holds a room's settings and converts them to and from XML. These settings are links to the
 * previous and next rooms, a background media ID, a preview string and size, a child rotation, an
 * orientation marker and the IDs of the enrichments the room contains. Child enrichments live in a
 * private EnrichmentManager, reached through AddEnrichment, RemoveEnrichment or RemoveMedia, and
 * EnumerateEnrichments. ContainedEnrichments reports the manager's IDs when it has any, and
 * otherwise reports a list assigned directly, which is the list ReadXml fills. SerializeToXml
 * passes the object to XmlSerializer, which calls WriteXml, and ReadXml accepts the same element
 * names in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Names the root element Enrichment, the same root TextEnrichment uses, so the root name alone
/// does not tell the kinds apart; the media_type element that WriteXml writes first carries the
/// kind.
/// </summary>
[XmlRoot("Enrichment")]
public class RoomEnrichment : EnrichmentPropsImpl, IRoomProps, IXmlSerializable, IContainerProps
{
    private string _previewTextureString = string.Empty;
    /// <summary>
    /// Preview size defaults to 240 by 120 and is written as the preview_width and preview_height
    /// elements.
    /// </summary>
    private int _previewWidth = 240;
    private int _previewHeight = 120;
    private Vector3 _childRotationCenter = Vector3.zero;
    /// <summary>
    /// Child rotation starts at the origin with the identity rotation, so a room whose XML lacks
    /// these elements applies no child rotation.
    /// </summary>
    private Quaternion _childRotationAngle = Quaternion.identity;

    /// <summary>
    /// Owns the child enrichments; it is created with the room and never reassigned, so every add,
    /// remove and enumerate call reaches the same manager.
    /// </summary>
    private EnrichmentManager _mediaManager = new EnrichmentManager();
    /// <summary>
    /// Stays null until assigned through ContainedEnrichments, and is returned only while the
    /// manager lists no enrichments.
    /// </summary>
    private List<System.Guid> _enrichmentList;
    private Guid _previousRoomId = Guid.Empty;
    private Guid _nextRoomId = Guid.Empty;
    private Guid _backgroundMediaId = Guid.Empty;
    private eFinalRoomAction _finalRoomAction = eFinalRoomAction.ActionNextRoom;
    private TransitionBase.TransitionType _transition;
    private bool _readOnly;

    private Vector3 _orientationMarkerPosition = new Vector3();
    /// <summary>
    /// new Quaternion() has all four components zero, unlike _childRotationAngle, which starts as
    /// identity; a room whose XML lacks orientationMarkerRotation keeps this zero quaternion.
    /// </summary>
    private Quaternion _orientationMarkerRotation = new Quaternion();

    public RoomEnrichment()
    {
        // Fixes the media type to Room and uses its enum name, "Room", as the first Name; ReadXml
        // can overwrite both values from the file.
        Type      = MediaType.Room;
        Name      = Type.ToString();
    }

    /// <summary>
    /// Holds the preview as a string and writes it unchanged to the preview element; ReadXml
    /// ignores a value of "0" and keeps the string already set.
    /// </summary>
    public string PreviewTextureString{
        get{
            return _previewTextureString;
        }
        set{
            _previewTextureString = value;
        }
    }

    /// <summary>
    /// Rooms never act as buttons: the getter always returns false and any assigned value is
    /// discarded.
    /// </summary>
    public bool ButtonMode {
        get { return false; }
        set{}
    }

    public TransitionBase.TransitionType TransitionType{
        get{
            return _transition;
        }
        set{
            _transition = value;
        }
    }

    public int PreviewWidth{
        get{
            return _previewWidth;
        }
        set{
            _previewWidth = value;
        }
        
    }
    public int PreviewHeight{
        get{
            return _previewHeight;
        }
        set{
            _previewHeight = value;
        }
    }

    public bool ReadOnly {
        get {
            return _readOnly;
        }
        set {
            _readOnly = value;
        }
    }

    /// <summary>
    /// Guid.Empty until set; WriteXml writes it in "D" form and ReadXml parses it back with new
    /// Guid, so the value survives a save and reload.
    /// </summary>
    public Guid PreviousRoomID
    {
        get
        {
            return _previousRoomId;
        }

        set
        {
            _previousRoomId = value;
        }
    }

    public Guid NextRoomID
    {
        get
        {
            return _nextRoomId;
        }

        set
        {
            _nextRoomId = value;
        }
    }

    public eFinalRoomAction FinalRoomAction
    {
        get
        {
            return _finalRoomAction;
        }

        set
        {
            _finalRoomAction = value;
        }
    }

    public Guid BackgroundMediaID
    {
        get
        {
            return _backgroundMediaId;
        }
        set
        {
            _backgroundMediaId = value;
        }
    }

    /// <summary>
    /// Prefers the live IDs from the manager and falls back to the last assigned list only when the
    /// manager yields none; that list may be null, which is why WriteXml checks. The setter does
    /// not touch the manager, so an assigned list is returned only while the manager stays empty.
    /// </summary>
    public List<System.Guid> ContainedEnrichments
    {
        get
        {
            var result = EnumerateEnrichments(MediaType.All);
            return result.Count > 0 ? result : _enrichmentList;
        }
        set
        {
            _enrichmentList = value;
        }
    }

    public Vector3 ChildRotationCenter
    {
        get
        {
            return _childRotationCenter;
        }
        set
        {
            _childRotationCenter = value;
        }
    }
    public Quaternion ChildRotationAngle
    {
        get
        {
            return _childRotationAngle;
        }
        set
        {
            _childRotationAngle = value;
        }
    }
    public Vector3 OrientationMarkerPosition
    {
        get
        {
            // A zero vector counts as unset: the getter replaces it with (0, 0, 0.5) and keeps
            // that value. A marker therefore cannot sit exactly at the origin, and setting
            // Vector3.zero reads back as (0, 0, 0.5).
            if(_orientationMarkerPosition == Vector3.zero){
                _orientationMarkerPosition = new Vector3(0.0f,0.0f,0.5f);
            }
            return _orientationMarkerPosition;
        }
        set
        {
            _orientationMarkerPosition = value;
        }
    }
    public Quaternion OrientationMarkerRotation
    {
        get
        {
            return _orientationMarkerRotation;
        }
        set
        {
            _orientationMarkerRotation = value;
        }
    }

    /// <summary>
    /// Passes the child and the requested ID to the manager and returns the ID the manager reports.
    /// </summary>
    public System.Guid AddEnrichment(IEnrichmentProps Enrichment, System.Guid GuidToUse){
        return _mediaManager.AddEnrichment(Enrichment, GuidToUse);
    }

    /// <summary>
    /// RemoveEnrichment and RemoveMedia make the same manager call under two names, and both return
    /// the manager's result.
    /// </summary>
    public bool RemoveEnrichment(Guid MediaID){
        return _mediaManager.RemoveMedia(MediaID);
    }

    public bool RemoveMedia(Guid MediaID)
    {
        return _mediaManager.RemoveMedia(MediaID);
    }

    public List<Guid> EnumerateEnrichments(MediaType Type)
    {
        // Passes Guid.Empty as the manager's first argument, with the given type as the filter;
        // ContainedEnrichments calls this with MediaType.All.
        return _mediaManager.EnumerateEnrichments(Guid.Empty, Type);
    }

    public override string SerializeToXml()
    {
        // Because the class implements IXmlSerializable, XmlSerializer writes the Enrichment root
        // element and calls WriteXml for its content; the returned string is the whole document.
        XmlSerializer serializer = new XmlSerializer(typeof(RoomEnrichment));
        System.IO.StringWriter writer = new System.IO.StringWriter();
        serializer.Serialize(writer, this);
        return writer.ToString();
    }

    /// <summary>
    /// No schema is supplied; the XML shape is defined only by ReadXml and WriteXml.
    /// </summary>
    public XmlSchema GetSchema() { return (null); }

    public void ReadXml(XmlReader reader) 
    {
        // Collect contained enrichments first and assign them once reading is done
        List<Guid> containedEnrichmentIds = new List<Guid>();

        // Reads every node to the end of the reader and acts only on start elements with known
        // names, so element order does not matter and unknown elements are passed over.
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                // Skips empty elements that have no attributes, such as an empty name element, and
                // leaves the current value. Attribute-only elements such as position still pass
                // because they carry attributes.
                if (reader.IsEmptyElement && (reader.AttributeCount == 0))
                    continue;
                switch (reader.Name)
                {
                        case "media_type":
                            // Each text-valued case first steps from the start tag to its text
                            // node, whose Value holds the element's content.
                            reader.Read();
                            // Whole numbers go through Convert; fractions through ToSingle and
                            // ToDouble, which read the writer's ToString in any culture.
                            Type = (MediaType)Convert.ToInt32(reader.Value);
                            break;
                        
                        case "preview_width":
                            reader.Read();
                            PreviewWidth = Convert.ToInt32(reader.Value);
                            break;

                        case "preview_height":
                            reader.Read();
                            PreviewHeight = Convert.ToInt32(reader.Value);
                            break;

                        case "position":
                            // Vector and quaternion cases read their numbers from attributes on
                            // the start element itself, without moving the reader.
                            float x, y, z = 0.0f;
                            x = ToSingle(reader["x"]);
                            y = ToSingle(reader["y"]);
                            z = ToSingle(reader["z"]);
                            this.Position = new Vector3(x, y, z);
                            break;

                        case "orientation":
                            float x1, y1, z1, w1 = 0.0f;
                            x1 = ToSingle(reader["x"]);
                            y1 = ToSingle(reader["y"]);
                            z1 = ToSingle(reader["z"]);
                            w1 = ToSingle(reader["w"]);
                            this.Orientation = new Quaternion(x1, y1, z1, w1);
                            break;

                        case "scale":
                            float x2, y2, z2 = 0.0f;
                            x2 = ToSingle(reader["x"]);
                            y2 = ToSingle(reader["y"]);
                            z2 = ToSingle(reader["z"]);
                            this.Scale = new Vector3(x2, y2, z2);
                            break;

                        case "clip":
                            // Reads the three clip times by attribute name, so it does not matter
                            // that the assignment order differs from the order WriteXml writes
                            // them.
                            this.EndMarkerPosition = ToDouble(reader["end_marker_position"]);
                            this.StartMarkerPosition = ToDouble(reader["start_marker_position"]);
                            this.ArrangerStartOffset = ToDouble(reader["arranger_start_offset"]);
                            break;

                        case "visibility":
                            reader.Read();
                            this.VisibilityMode = (VisibilityMode)Convert.ToInt32(reader.Value);
                            break;

                        case "finalroomaction":
                            reader.Read();
                            FinalRoomAction = (eFinalRoomAction)Convert.ToInt32(reader.Value);
                            break;

                        case "popup_delay":
                            reader.Read();
                            this.PopupDelay = ToSingle(reader.Value.Trim());
                            break;

                        case "name":
                            reader.Read();
                            Name = reader.Value;
                            break;

                        case "auto_play":
                            reader.Read();
                            // Any trimmed text other than "0" counts as true, so "1" and "true"
                            // both turn autoplay on; WriteXml only ever writes "1" or "0".
                            this.IsAutoplay = (reader.Value.Trim() != "0");
                            break;

                        case "loop":
                            reader.Read();
                            this.IsLoop = (reader.Value.Trim() != "0");
                            break;

                        case "preview":
                            reader.Read();
                            // A value of "0" means no preview and leaves PreviewTextureString as
                            // it was; any other value is stored trimmed.
                            if (reader.Value.Trim() != "0") { PreviewTextureString = reader.Value.Trim(); }
                            break;

                        case "readonly":
                            reader.Read();
                            ReadOnly = (reader.Value.Trim() != "0");
                            break;

                        case "contained_enrichment":
                            reader.Read();
                            // Each contained_enrichment element adds one ID to the local list, so
                            // duplicate IDs are kept. A malformed GUID makes new Guid throw, which
                            // ends the read part-way.
                            containedEnrichmentIds.Add(new Guid(reader.Value.Trim()));
                            break;

                        case "previous_room":
                            reader.Read();
                            // The room links are parsed with new Guid after trimming, so
                            // surrounding whitespace is accepted but any text that is not a GUID
                            // throws.
                            this.PreviousRoomID = new Guid(reader.Value.Trim());
                            break;

                        case "next_room":
                            reader.Read();
                            this.NextRoomID = new Guid(reader.Value.Trim());
                            break;

                        case "background_media_id":
                            reader.Read();
                            this.BackgroundMediaID = new Guid(reader.Value.Trim());
                            break;

                        case "child_rotation_center":
                            float x3, y3, z3 = 0.0f;
                            x3 = ToSingle(reader["x"]);
                            y3 = ToSingle(reader["y"]);
                            z3 = ToSingle(reader["z"]);
                            this.ChildRotationCenter = new Vector3(x3, y3, z3);
                            break;

                        case "child_rotation_angle":
                            float x4, y4, z4, w4= 0.0f;
                            x4 = ToSingle(reader["x"]);
                            y4 = ToSingle(reader["y"]);
                            z4 = ToSingle(reader["z"]);
                            w4 = ToSingle(reader["w"]);
                            this.ChildRotationAngle = new Quaternion(x4, y4, z4, w4);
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
                            // Unlike the other integer fields, this value is read through
                            // ReadContentAsInt, which parses the text by XML rules and moves the
                            // reader past the content.
                            TransitionType = (TransitionBase.TransitionType)reader.ReadContentAsInt();
                            break;

                        case "orientationMarkerPosition":
                            float x5, y5, z5 = 0.0f;
                            x5 = ToSingle(reader["x"]);
                            y5 = ToSingle(reader["y"]);
                            z5 = ToSingle(reader["z"]);
                            // Goes through the property setter, so a stored (0, 0, 0) becomes (0,
                            // 0, 0.5) the first time the getter runs.
                            this.OrientationMarkerPosition = new Vector3(x5, y5, z5);
                            break;

                        case "orientationMarkerRotation":
                            float x6, y6, z6, w6 = 0.0f;
                            x6 = ToSingle(reader["x"]);
                            y6 = ToSingle(reader["y"]);
                            z6 = ToSingle(reader["z"]);
                            w6 = ToSingle(reader["w"]);
                            this.OrientationMarkerRotation = new Quaternion(x6, y6, z6, w6);
                            break;
                    }
            }
        }

        // Only a non-empty set of IDs replaces the assigned list, so XML with no
        // contained_enrichment elements leaves any earlier list in place.
        if (containedEnrichmentIds.Count > 0)
        {
            ContainedEnrichments = containedEnrichmentIds;
        }
    }


    public void WriteXml(XmlWriter writer)
    {
        // Writes the child elements in a fixed order inside the root element that XmlSerializer
        // opens. This leading XML comment holds Type's enum name for people reading the file, and
        // ReadXml does not act on it.
        writer.WriteComment(Type.ToString());
        
        // Enums are stored as integers, so renumbering MediaType, VisibilityMode, eFinalRoomAction
        // or the transition type changes how saved files read back.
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

        writer.WriteElementString("visibility", ((int)this.VisibilityMode).ToString());
        writer.WriteElementString("finalroomaction", ((int)FinalRoomAction).ToString());

        writer.WriteElementString("popup_delay", PopupDelay.ToString());
        writer.WriteElementString("name", Name);
        writer.WriteElementString("auto_play", IsAutoplay ? "1" : "0");
        writer.WriteElementString("loop", IsLoop ? "1" : "0");
        // Written as stored, so a room with no preview string writes an empty preview element.
        writer.WriteElementString("preview", PreviewTextureString);

        writer.WriteElementString("preview_width", PreviewWidth.ToString());
        writer.WriteElementString("preview_height", PreviewHeight.ToString());

        writer.WriteElementString("readonly", ReadOnly ? "1" : "0");

        // All three room links are written even when they are Guid.Empty, and each parses back to
        // the same value.
        writer.WriteElementString("previous_room", PreviousRoomID.ToString("D"));

        writer.WriteElementString("next_room", NextRoomID.ToString("D"));

        writer.WriteElementString("background_media_id", BackgroundMediaID.ToString("D"));

        // Goes through the ContainedEnrichments getter, so it writes the manager's IDs when there
        // are any and otherwise the assigned list, one element per ID; nothing is written when
        // that list is null.
        if (ContainedEnrichments != null)
        {
            foreach (Guid ID in ContainedEnrichments)
            {
                writer.WriteElementString("contained_enrichment", ID.ToString("D"));
            }
        }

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
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
        writer.WriteElementString("transition", ((int)TransitionType).ToString());

        writer.WriteStartElement("orientationMarkerPosition");
        // Reads through the property getter, so an unset marker is written as (0, 0, 0.5) and
        // reads back as that value.
        writer.WriteAttributeString("x", OrientationMarkerPosition.x.ToString());
        writer.WriteAttributeString("y", OrientationMarkerPosition.y.ToString());
        writer.WriteAttributeString("z", OrientationMarkerPosition.z.ToString());
        writer.WriteEndElement();

        writer.WriteStartElement("orientationMarkerRotation");
        writer.WriteAttributeString("x", OrientationMarkerRotation.x.ToString());
        writer.WriteAttributeString("y", OrientationMarkerRotation.y.ToString());
        writer.WriteAttributeString("z", OrientationMarkerRotation.z.ToString());
        writer.WriteAttributeString("w", OrientationMarkerRotation.w.ToString());
        writer.WriteEndElement();
    }
}
