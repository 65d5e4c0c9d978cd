/*
 * Reads and writes a pair of language filters as XML child elements and decides whether the
 * current system language passes them. ReadXml fills the two strings, the getters lowercase them,
 * and IsOKForSystemLanguage matches the lowercased system language against both by substring.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

[XmlRoot("Enrichment")]
public class LanguageStringsDeserializer : IXmlSerializable
{
	private string _includeLanguage = string.Empty;
	private string _excludeLanguage = string.Empty;

	public string IncludeLanguage
	{
		get
		{
			// The stored value keeps its original case and only this getter lowercases it, so
			// WriteXml always emits lowercase text.
			return _includeLanguage.ToLower();
		}
		set
		{
			_includeLanguage = value;
		}
	}

	public string ExcludeLanguage
	{
		get
		{
			return _excludeLanguage.ToLower();
		}
		set
		{
			_excludeLanguage = value;
		}
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		int languagesRead = 0;
		// Reading stops after two recognised elements, so a repeated includeLanguage counts twice,
		// ends the loop, and leaves the later value in place.
		while (languagesRead < 2 && reader.Read())
		{
			if (!reader.IsStartElement() || (reader.IsEmptyElement && reader.AttributeCount <= 0))
			{
				continue;
			}
			switch (reader.Name)
			{
			case "includeLanguage":
				// Steps onto the child text node so that Value holds the element's text.
				reader.Read();
				IncludeLanguage = reader.Value;
				languagesRead++;
				break;
			case "excludeLanguage":
				reader.Read();
				ExcludeLanguage = reader.Value;
				languagesRead++;
				break;
			}
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString("includeLanguage", IncludeLanguage);
		writer.WriteElementString("excludeLanguage", ExcludeLanguage);
	}

	public bool IsOKForSystemLanguage()
	{
		string systemLanguage = LocalizationManager.GetSystemLanguageAsISO();
		systemLanguage = systemLanguage.ToLower();
		// Matching is by substring: with IncludeLanguage "en,fr" and a system language of "fr",
		// Contains succeeds and this check passes. An empty string disables the check.
		if (!string.IsNullOrEmpty(IncludeLanguage) && !IncludeLanguage.Contains(systemLanguage))
		{
			return false;
		}
		if (!string.IsNullOrEmpty(ExcludeLanguage) && ExcludeLanguage.Contains(systemLanguage))
		{
			return false;
		}
		return true;
	}
}
