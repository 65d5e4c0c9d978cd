using UnityEngine;

/// <summary>
/// Has no behaviour of its own; it only stores the CreationObject for inherited Builder methods
/// such as SetParent.
/// </summary>
public class StandardBuilder : Builder
{
    public StandardBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }
}
