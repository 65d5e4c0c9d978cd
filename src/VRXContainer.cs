using UnityEngine;

/// <summary>
/// Marks the scene object that holds an enrichment; Player_Enrichment looks for it on its parent
/// and grandparent.
/// </summary>
public class VRXContainer : MonoBehaviour
{
}
