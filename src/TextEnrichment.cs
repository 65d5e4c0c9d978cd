/*
 * Holds a text element's font, size, alignment, transparency, color and content, plus the shared
 * placement, timing and click settings, and converts them to and from XML. The stored content acts
 * as a lookup key: the Content getter passes it to LocalizationManager, while WriteXml saves the
 * raw stored string. A save and reload therefore keeps the key, not its translation.
 * SerializeToXml passes the object to XmlSerializer, which calls WriteXml, and ReadXml accepts the
 * same element names in any order.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("Enrichment")]
public class TextEnrichment : EnrichmentPropsImpl, ITextProps, IXmlSerializable
{
    /// <summary>
    /// A new text element starts as Arial at size 20, fully opaque and centred, with empty content.
    /// </summary>
    private string _fontName = "Arial";
    private int _fontSize = 20;
    private float _transparency = 1.0f;
    /// <summary>
    /// Color32(0, 0, 0, 255) converts to an opaque black Color, with alpha 1.
    /// </summary>
    private Color _color = new Color32(0, 0, 0, 255);
    private TextAnchor _alignment = TextAnchor.MiddleCenter;
    private string _content = string.Empty;

    public TextEnrichment()
    {
        // Fixes the media type to Text and uses its enum name, "Text", as the first Name; ReadXml
        // can overwrite both values.
        Type = MediaType.Text;
        Name = Type.ToString();
    }

    public string FontName
    {
        get
        {
            return _fontName;
        }

        set
        {
            _fontName = value;
        }
    }

    public int FontSize
    {
        get
        {
            return _fontSize;
        }

        set
        {
            _fontSize = value;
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

    public TextAnchor Alignment
    {
        get
        {
            return _alignment;
        }

        set
        {
            _alignment = value;
        }
    }

    public string Content
    {
        get
        {
            // Empty or null content is returned unchanged, with no lookup.
            if (string.IsNullOrEmpty(_content))
            {
                return _content;
            }
            // Passes the stored text as both arguments to LocalizationManager.GetString and
            // returns whatever that call gives.
            return Singleton<LocalizationManager>.Instance.GetString(_content,_content);
        }

        set
        {
            // Stores the value when nothing is stored yet, or when it differs from what the getter
            // would return now, so assigning back the displayed string keeps the stored key.
            // Example: "greeting" is stored and shown as "Hello"; setting "Hello" keeps
            // "greeting", while setting "Hi" replaces it.
            if (string.IsNullOrEmpty(_content) || (!(value.Equals(Singleton<LocalizationManager>.Instance.GetString(_content,_content)))))
            {
                _content = value;
            }
        }
    }

    public override string SerializeToXml()
    {
        // Because the class implements IXmlSerializable, XmlSerializer writes the Enrichment root
        // element and calls WriteXml for its content.
        XmlSerializer serializer = new XmlSerializer(typeof(TextEnrichment));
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
        // Reads every node to the end and acts only on start elements with known names, so element
        // order does not matter.
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                // Empty elements without attributes are skipped and keep their current value;
                // text_color and the vector elements still pass because they carry attributes.
                if (reader.IsEmptyElement && (reader.AttributeCount == 0))
                    continue;
                switch (reader.Name)
                {

                    case "media_type":
                        // Text-valued cases step from the start tag to the text node before
                        // reading Value.
                        reader.Read();
                        Type = (MediaType)Convert.ToInt32(reader.Value);
                        break;

                    case "font_name":
                        reader.Read();
                        FontName = reader.Value;
                        break;

                    case "font_size":
                        reader.Read();
                        FontSize = Convert.ToInt32(reader.Value);
                        break;

                    case "text_alignment":
                        reader.Read();
                        Alignment = (TextAnchor)Convert.ToInt32(reader.Value);
                        break;

                    case "text_transparency":
                        reader.Read();
                        Transparency = ToSingle(reader.Value.Trim());
                        break;

                    case "text_color":
                        // Starts from white, but all four channels are then overwritten from the
                        // r, g, b and a attributes.
                        Color colorToBe = Color.white;
                        colorToBe.r = ToSingle(reader["r"]);
                        colorToBe.g = ToSingle(reader["g"]);
                        colorToBe.b = ToSingle(reader["b"]);
                        colorToBe.a = ToSingle(reader["a"]);
                        Color = colorToBe;
                        break;

                    case "text_content":
                        reader.Read();
                        // Goes through the Content setter; on a new instance nothing is stored
                        // yet, so the text is stored unchanged.
                        Content = reader.Value;
                        break;

                    case "position":
                        float x, y, z = 0.0f;
                        // Vector and quaternion numbers come from attributes on the start element,
                        // without moving the reader.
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
                        this.EndMarkerPosition = ToDouble(reader["end_marker_position"]);
                        this.StartMarkerPosition = ToDouble(reader["start_marker_position"]);
                        this.ArrangerStartOffset = ToDouble(reader["arranger_start_offset"]);
                        break;

                    case "visibility":
                        reader.Read();
                        this.VisibilityMode = (VisibilityMode)Convert.ToInt32(reader.Value);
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
                        // Any trimmed text other than "0" counts as true; WriteXml writes only "1"
                        // or "0".
                        this.IsAutoplay = (reader.Value.Trim() != "0");
                        break;

                    case "loop":
                        reader.Read();
                        this.IsLoop = (reader.Value.Trim() != "0");
                        break;

                    case "width":
                        reader.Read();
                        this.Width = ToSingle(reader.Value);
                        break;

                    case "height":
                        reader.Read();
                        Height = ToSingle(reader.Value);
                        break;

                    case "includeLanguage":
                        reader.Read();
                        IncludeLanguage = reader.Value;
                        break;
                    case "excludeLanguage":
                        reader.Read();
                        ExcludeLanguage = reader.Value;
                        break;
                    case "sortingOrder":
                        reader.Read();
                        SortingOrder = Convert.ToInt32(reader.Value);
                        break;
                    case "clickAction":
                        reader.Read();
                        // Stored as the enum's integer value; the URL element is read separately
                        // below.
                        this.ClickAction = (ClickAction)Convert.ToInt32(reader.Value);
                        break;
                    case "clickActionURL":
                        reader.Read();
                        // Read whenever present, though WriteXml writes it only when ClickAction
                        // is URL.
                        ClickActionURL = reader.Value;
                        break;
                    case "requiredSortingOrderLayers":
                        reader.Read();
                        RequiredSortingOrderLayers = Convert.ToInt32(reader.Value);
                        break;
                }
            }
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        // The leading XML comment holds Type's enum name for people reading the file, and ReadXml
        // does not act on it.
        writer.WriteComment(Type.ToString());

        writer.WriteElementString("media_type", ((int)Type).ToString());

        writer.WriteElementString("font_name", FontName);

        writer.WriteElementString("font_size", FontSize.ToString());

        writer.WriteElementString("text_alignment", ((int)Alignment).ToString());

        writer.WriteElementString("text_transparency", Transparency.ToString());

        writer.WriteStartElement("text_color");
        writer.WriteAttributeString("r", Color.r.ToString());
        writer.WriteAttributeString("g", Color.g.ToString());
        writer.WriteAttributeString("b", Color.b.ToString());
        writer.WriteAttributeString("a", Color.a.ToString());
        writer.WriteEndElement();

        // Writes the stored string rather than the Content getter's localized result, so the key
        // survives a save and reload.
        writer.WriteElementString("text_content", _content );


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
        writer.WriteElementString("popup_delay", PopupDelay.ToString());
        writer.WriteElementString("name", Name);
        writer.WriteElementString("auto_play", IsAutoplay ? "1" : "0");
        writer.WriteElementString("loop", IsLoop ? "1" : "0");
        writer.WriteElementString("width", Width.ToString());
        writer.WriteElementString("height", Height.ToString());
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
        writer.WriteElementString("sortingOrder", SortingOrder.ToString());
        writer.WriteElementString("requiredSortingOrderLayers", RequiredSortingOrderLayers.ToString());

        writer.WriteElementString("clickAction", ((int)this.ClickAction).ToString());
        // For any other click action the URL is left out, and a later read leaves ClickActionURL
        // unchanged.
        if (this.ClickAction == global::ClickAction.URL)
        {
            writer.WriteElementString("clickActionURL", ClickActionURL);
        }
    }
}
