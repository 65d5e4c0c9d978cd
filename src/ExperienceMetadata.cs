/*
 * Holds descriptive metadata for a VR experience file and round-trips it through XML under a
 * "metadata" root element. WriteXml writes one text element per property, and ReadXml walks the
 * start elements and reads the text node that follows each one into the matching property, so both
 * methods must agree on element names and value formats. The thumbnail is stored as PNG bytes plus
 * width and height, and a Texture2D is built from those bytes on first access and cached.
 * SerializeToXml runs the write side through XmlSerializer, which calls WriteXml because the class
 * implements IXmlSerializable.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("metadata")]
public class ExperienceMetadata : IMetaData, IXmlSerializable
{
    /// <summary>
    /// Static and mutable: each new instance takes whatever value this holds at construction time.
    /// </summary>
    public static Version CurrentVRXVersion = new Version(4, 0, 0, 0);


    Version _version = CurrentVRXVersion; //version of vr experience editor
    Guid _identifier = Guid.Empty; //unique id for this experience file

    /// <summary>
    /// A default DateTime is DateTime.MinValue, which is also what ReadXml stores when the text
    /// cannot be parsed.
    /// </summary>
    DateTime _creationTime = new DateTime(); //time that this experience file was made

    String _author = string.Empty;
    String _copyright = string.Empty;
    string _description = string.Empty;
    bool _hasAnyBackgroundVideo = false;

    /// <summary>
    /// The PNG bytes and dimensions are what gets serialized; _thumbnail is only a cache rebuilt
    /// from them.
    /// </summary>
    byte[] _thumbnailData;
    int _thumbnailWidth;
    int _thumbnailHeight;
    Texture2D _thumbnail;

    public ExperienceMetadata()
    {

    }

    //version of vr experience editor
    public Version ExperienceVersion
    {
        get { return _version; }
        set
        {
            _version = value;
        }
    }

    //unique id for this experience file
    public Guid Identifier
    {
        get { return _identifier; }
        set
        {
            _identifier = value;
        }
    }

    //time that this experience file was made
    public DateTime CreationTime
    {
        get { return _creationTime; }
        set
        {
            _creationTime = value;
        }
    }

    public string Author
    {
        get
        {
            return _author;
        }
        set
        {
            _author = value;
        }
    }

    public string Copyright
    {
        get
        {
            return _copyright;
        }
        set
        {
            _copyright = value;
        }
    }

    public string Description
    {
        get
        {
            return _description;            
        }
        set
        {
            _description = value;            
        }
    }

    public bool HasAnyBackgroundVideo
    {
        get
        {
            return _hasAnyBackgroundVideo;
        }
        set
        {
            _hasAnyBackgroundVideo = value;
        }
    }

    public Texture2D Thumbnail
    {
        get
        {
            // Decodes the stored bytes only once; later reads return the cached texture until the
            // setter clears it.
            if (_thumbnail == null && ThumbnailData != null)
            {
                _thumbnail = new Texture2D(ThumbnailWidth, ThumbnailHeight);
                _thumbnail.LoadImage(ThumbnailData);
            }

            return _thumbnail;
        }

        set
        {
            // Assigning null is ignored, so the current thumbnail data is kept.
            if (value != null)
            {
                // Dropping the cache makes the next get rebuild a texture from the newly encoded
                // PNG rather than return the caller's texture.
                _thumbnail = null;

                _thumbnailHeight = value.height;
                _thumbnailWidth = value.width;                
                _thumbnailData = value.EncodeToPNG();
            }
        }
    }

    public int ThumbnailWidth
    {
        get { return _thumbnailWidth; }
        private set
        {
            _thumbnailWidth = value;
        }
    }

    public int ThumbnailHeight
    {
        get { return _thumbnailHeight; }
        private set
        {
            _thumbnailHeight = value;
        }
    }

    public byte[] ThumbnailData
    {
        get { return _thumbnailData; }
        private set
        {
            _thumbnailData = value;
        }
    }

    public void ReadXml(XmlReader reader)
    {
        while (reader.Read())
        {
            // Each loop pass advances one node, and text, whitespace and end tags are skipped
            // here.
            if (!reader.IsStartElement())
                    continue;

            // An empty element such as <author /> has no text node to read, so the property keeps
            // its current value.
            if (reader.IsEmptyElement == true && reader.AttributeCount <= 0)
                continue;

            switch( reader.Name)
            {
                case "version":
                    // This moves from the start tag to its text node, whose Value holds the
                    // element's content.
                    reader.Read();
                    ExperienceVersion = new Version(reader.Value);
                    break;
                case "identifier":
                    reader.Read();
                    Identifier = new Guid(reader.Value.Trim());
                    break;
                case "creation_time":
                    reader.Read(); 
                    
                    DateTime dateTime = new DateTime();
                    // This reads the text written by DateTime.ToString() in WriteXml, and both use
                    // the current culture.
                    DateTime.TryParse(reader.Value.Trim(), out dateTime);
                    CreationTime = dateTime;
                    break;                    
                case "author":
                    reader.Read();

                    Author = reader.Value;
                    break;
                case "copyright":
                    reader.Read();
                    Copyright = reader.Value;
                    break;
                case "description":
                    reader.Read();
                    Description = reader.Value;
                    break;
                case "hasAnyBackgroundVideo":
                    reader.Read(); 
                    // Only "0" means false, so "1", "yes" or any other text sets the flag to true.
                    HasAnyBackgroundVideo = reader.Value.Trim() == "0" ? false : true;
                    break;
                case "thumbnail":
                    reader.Read();
                    string imageString = reader.Value.Trim();
                    // "0" is the marker WriteXml writes when there is no thumbnail, and text that
                    // is not valid Base64 also leaves the data null.
                    if (imageString != "0" && !string.IsNullOrEmpty(imageString))
                    {
                        try
                        {
                            ThumbnailData = Convert.FromBase64String(imageString);
                        }
                        catch
                        {
                            ThumbnailData = null;
                        }
                    }
                    else
                    {
                        ThumbnailData = null;
                    }
                    break;
                case "thumbnail_width":
                    reader.Read();
                    // Int32.Parse throws if the element text is not a whole number.
                    ThumbnailWidth = Int32.Parse(reader.Value);
                    break;
                case "thumbnail_height":
                    reader.Read();
                    ThumbnailHeight = Int32.Parse(reader.Value);
                    break;

            }
        }     
       

    }

    public void WriteXml(XmlWriter writer)
    {        
        writer.WriteElementString("version", ExperienceVersion.ToString()); //major.minor.build.revision        
        // Format "D" gives 32 hex digits split by hyphens, which the Guid(string) constructor in
        // ReadXml accepts.
        writer.WriteElementString("identifier", Identifier.ToString("D")); 
        writer.WriteElementString("creation_time", CreationTime.ToString());

        writer.WriteElementString("author", Author.ToString());
        writer.WriteElementString("copyright", Copyright.ToString());
        writer.WriteElementString("description", Description.ToString());
        writer.WriteElementString("hasAnyBackgroundVideo", HasAnyBackgroundVideo ? "1" : "0");
        // With no image, "0" is written in place of Base64 text, and ReadXml maps that back to
        // null data.
        writer.WriteElementString("thumbnail", ThumbnailData != null ? Convert.ToBase64String(ThumbnailData) : "0");
        writer.WriteElementString("thumbnail_width", ThumbnailWidth.ToString());
        writer.WriteElementString("thumbnail_height", ThumbnailHeight.ToString());        
    }

    public string SerializeToXml()
    {
        // XmlSerializer writes the "metadata" root from the XmlRoot attribute and then calls
        // WriteXml for the content.
        var serializer = new XmlSerializer(typeof(ExperienceMetadata));
        StringWriter textWriter = new StringWriter();

        serializer.Serialize(textWriter, this);
        return textWriter.ToString();
    }

    public XmlSchema GetSchema()
    {
        // Returning null here is what IXmlSerializable expects when no schema is supplied.
        return null;
    }
}
