/*
 * Holds the settings of an audio enrichment and converts them to and from XML. It keeps its own
 * media path, volume and play-at-center flag, and uses the transform, clip markers, visibility and
 * playback flags from its base class. SerializeToXml hands the object to an XmlSerializer, and
 * WriteXml emits each value as a child element. ReadXml parses those same element names back in
 * any order.
 */
using System;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using UnityEngine.SceneManagement;

/// <summary>
/// Names the root element "Enrichment", so SerializeToXml wraps everything WriteXml writes in an
/// Enrichment element.
/// </summary>
[XmlRootAttribute("Enrichment")]
public class AudioEnrichment : EnrichmentPropsImpl, IAudioProps, IMediaLoaderProps, IXmlSerializable, ISoundProps
{

    string _mediaPath = string.Empty;
    float _volume = 0.1f; // default volume
    private float _initialVolume = 0.1f;
    private bool _playAtCenter;
    /// <summary>
    /// Private and assigned only by this initializer, so PositionToPlaySoundAt always returns the
    /// origin (0,0,0).
    /// </summary>
    private Vector3 _playAtPosition = new Vector3(0f,0f,0f);

    public AudioEnrichment()
    {
        // Sets the media type to Audio on creation, but ReadXml replaces it with whatever the
        // media_type element holds.
        Type = MediaType.Audio;
    }
    public string MediaPath
    {
        get
        {
            return _mediaPath;
        }
        set
        {
            _mediaPath = value;
        }
    }

    public float Volume
    {
        get { return this._volume; }
        set { this._volume = value; }
    }

    /// <summary>
    /// Only ReadXml sets this, copying the loaded volume, so it keeps the level from the file while
    /// Volume may be changed afterwards.
    /// </summary>
    public float InitialVolume
    {
        get { return this._initialVolume; }
        private set { this._initialVolume = value; }
    }
    public bool PlayAtCenter
    {
        get
        {
            return _playAtCenter;
        }
        set
        {
            _playAtCenter = value;
        }
    }

    public Vector3 PositionToPlaySoundAt
    {
        get
        {
            return _playAtPosition;
        }
    }   

    /// <summary>
    /// Because the class implements IXmlSerializable, the XmlSerializer calls WriteXml for the body
    /// instead of reflecting over public properties.
    /// </summary>
    public override string SerializeToXml()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(AudioEnrichment));
        StringWriter writer = new StringWriter();
        serializer.Serialize(writer
        , this);

        return writer.ToString();
    }


    /// <summary>
    /// Returning null is the expected result for IXmlSerializable.GetSchema; no schema is used in
    /// reading or writing.
    /// </summary>
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// Read the current media from XML
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Reads node by node to the end of the input instead of stopping at the closing Enrichment
        // tag. Element names not matched below are ignored, and so are non-element nodes such as
        // the type-name comment WriteXml writes.
        while (reader.Read())
        {
            // if not an element, go to next

            if (!reader.IsStartElement())
            {
                continue;
            }
            
            // if empty and no attribute, go to next
            if(reader.IsEmptyElement && reader.AttributeCount == 0) 
            {
                // An element that is empty and has no attributes, such as a self-closing name
                // element, is skipped, so the matching property keeps the value it already had.
                continue;
            }

            // depend on the element
            switch (reader.Name)
            {
                case "media_type":
                    // Text-valued cases advance one node onto the element's text child and read
                    // its Value.
                    reader.Read();
                    // The text must be an integer, e.g. "3" casts to the MediaType whose value is
                    // 3; Convert.ToInt32 throws FormatException on non-numeric text.
                    this.Type = (MediaType) Convert.ToInt32(reader.Value);
                    break;

                case "media_path":
                    reader.Read();
                    // The path is trimmed of surrounding whitespace, while name and the language
                    // values below are stored untrimmed.
                    this._mediaPath = reader.Value.Trim();
                    break;

                case "position":
                    float px, py, pz = 0;
                    // WriteXml writes with ToString() in the current culture; ToSingle reads a
                    // decimal comma or point under any culture.
                    px = ToSingle(reader["x"]);
                    py = ToSingle(reader["y"]);
                    pz = ToSingle(reader["z"]);
                    this.Position = new Vector3(px, py, pz);
                    break;

                case "orientation":
                    float rx, ry, rz, rw = 0.0f;
                    rx = ToSingle(reader["x"]);
                    ry = ToSingle(reader["y"]);
                    rz = ToSingle(reader["z"]);
                    rw = ToSingle(reader["w"]);
                    this.Orientation = new Quaternion(rx, ry, rz, rw);
                    break;

                case "scale":
                    float sx, sy, sz = 0.0f;
                    sx = ToSingle(reader["x"]);
                    sy = ToSingle(reader["y"]);
                    sz = ToSingle(reader["z"]);
                    this.Scale = new Vector3(sx, sy, sz);
                    break;

                case "clip":
                    // Attributes are looked up by name, so the order WriteXml uses (start, end,
                    // offset) does not matter here.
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
                    this.Name = reader.Value;
                    break;

                case "auto_play":
                    reader.Read();
                    // Any text other than exactly "0" after trimming counts as true, so "1", "yes"
                    // and even "false" all turn autoplay on.
                    this.IsAutoplay = reader.Value.Trim() == "0" ? false : true;
                    break;

                case "show_player_controls":
                    reader.Read();
                    this.ShowPlayerControls = reader.Value.Trim() == "0" ? false : true;
                    break;

                case "loop":
                    reader.Read();
                    // Same flag rule as autoplay: only "0" gives false.
                    this.IsLoop = reader.Value.Trim() == "0" ? false : true;
                    break;

                case "volume":
                    reader.Read();
                    // Volume and InitialVolume are set together, so right after loading both hold
                    // the file's value.
                    this._volume = ToSingle(reader.Value.Trim());
                    this.InitialVolume = this._volume;
                    break;

                case "play_at_center":
                    reader.Read();
                    // Writes the field directly; same flag rule, only "0" gives false.
                    _playAtCenter = reader.Value.Trim() == "0" ? false : true;
                    break;

                case "includeLanguage":
                    reader.Read();
                    this.IncludeLanguage = reader.Value;
                    break;

                case "excludeLanguage":
                    reader.Read();
                    this.ExcludeLanguage = reader.Value;
                    break;
            }
        }
    }

    /// <summary>
    ///  Write the current media to XML
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
        // Writes the type name as an XML comment for people reading the file; ReadXml skips it
        // because it is not a start element.
        writer.WriteComment(this.Type.ToString());

        // type
        writer.WriteElementString("media_type", ((int) this.Type).ToString());

        // path
        writer.WriteElementString("media_path", this.MediaPath);

        // position x, y, z
        writer.WriteStartElement("position");
        writer.WriteAttributeString("x", this.Position.x.ToString());
        writer.WriteAttributeString("y", this.Position.y.ToString());
        writer.WriteAttributeString("z", this.Position.z.ToString());
        writer.WriteEndElement();

        // quaternion x, y, z, w
        writer.WriteStartElement("orientation");
        writer.WriteAttributeString("x", this.Orientation.x.ToString());
        writer.WriteAttributeString("y", this.Orientation.y.ToString());
        writer.WriteAttributeString("z", this.Orientation.z.ToString());
        writer.WriteAttributeString("w", this.Orientation.w.ToString());
        writer.WriteEndElement();

        // scale
        writer.WriteStartElement("scale");
        writer.WriteAttributeString("x", this.Scale.x.ToString());
        writer.WriteAttributeString("y", this.Scale.y.ToString());
        writer.WriteAttributeString("z", this.Scale.z.ToString());
        writer.WriteEndElement();

        // Arranger
        writer.WriteStartElement("clip");
        // Written as start, end, offset, each in the current culture's default double format.
        writer.WriteAttributeString("start_marker_position", this.StartMarkerPosition.ToString());
        writer.WriteAttributeString("end_marker_position", this.EndMarkerPosition.ToString());
        writer.WriteAttributeString("arranger_start_offset", this.ArrangerStartOffset.ToString());
        writer.WriteEndElement();

        // visibility
        writer.WriteElementString("visibility", ((int) this.VisibilityMode).ToString());

        // popup delay
        writer.WriteElementString("popup_delay", this.PopupDelay.ToString());

        // name
        writer.WriteElementString("name", this.Name);

        // auto play
        writer.WriteElementString("auto_play", this.IsAutoplay ? "1":"0");

        // show player controls 
        writer.WriteElementString("show_player_controls", this.ShowPlayerControls ? "1":"0");

        // loop
        writer.WriteElementString("loop", this.IsLoop ? "1":"0");

        // volume
        writer.WriteElementString("volume", this._volume.ToString("F"));

        // play at center
        writer.WriteElementString("play_at_center",_playAtCenter ? "1":"0");

        // include language
        writer.WriteElementString("includeLanguage", this.IncludeLanguage);

        // exclude language
        writer.WriteElementString("excludeLanguage", this.ExcludeLanguage);
    }
}
