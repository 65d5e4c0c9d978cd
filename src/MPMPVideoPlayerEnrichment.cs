using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using UnityEngine;
using System.IO;

/// <summary>
/// Represents the MPMPVideo media object in an MPEG-4 presentaion.
/// </summary>
[XmlRoot("Enrichment")]
public class MPMPVideoPlayerEnrichment
	: EnrichmentPropsImpl, IMediaLoaderProps, IVideoProps, ISoundProps, IXmlSerializable, IMediaDisplayMode
{
    #region Private Members

	/// <summary>
	/// This is the path to the video file. 
	/// </summary>
    private String _mediaPath = String.Empty;
	
	/// <summary>
	/// This sets the volume level of the video object.
	/// </summary>
    private float _volume = 0.65f;
	
	/// <summary>
	/// This is the initial amount of volume that is set for the video object. 
	/// The _volume variable can be incrimented over time, and it will revert back 
	/// to the _initialVolume when present again. 
	/// </summary>
    private float _initialVolume = 0.65f;
	
	/// <summary>
	/// Boolean to track whether a video has been stabilized. 
	/// </summary>
	private bool _stabilized;

	/// <summary>
	/// Track the mode of the media: Sphere, Equidistant, Flat, Cube, Sight.
	/// </summary>
	private MediaCanvasMode _canvasMode = MediaCanvasMode.Sphere;

	/// <summary>
	/// Track the camera mode of the media: Mono or Stereo.
	/// </summary>
	private MediaCameraMode _cameraMode = MediaCameraMode.Mono;

	/// <summary>
	/// The transparency of the video container.
	/// </summary>
	private float _transparency = 1;

	/// <summary>
	/// Stores the original video file that is added to this Enrichment.
	/// </summary>
	private String _originalVideoFile = String.Empty;

	/// <summary>
	/// Stores the stabilized video file that is the stabilized version of the OriginalVideoFile.
	/// </summary>
	private String _stabilizedVideoFile = String.Empty;
    #endregion // Private Members

    #region Public Propertites

  	/// <summary>
	/// Gets and sets the OriginalVideoFile property.
	/// </summary>
	public String OriginalVideoFile
	{
		get { return _originalVideoFile; }
		set { _originalVideoFile = value; }
	}

	/// <summary>
	/// Gets and sets the StabilizedVideoFile property.
	/// </summary>
	public String StabilizedVideoFile
	{
		get { return _stabilizedVideoFile; }
		set { _stabilizedVideoFile = value; }
	}

	/// <summary>
	/// Gets and sets the stabilized property.
	/// </summary>
	public bool Stabilized 
	{
		get { return _stabilized; }
		set { _stabilized = value; }
	}

    /// <summary>
    /// This is the path to the video file. 
    /// </summary>
    public String MediaPath
    {
        get { return _mediaPath; }
        set { _mediaPath = value; }
    }

    /// <summary>
    /// This sets the volume level of the video object.
    /// </summary>
    public float Volume
    {
        get { return _volume; }
        set { _volume = value; }
    }

    /// <summary>
    /// This is the initial amount of volume that is set for the video object. 
    /// The _volume variable can be incrimented over time, and it will revert back 
    /// to the _initialVolume when present again. 
    /// </summary>
    public float InitialVolume
    {
        get { return _initialVolume; }
        private set { _initialVolume = value; }
    }

	/// <summary>
	/// Returns and sets transparency
	/// </summary>
	public float Transparency
	{
		get { return _transparency; }
		set { _transparency = value; }
	}
    #endregion // Public Propertites

	/// <summary>
	/// Gets or sets the canvas mode for this MPMPVideoPlayerEnrichment object.
	/// </summary>
	public MediaCanvasMode CanvasMode 
	{
		get { return _canvasMode; }
		set { _canvasMode = value; }
	}

	/// <summary>
	/// Gets or sets the camera mode for this MPMPVideoPlayerEnrichment object.
	/// </summary>
	public MediaCameraMode CameraMode
	{
		get { return _cameraMode; }
		set { _cameraMode = value; }
	}


	#region Constructor

    /// <summary>
    /// Default constructor
    /// </summary>
    public MPMPVideoPlayerEnrichment()
    {
        // Name starts as the enum name of Video until ReadXml or the caller replaces it.
        Type = MediaType.Video;
        Name = Type.ToString();
    }
    #endregion

    #region IEnrichmentProps
    public override string SerializeToXml()
    {
        // The serializer calls WriteXml through IXmlSerializable, and the root element is named
        // "Enrichment".
        XmlSerializer serializer = new XmlSerializer(typeof(MPMPVideoPlayerEnrichment));
        StringWriter stringWriter = new StringWriter();
        
        serializer.Serialize(stringWriter, this);

        return stringWriter.ToString();
    }
    #endregion // IEnrichmentProps

    #region IXmlSerializable implemetation

    public XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// Reads to the end of the input, not just to the end of this element, with the same skipping
    /// rules for empty elements and boolean text as the other enrichments.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                // Empty text elements are skipped, so <media_path/> leaves the path that was
                // already set.
                if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                {
                    switch (reader.Name)
                    {
                        case "media_type":
                            reader.Read();
                            this.Type = (MediaType)(Convert.ToInt32(reader.Value));
                            break;
						case "media_canvas_mode":
							reader.Read();
							CanvasMode = (MediaCanvasMode)(Convert.ToInt32(reader.Value));
							break;
						case "media_camera_mode":
							reader.Read();
							CameraMode = (MediaCameraMode)(Convert.ToInt32(reader.Value));
							break;
                        case "media_path":
                            reader.Read();
                            this.MediaPath = reader.Value.Trim();
                            break;
                        case "position":
                            float x, y, z = 0;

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
                            this.EndMarkerPosition = ToDouble(reader["end_marker_position"]);
                            this.StartMarkerPosition = ToDouble(reader["start_marker_position"]);
                            this.ArrangerStartOffset = ToDouble(reader["arranger_start_offset"]);
							// source_duration is written only by this class, so an older or
							// foreign clip element without it sets the duration to 0. This assumes
							// Clip is not null.
							this.Clip.SourceDuration = ToDouble(reader["source_duration"]);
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
                            this.IsAutoplay = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "show_player_controls":
                            reader.Read();
                            this.ShowPlayerControls = (reader.Value.Trim() != "0") ? true : false;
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
                        case "volume":
                            reader.Read();
                            // The loaded volume is also taken as the initial level, so both start
                            // equal after a load.
                            this.Volume = ToSingle(reader.Value.Trim());
                            // The private setter is reachable here because this code is inside the
                            // class.
                            this.InitialVolume = Volume;
                            break;
                        case "background_media":
                            reader.Read();
                            this.IsBackgroundMedia = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "includeLanguage":
                            reader.Read();
                            this.IncludeLanguage = reader.Value;
                            break;
                        case "excludeLanguage":
                            reader.Read();
                            this.ExcludeLanguage = reader.Value;
                            break;
                        case "is_stabilized":
                            reader.Read();
                            this.Stabilized = (reader.Value.Trim() != "0") ? true : false;
                            break;
                        case "transparency":
                            reader.Read();
                            this.Transparency = ToSingle(reader.Value.Trim());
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
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteComment(Type.ToString());

        // worldspace data
        writer.WriteElementString("media_type", ((int)Type).ToString());

		writer.WriteElementString("media_canvas_mode", ((int)CanvasMode).ToString());
		writer.WriteElementString("media_camera_mode", ((int)CameraMode).ToString());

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

        // worldspace data

        // clip data
        writer.WriteStartElement("clip");
        writer.WriteAttributeString("start_marker_position", StartMarkerPosition.ToString());
        writer.WriteAttributeString("end_marker_position", EndMarkerPosition.ToString());
        writer.WriteAttributeString("arranger_start_offset", ArrangerStartOffset.ToString());
		// Written as an extra attribute on clip, which container and marker readers simply ignore.
		writer.WriteAttributeString("source_duration", Clip.SourceDuration.ToString());
        writer.WriteEndElement();

        // player data
        writer.WriteElementString("visibility", ((int)VisibilityMode).ToString());
        writer.WriteElementString("popup_delay", PopupDelay.ToString());

        writer.WriteElementString("name", Name);
        writer.WriteElementString("auto_play", (IsAutoplay == true ? "1" : "0"));
        writer.WriteElementString("show_player_controls", (ShowPlayerControls == true ? "1" : "0"));
        writer.WriteElementString("loop", (IsLoop == true ? "1" : "0"));
        writer.WriteElementString("width", Width.ToString());
        writer.WriteElementString("height", Height.ToString());
        // "F" keeps two decimals, so 0.655 is written as "0.66" and a saved volume can differ
        // slightly from the value in memory.
        writer.WriteElementString("volume", Volume.ToString("F"));
        writer.WriteElementString("background_media", (IsBackgroundMedia == true ? "1" : "0"));
        // i18n support
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
        // End i18n support
        writer.WriteElementString("is_stabilized", (Stabilized == true ? "1" : "0"));
        writer.WriteElementString("transparency", Transparency.ToString());
        writer.WriteElementString("sortingOrder", SortingOrder.ToString());
        writer.WriteElementString("requiredSortingOrderLayers", RequiredSortingOrderLayers.ToString());
    }
    #endregion // IXmlSerializable implemetation
}
