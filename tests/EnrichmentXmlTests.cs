/*
 * Checks that enrichments read back through XmlSerializer what their own SerializeToXml wrote. It
 * covers a text enrichment's fields, and positions written under one culture's decimal separator
 * and read under another.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

public class EnrichmentXmlTests
{
    [Fact]
    public void TextEnrichmentSurvivesItsXmlRoundTrip()
    {
        TestEnv.Fresh();
        TextEnrichment text = new TextEnrichment();
        text.Position = new Vector3(1f, 2f, 3f);
        text.Name = "Greeting";
        text.Content = "Hello room";
        text.FontSize = 42;
        text.Alignment = TextAnchor.LowerRight;

        // TextEnrichment supplies its own SerializeToXml. The base implementation returns null.
        string xml = text.SerializeToXml();
        TextEnrichment read = (TextEnrichment)new XmlSerializer(typeof(TextEnrichment)).Deserialize(new StringReader(xml));

        Assert.Equal(new Vector3(1f, 2f, 3f), read.Position);
        Assert.Equal("Greeting", read.Name);
        Assert.Equal("Hello room", read.Content);
        Assert.Equal(42, read.FontSize);
        Assert.Equal(TextAnchor.LowerRight, read.Alignment);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NumbersWrittenUnderADecimalCommaReadBackUnderADecimalPointAndTheReverse()
    {
        TestEnv.Fresh();
        // The thread's culture is saved here and restored in finally, so later tests run under the
        // culture they started with.
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // Both orders are tried: de-DE writes a decimal comma and en-US a decimal point.
            foreach (string[] cultures in new[] { new[] { "de-DE", "en-US" }, new[] { "en-US", "de-DE" } })
            {
                foreach (EnrichmentPropsImpl enrichment in new EnrichmentPropsImpl[] { new RoomEnrichment(), new ContainerEnrichment(), new VrsEnrichment() })
                {
                    // 1.5 and -2.25 have fractional parts, so the decimal separator appears in the
                    // written XML.
                    enrichment.Position = new Vector3(1.5f, -2.25f, 3f);
                    CultureInfo.CurrentCulture = new CultureInfo(cultures[0]);
                    string xml = enrichment.SerializeToXml();
                    CultureInfo.CurrentCulture = new CultureInfo(cultures[1]);
                    EnrichmentPropsImpl read = (EnrichmentPropsImpl)new XmlSerializer(enrichment.GetType()).Deserialize(new StringReader(xml));
                    Assert.Equal(new Vector3(1.5f, -2.25f, 3f), read.Position);
                }
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Empty(Engine.Exceptions);
    }
}
