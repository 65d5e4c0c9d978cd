/*
 * Stores a media item's type, camera mode, canvas mode and background flag, and converts them to
 * and from XML child elements. Enums are carried as their integer values and the flag as "0" or
 * "1", so the text WriteXml produces can be read back by ReadXml.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

[XmlRoot("Enrichment")]
public class MediaTypeDeserializer : IMediaType, IXmlSerializable
{
	private MediaType _type;

	private MediaCameraMode _cameraMode;

	private MediaCanvasMode _canvasMode;

	private bool _isBackgroundMedia;

	public MediaType Type
	{
		get
		{
			return _type;
		}
		set
		{
			_type = value;
		}
	}

	public MediaCameraMode CameraMode
	{
		get
		{
			return _cameraMode;
		}
		set
		{
			_cameraMode = value;
		}
	}

	public MediaCanvasMode CanvasMode
	{
		get
		{
			return _canvasMode;
		}
		set
		{
			_canvasMode = value;
		}
	}

	public bool IsBackgroundMedia
	{
		get
		{
			return _isBackgroundMedia;
		}
		set
		{
			_isBackgroundMedia = value;
		}
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		bool finished = false;
		// finished is never set, so the loop reads to the end of the reader and consumes
		// everything after the root.
		while (!finished && reader.Read())
		{
			// End tags, text nodes and empty elements without attributes are skipped, so an empty
			// media_type element leaves Type at its current value.
			if (!reader.IsStartElement() || (reader.IsEmptyElement && reader.AttributeCount <= 0))
			{
				continue;
			}
			switch (reader.Name)
			{
			case "media_type":
				reader.Read();
				// Convert.ToInt32 throws on non-numeric text, and the cast does not check that the
				// number names a defined enum member.
				Type = (MediaType)Convert.ToInt32(reader.Value);
				break;
			case "media_camera_mode":
				reader.Read();
				CameraMode = (MediaCameraMode)Convert.ToInt32(reader.Value);
				break;
			case "media_canvas_mode":
				reader.Read();
				CanvasMode = (MediaCanvasMode)Convert.ToInt32(reader.Value);
				break;
			case "background_media":
				reader.Read();
				// Only text that trims to "0" gives false. "1", " 2 " or an element with no body
				// all give true.
				IsBackgroundMedia = ((!(reader.Value.Trim() == "0")) ? true : false);
				break;
			}
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString("media_type", ((int)Type).ToString());
		writer.WriteElementString("media_camera_mode", ((int)CameraMode).ToString());
		writer.WriteElementString("media_canvas_mode", ((int)CanvasMode).ToString());
		writer.WriteElementString("background_media", (!IsBackgroundMedia) ? "0" : "1");
	}
}
