/*
 * Holds an orientation marker enrichment, which carries only a world-space transform, a name,
 * language filters and sorting values. SerializeToXml passes the object to XmlSerializer, which
 * calls WriteXml inside an Enrichment root element. ReadXml reads the same nine element names back
 * in any order, and anything absent keeps the value set by the constructor or an earlier
 * assignment.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using UnityEngine;
using System.IO;

/// <summary>
/// The root element name is the same Enrichment used by the other enrichment classes; which class
/// reads it is decided by the caller's choice of type.
/// </summary>
[XmlRoot("Enrichment")]
public class OrientationMarkerEnrichment : EnrichmentPropsImpl, IOrientationMarkerProps, IXmlSerializable
{
    #region Constructor
    /// <summary>
    /// Default constructor
    /// </summary>
    public OrientationMarkerEnrichment()
    {
        // Type is set before Name because Name is taken from Type's string form.
        Type = MediaType.OrientationMarker;
        Name = Type.ToString();
    }
    #endregion

    #region IEnrichmentProps
    public override string SerializeToXml()
    {
        // XmlSerializer writes the Enrichment root and calls WriteXml for its content because the
        // class implements IXmlSerializable.
        XmlSerializer serializer = new XmlSerializer(typeof(OrientationMarkerEnrichment));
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

    public void ReadXml(XmlReader reader)
    {
        // The loop runs until Read reports no more nodes, not until this element's end tag, so
        // every matching element from here to the end of the input is applied and a later
        // duplicate overwrites an earlier value.
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                // Children that are empty and carry no attributes are skipped, leaving their
                // property unchanged; attribute-only elements such as position still pass.
                if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                {
                    switch (reader.Name)
                    {
                        case "media_type":
                            reader.Read();
                            // Convert.ToInt32 throws FormatException on non-numeric text, which
                            // aborts the read.
                            this.Type = (MediaType)(Convert.ToInt32(reader.Value));
                            break;
                        case "position":
                            float x, y, z = 0;

                            // A missing attribute reads as 0. Numbers parse with a decimal comma
                            // or point, whichever culture WriteXml wrote them in.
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
                        case "name":
                            // Steps onto the text node so Value holds the element's text; the next
                            // loop Read then reaches the end element, which IsStartElement
                            // rejects.
                            reader.Read();
                            this.Name = reader.Value;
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
    }

    public void WriteXml(XmlWriter writer)
    {
        // The comment names the type for readers of the file; IsStartElement moves past it through
        // MoveToContent when reading.
        writer.WriteComment(Type.ToString());

        // worldspace data
        writer.WriteElementString("media_type", ((int)Type).ToString());
        // Vector and quaternion components are written as attributes, which ReadXml reads while
        // positioned on the start element.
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
        writer.WriteElementString("name", Name);
        // i18n support
        writer.WriteElementString("includeLanguage", IncludeLanguage);
        writer.WriteElementString("excludeLanguage", ExcludeLanguage);
        // End i18n support
        writer.WriteElementString("sortingOrder", SortingOrder.ToString());
        // Each of the nine elements written here has a matching case in ReadXml.
        writer.WriteElementString("requiredSortingOrderLayers", RequiredSortingOrderLayers.ToString());
    }

    #endregion // IXmlSerializable implemetation
}
