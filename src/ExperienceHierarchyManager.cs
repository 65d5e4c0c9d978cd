/*
 * Keeps a tree of named nodes keyed by Guid under a fixed root and stores it as XML "element"
 * records, each naming its parent. The manager owns the root and does every tree-wide job (find,
 * count, sort, rename, clear, tidy) by recursing through each node's Elements dictionary, while a
 * node only manages its direct children. WriteXml nests children depth-first. ReadXml ignores the
 * nesting and rebuilds the tree from the parent attributes, so a record is kept only if its parent
 * was read before it. TidyUpHierarchy matches entries against the rooms the Experience singleton
 * reports, then drops empty categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

/// <summary>
/// Children live in a dictionary keyed by their ElementId, so an id occurs at most once per parent
/// but may occur under several parents.
/// </summary>
public class ExperienceHierarchyElement
{

    /// <summary>
    /// These values are written to XML as integers and cast back without a range check, so the
    /// numbers must stay stable.
    /// </summary>
    public enum ElementType
    {
        None = 0,
        Root = 1,
        Category = 2,
        Entry = 3,
    }

    private ElementType _type = ElementType.None;
    private Guid _elementId = Guid.Empty;
    private string _name = string.Empty;
    /// <summary>
    /// -1 marks the root level; AddElementToParentElement gives each child its parent's Layer + 1,
    /// so top-level nodes get 0.
    /// </summary>
    private int _layer = -1;
    /// <summary>
    /// Only read by InternalCountElements when it counts visible elements only.
    /// </summary>
    private bool _showElements = true;
    private Dictionary<Guid, ExperienceHierarchyElement> _elements = new Dictionary<Guid, ExperienceHierarchyElement>();

    public ExperienceHierarchyElement(Guid ElementId, string Name, int Layer, ElementType Type)
    {
        this.ElementId = ElementId;
        this.Name = Name;
        this.Layer = Layer;
        this.Type = Type;
    }

    public Guid ElementId { get { return _elementId; } private set { _elementId = value; } }

    public string Name { get { return _name; } private set { _name = value; } }

    public int Layer { get { return _layer; } private set { _layer = value; } }

    public ElementType Type { get { return _type; } private set { _type = value; } }

    public bool ElementsAreVisible { get { return _showElements; } private set { _showElements = value; } }

    public bool HasElements
    {
        get
        {
            if (Elements.Count == 0)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// This is the live dictionary, so changes made through it skip AddElement's duplicate check.
    /// SortList replaces the dictionary, so a reference taken before a sort no longer reflects the
    /// node.
    /// </summary>
    public Dictionary<Guid, ExperienceHierarchyElement> Elements { get {return _elements; } }

    public int ElementsCount { get { return Elements.Count; } }

    /// <summary>
    /// Clears only this node's own children and fields and leaves Type unchanged; InternalClear
    /// resets the descendants first.
    /// </summary>
    public void Reset()
    {
        Elements.Clear();
        ElementId = Guid.Empty;
        Name = string.Empty;
        Layer = -1;
        ElementsAreVisible = true;
    }

    public void ShowElements()
    {
        ElementsAreVisible = true;
    }

    public void HideElements()
    {
        ElementsAreVisible = false;
    }

    /// <summary>
    /// A duplicate id is ignored and the node already stored is kept.
    /// </summary>
    public void AddElement(ExperienceHierarchyElement element)
    {
        if (!Elements.ContainsKey(element.ElementId))
        {
            Elements.Add(element.ElementId, element);
        }
    }

    /// <summary>
    /// Renames only a direct child with the same id; InternalUpdateElementName reaches nested ones.
    /// </summary>
    public void UpdateElementName(ExperienceHierarchyElement element, string newName)
    {
        if (Elements.ContainsKey(element.ElementId))
        {
            Elements[element.ElementId].Name = newName;
        }
    }

    /// <summary>
    /// The match is removed before this node's children are enumerated, so the dictionary is not
    /// changed during the loop. Every copy of the id below this node is removed together with its
    /// subtree.
    /// </summary>
    public void RemoveElementRecursive(ExperienceHierarchyElement element)
    {
        if (Elements.ContainsKey(element.ElementId))
        {
            Elements.Remove(element.ElementId);
        }

        foreach (KeyValuePair<Guid, ExperienceHierarchyElement> pair in Elements)
        {
            pair.Value.RemoveElementRecursive(element);
        }
    }

    /// <summary>
    /// Sorts direct children only, by Name with the default string comparer; InternalSort applies
    /// it to the whole tree.
    /// </summary>
    public void SortList(bool ascending = true)
    {
        IOrderedEnumerable<KeyValuePair<Guid, ExperienceHierarchyElement>> sortedList = null;

        if (ascending)
        {
            sortedList = from pair in Elements orderby pair.Value.Name ascending select pair;
        }
        else
        {
            sortedList = from pair in Elements orderby pair.Value.Name descending select pair;
        }
        // The order survives only as the enumeration order of the rebuilt dictionary, which
        // WriteHierarchyElement and the recursive walks then follow.
        _elements = sortedList.ToDictionary(pair => pair.Key, pair => pair.Value);
    }
}

/// <summary>
/// XmlSerializer wraps WriteXml's output in this element, so the output is hierarchy &gt; root &gt;
/// nested element records.
/// </summary>
[XmlRoot("hierarchy")]
public class ExperienceHierarchyManager : IXmlSerializable
{
    /// <summary>
    /// The root's Guid.Empty id is written as the parent of top-level records, and
    /// InternalFindElement maps Guid.Empty back to this node when reading.
    /// </summary>
    private ExperienceHierarchyElement _rootElement = new ExperienceHierarchyElement(Guid.Empty, "root", -1, ExperienceHierarchyElement.ElementType.Root);

    
    /// <summary>
    /// Holds only the top-level children, not every node in the tree.
    /// </summary>
    public Dictionary<Guid, ExperienceHierarchyElement> HierarchyElements { get { return RootHierarchyElement.Elements; } }

    private ExperienceHierarchyElement RootHierarchyElement { get { return _rootElement; } }

    public void TidyUpHierarchy()
    {
        // Entries are collected before anything is removed, so the loop runs over a snapshot and
        // stays valid while nodes leave the tree.
        List<ExperienceHierarchyElement> entries = EnumerateElements(_rootElement, ExperienceHierarchyElement.ElementType.Entry);
        List<Guid> roomIds = Singleton<Experience>.Instance.EnumerateEnrichments(Guid.Empty, MediaType.Room);

        foreach (ExperienceHierarchyElement entry in entries)
        {
            bool isExistingRoom = false;
            // Any entry whose id matches none of the room ids is removed everywhere below the
            // root.
            foreach (Guid roomId in roomIds)
            {
                if (roomId.Equals(entry.ElementId))
                {
                    isExistingRoom = true;
                    IEnrichmentProps e = Singleton<Experience>.Instance.GetEnrichment(entry.ElementId);
                    if (e != null)
                    {
                        // Renaming walks the whole tree from the root, so nested entries are
                        // reached too.
                        InternalUpdateElementName(RootHierarchyElement, entry, e.Name);
                    }
                }
            }

            if (!isExistingRoom)
            {
                RootHierarchyElement.RemoveElementRecursive(entry);
            }
        }

        // Categories are collected after the entry pass, so categories emptied by that pass are
        // now found empty.
        List<ExperienceHierarchyElement> categories = EnumerateElements(_rootElement, ExperienceHierarchyElement.ElementType.Category);
        foreach (ExperienceHierarchyElement category in categories)
        {
            // The list is in pre-order, parent before child. Looking the id up again returns null
            // for a category already removed with its parent. A category whose only child is an
            // empty category is checked before that child goes, so it survives this pass.
            ExperienceHierarchyElement element = FindElement(category.ElementId);
            if (element != null && !element.HasElements)
            {
                RootHierarchyElement.RemoveElementRecursive(element);
            }
        }
    }

    /// <summary>
    /// Resets every node bottom-up, including the root, which loses its "root" name but keeps
    /// Guid.Empty as its id, so later reads still attach top-level records to it.
    /// </summary>
    public void Clear()
    {
        InternalClear(RootHierarchyElement);
    }

    /// <summary>
    /// Returns the root for Guid.Empty and otherwise the first depth-first match in dictionary
    /// order, or null.
    /// </summary>
    public ExperienceHierarchyElement FindElement(Guid elementId)
    {
        return InternalFindElement(RootHierarchyElement, elementId);
    }

    /// <summary>
    /// The root itself is never counted. Example: root holds hidden A with 3 children and visible B
    /// with none; all = 2 + 3 = 5, visible only = 2, because A's children are skipped.
    /// </summary>
    public int CountElements(bool onlyVisibleElements = false)
    {
        return InternalCountElements(RootHierarchyElement, onlyVisibleElements);
    }

    public void Sort(bool ascending)
    {
        InternalSort(RootHierarchyElement, ascending);
    }

    #region IXmlSerializable Members

    /// <summary>
    /// Adds to the existing tree without clearing it first. A malformed Guid or type attribute
    /// throws from the Guid constructor or Convert.ToInt32.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
        Guid element = Guid.Empty;
        string name = string.Empty;
        Guid parentId = Guid.Empty;
        ExperienceHierarchyElement.ElementType type = ExperienceHierarchyElement.ElementType.None;
        // Read until end of file
        while (reader.Read())
        {
            // Found a node element start. Expecting "element" element
            if (reader.IsStartElement() && reader.Name.Equals("element") && reader.HasAttributes && reader.AttributeCount == 4)
            {
                // Attributes are taken by position, so they must appear in the order
                // WriteHierarchyElement writes them.
                element = new Guid(reader[0].Trim()); // Attribute: identifier
                name = reader[1]; // Attribute: caption
                parentId = new Guid(reader[2].Trim()); // Attribute: parent
                type = (ExperienceHierarchyElement.ElementType)Convert.ToInt32(reader[3].Trim()); // Attribute: type
            }

            // Check if it is a valid element
            if (element != Guid.Empty && name != string.Empty)
            {
                // Now we have the data, let us add it
                AddElementToParentElement(element, name, parentId, type);
            }
        }
    }

    /// <summary>
    /// Recursively writes the element and all its sub elements to the XML writer.
    /// </summary>
    /// <param name="Element">The ExperienceHierarchy element.</param>
    /// <param name="writer">The XML writer.</param>
    /// <param name="Parent">The parent Guid.</param>
    private void WriteHierarchyElement(ExperienceHierarchyElement Element, XmlWriter writer, Guid Parent)
    {
        // The parent attribute is what ReadXml uses to rebuild the tree; the nesting alone is not
        // read back.
        writer.WriteStartElement("element");
        // "D" format is the hyphenated 32-digit form, which the Guid constructor in ReadXml
        // parses.
        writer.WriteAttributeString("identifier", Element.ElementId.ToString("D"));
        writer.WriteAttributeString("caption", Element.Name);
        writer.WriteAttributeString("parent", Parent.ToString("D"));
        writer.WriteAttributeString("type", ((int)Element.Type).ToString());
        foreach (ExperienceHierarchyElement subElem in Element.Elements.Values)
        {
            WriteHierarchyElement(subElem, writer, Element.ElementId);
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// The root node itself is not written; its children carry its Guid.Empty id as their parent.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
        writer.WriteStartElement("root");

        foreach (KeyValuePair<Guid, ExperienceHierarchyElement> rootElem in RootHierarchyElement.Elements)
        {
            WriteHierarchyElement(rootElem.Value, writer, RootHierarchyElement.ElementId);
        }
        writer.WriteEndElement();
    }
    #endregion

    /// <summary>
    /// Serialize this whole class to XML.
    /// </summary>
    /// <returns>XML serialized string.</returns>
    public string SerializeToXml()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(ExperienceHierarchyManager));
        StringWriter textWriter = new StringWriter();
        serializer.Serialize(textWriter, this);
        return textWriter.ToString();
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }


    /// <summary>
    /// Does nothing when the parent is not in the tree yet, and a duplicate id under the same
    /// parent is ignored by AddElement.
    /// </summary>
    private void AddElementToParentElement(Guid identifier, string caption, Guid parentId, ExperienceHierarchyElement.ElementType Type)
    {
        ExperienceHierarchyElement parentElement = InternalFindElement(RootHierarchyElement, parentId);
        if (parentElement != null)
        {
            // Create your node in the already found node
            parentElement.AddElement(new ExperienceHierarchyElement(identifier, caption, parentElement.Layer + 1, Type));
        }
    }

    /// <summary>
    /// Visits every node, so every copy of the entry's id under any parent gets the new name.
    /// </summary>
    private void InternalUpdateElementName(ExperienceHierarchyElement element, ExperienceHierarchyElement entry, string newName)
    {
        element.UpdateElementName(entry, newName);
        foreach (KeyValuePair<Guid, ExperienceHierarchyElement> pair in element.Elements)
        {
            InternalUpdateElementName(pair.Value, entry, newName);
        }
    }

    private void InternalClear(ExperienceHierarchyElement element)
    {
        foreach (KeyValuePair<Guid, ExperienceHierarchyElement> pair in element.Elements)
        {
            InternalClear(pair.Value);
        }
        element.Reset();
    }

    /// <summary>
    /// Recursively searches the element with the given id.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="searchElementId"></param>
    /// <returns></returns>
    private ExperienceHierarchyElement InternalFindElement(ExperienceHierarchyElement element, Guid searchElementId)
    {
        // Checked before the subtree is looked at, so Guid.Empty yields the root whatever element
        // is passed.
        if (searchElementId == Guid.Empty)
        {
            return _rootElement;
        }

        // Check if we have to return our current iteration element
        if (element.ElementId == searchElementId)
        {
            return element;
        }

        // Check for elements in the sub element list
        foreach (KeyValuePair<Guid, ExperienceHierarchyElement> pair in element.Elements)
        {
            // recursive work-through to find the element
            ExperienceHierarchyElement found = InternalFindElement(pair.Value, searchElementId);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Pre-order walk that leaves out the start node; an id found under several parents is listed
    /// once for each place.
    /// </summary>
    private List<ExperienceHierarchyElement> EnumerateElements(ExperienceHierarchyElement Element, ExperienceHierarchyElement.ElementType Type)
    {
        List<ExperienceHierarchyElement> foundelements = new List<ExperienceHierarchyElement>();
        foreach (KeyValuePair<Guid, ExperienceHierarchyElement> element in Element.Elements)
        {
            if (element.Value.Type == Type)
            {
                foundelements.Add(element.Value);
            }
            foundelements.AddRange(EnumerateElements(element.Value, Type));
        }
        return foundelements;
    }

    private int InternalCountElements(ExperienceHierarchyElement element, bool onlyVisibleElements)
    {
        int countElements = 0;

        // Without the visible-only flag every node counts. With it, a node's children count only
        // if the node is visible and has children, and a hidden node hides its whole subtree,
        // while the node itself was already counted by its parent.
        if ((onlyVisibleElements && element.HasElements && element.ElementsAreVisible) || !onlyVisibleElements)
        {
            countElements = element.ElementsCount;

            // Check for elements in the sub element list
            foreach (KeyValuePair<Guid, ExperienceHierarchyElement> pair in element.Elements)
            {
                // recursive count of the sub elements
                countElements = countElements + InternalCountElements(pair.Value, onlyVisibleElements);
            }
        }
        return countElements;
    }
    private void InternalSort(ExperienceHierarchyElement element, bool ascending)
    {
        // Sorting comes first so the recursion walks the rebuilt dictionary.
        element.SortList(ascending);

        // Check for elements in the sub element list
        foreach (KeyValuePair<Guid, ExperienceHierarchyElement> pair in element.Elements)
        {
            // recursive sort of the sub elements
            InternalSort(pair.Value, ascending);
        }

    }
}
