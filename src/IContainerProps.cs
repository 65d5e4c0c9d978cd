/*
 * Container settings: ids of contained enrichments, button mode, and the center and angle of child
 * rotation. It also lists enrichments by media type and adds or removes them by Guid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IContainerProps
{
    List<Guid> ContainedEnrichments { get; set; }

    bool ButtonMode { get; set; }

    Vector3 ChildRotationCenter { get; set; }

    Quaternion ChildRotationAngle { get; set; }

    List<Guid> EnumerateEnrichments(MediaType Type);

    Guid AddEnrichment(IEnrichmentProps Enrichment, Guid GuidToUse);

    bool RemoveEnrichment(Guid MediaID);
}
