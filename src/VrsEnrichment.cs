/*
 * Converts a VRS media enrichment to and from XML through the IXmlSerializable hooks.
 * SerializeToXml hands the object to XmlSerializer, which writes the Enrichment root element and
 * calls WriteXml for its children. Reading runs the other way: XmlSerializer builds the object
 * with the parameterless constructor and then calls ReadXml, which scans the nodes and sets
 * properties by element name. Values missing from the XML keep the constructor defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The root element name applies only when XmlSerializer wraps the object; WriteXml writes just the
/// child elements.
/// </summary>
[XmlRoot("Enrichment")]
public class VrsEnrichment : EnrichmentPropsImpl, IVrsProps, IMediaLoaderProps, IXmlSerializable {
    string _mediaPath = string.Empty;

    static Dictionary<string, int> rp;

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to deserialize, so its defaults exist
    /// before ReadXml runs.
    /// </summary>
    public VrsEnrichment() {
        Type = MediaType.Vrs;
        // Name comes from the enum member's name, so it reads "Vrs" until a name element overrides
        // it.
        Name = Type.ToString();
        IsBackgroundMedia = true;
    }

    public string MediaPath {
        get { return _mediaPath; }
        set { _mediaPath = value; }
    }

    public override string SerializeToXml() {
        // Because the type implements IXmlSerializable, the serializer calls WriteXml rather than
        // reflecting over the properties.
        var serializer = new XmlSerializer(typeof(VrsEnrichment));
        var sw = new StringWriter();
        serializer.Serialize(sw, this);
        return sw.ToString();
    }

    public XmlSchema GetSchema() {
        return null;
    }

    public void ReadXml(XmlReader reader) {
        // The loop keeps reading until Read returns false, so it handles elements in any order and
        // skips unknown names in the default branch.
        while (reader.Read()) {
            if (reader.IsStartElement()) {
                // An empty element with no attributes is skipped, so the property keeps its
                // current value. Elements like <position x="1" y="2"/> carry their data in
                // attributes and still go through the switch.
                if (reader.IsEmptyElement && reader.AttributeCount <= 0)
                    continue;
                switch (reader.Name) {
                    case "media_type":
                        // This moves onto the text child, so reader.Value is the element's content
                        // rather than its name.
                        reader.Read();
                        // The integer is cast without checking that it matches a defined MediaType
                        // member.
                        this.Type = (MediaType)Convert.ToInt32(reader.Value);
                        break;
                    case "media_path":
                        reader.Read();
                        MediaPath = reader.Value.Trim();
                        break;
                    case "position":
                        // The indexer returns the named attribute or null, so the attributes can
                        // appear in any order.
                        var x = ToSingle(reader["x"]);
                        var y = ToSingle(reader["y"]);
                        var z = 0f;
                        // A missing z attribute gives null, which ToSingle turns into 0,
                        // so a two-attribute position becomes (x, y, 0).
                        z = ToSingle(reader["z"]);
                        this.Position = new Vector3(x, y, z);
                        break;
                    case "orientation":
                        var qx = ToSingle(reader["x"]);
                        var qy = ToSingle(reader["y"]);
                        var qz = ToSingle(reader["z"]);
                        var qw = 0f;
                        qw = ToSingle(reader["w"]);
                        // Quaternion takes its components in x, y, z, w order, and the values are
                        // used as read without normalizing.
                        this.Orientation = new Quaternion(qx, qy, qz, qw);
                        break;
                    case "scale":
                        var sx = ToSingle(reader["x"]);
                        var sy = ToSingle(reader["y"]);
                        var sz = 0f;
                        sz = ToSingle(reader["z"]);
                        this.Scale = new Vector3(sx, sy, sz);
                        break;
                    case "clip":
                        EndMarkerPosition = ToDouble(reader["end_marker_position"]);
                        StartMarkerPosition = ToDouble(reader["start_marker_position"]);
                        ArrangerStartOffset = ToDouble(reader["arranger_start_offset"]);
                        break;
                    case "visibility":
                        reader.Read();
                        VisibilityMode = (VisibilityMode)Convert.ToInt32(reader.Value);
                        break;
                    case "popup_delay":
                        reader.Read();
                        this.PopupDelay = ToSingle(reader.Value.Trim());
                        break;
                    case "name":
                        reader.Read();
                        // Unlike media_path, the name text is not trimmed.
                        Name = reader.Value;
                        break;
                    case "auto_play":
                        reader.Read();
                        // Any text other than exactly "0" counts as true, so "1", "true" and "no"
                        // all enable autoplay.
                        IsAutoplay = reader.Value.Trim() != "0";
                        break;
                    case "loop":
                        reader.Read();
                        IsLoop = reader.Value.Trim() != "0";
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
                        IsBackgroundMedia = reader.Value.Trim() != "0";
                        break;
                    case "includeLanguage":
                        reader.Read();
                        IncludeLanguage = reader.Value;
                        break;
                    case "excludeLanguage":
                        reader.Read();
                        ExcludeLanguage = reader.Value;
                        break;
                    default: break;
                }
            }
        }
    }

    public void WriteXml(XmlWriter writer) {
        // The comment only helps a human reader. IsStartElement moves past comments, so ReadXml
        // never sees it.
        writer.WriteComment(this.Type.ToString());
        // The enum is written as its integer, which the Convert.ToInt32 cast in ReadXml turns back
        // into the enum.
        writer.WriteElementString("media_type", ((int)this.Type).ToString());
        writer.WriteElementString("media_path", this.MediaPath);

        writer.WriteStartElement("position");
        // Numbers are written with ToString in the current culture, so "1,5" or "1.5"; the
        // reader takes either under any culture.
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

        writer.WriteElementString("visibility", ((int)VisibilityMode).ToString());
        writer.WriteElementString("popup_delay", PopupDelay.ToString());
        // ReadXml has no case for duration, so on reading this element falls to the default branch
        // and is skipped.
        writer.WriteElementString("duration", Duration.ToString());
        writer.WriteElementString("name", Name);
        // Booleans are written as "1" or "0" to match the != "0" test used when reading.
        writer.WriteElementString("auto_play", IsAutoplay ? "1" : "0");
        writer.WriteElementString("loop", IsLoop ? "1" : "0");
        writer.WriteElementString("width", Width.ToString());
        writer.WriteElementString("height", Height.ToString());
        writer.WriteElementString("background_media", IsBackgroundMedia ? "1" : "0");
        // When the value is null or empty, the element is written with no content. ReadXml then
        // skips it at the empty-element check, so the language property keeps its prior value.
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
    }
}
