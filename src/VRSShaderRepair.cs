using UnityEngine;

/// <summary>
/// This scripts searches for shaders whose name contains "Error" in all materials of all renderers
/// below this object and replaces those shaders with the specified shader (default Unlit/Transparent)
/// </summary>
public class VRSShaderRepair : MonoBehaviour
{
	public Renderer[] renderers;
	public Material[] materials;
	public string[] shaders;

	[UnityEngine.SerializeField]
	public string shaderName = "Unlit/Transparent";

	void Awake()
	{
		// Collected in Awake so Start sees renderers of children that existed when this object
		// woke.
		renderers = GetComponentsInChildren<Renderer>();
	}

	// Use this for initialization
	void Start ()
	{
		// Get all material name, and shader names
		foreach (Renderer renderer in renderers)
		{
			// The arrays are overwritten for each renderer, so after Start they only describe the
			// last one.
			materials = renderer.sharedMaterials;

			shaders = new string[materials.Length];

			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] != null && materials[i].shader != null)
				{
					shaders[i] = materials[i].shader.name;
				}
			}

			// Replace error shaders with the specified shader
			for (int i = 0; i < materials.Length; i++)
			{
				// Every non-null material gets Shader.Find again, even when its shader name did
				// not contain "Error"; a null material leaves its shaders entry null.
				if (materials[i] != null)
				{
					// Check if it has an error
					if (shaders[i].Contains ("Error")) 
					{
						// Automatically set shader type to the specified shader
						shaders[i] = shaderName;
					}
					// Apply/Change shader
					materials[i].shader = Shader.Find(shaders[i]);
				}
			}
		}
	}
}
