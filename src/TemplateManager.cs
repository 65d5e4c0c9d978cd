/*
 * Caches template GameObjects by object name and fills the cache lazily. A lookup that misses
 * searches the children of a scene object named "Templates" through GUIHelper and stores any hit.
 * Start clears the cache, so templates are looked up again from the current scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class TemplateManager : Singleton<TemplateManager> {
	/// <summary>
	/// Keyed by GameObject.name; the first object with a name stays and later objects with the same
	/// name are ignored.
	/// </summary>
	private Dictionary<string, GameObject> _templates = new Dictionary<string, GameObject>();
	private Dictionary<MediaType, string> _mediaType = new Dictionary<MediaType, string>{
		{MediaType.Audio, "EnrichmentAudio"},
		{MediaType.RoomConnector, "EnrichmentRoomConnector"},
		{MediaType.EnrichmentContainer, "EnrichmentContainer"},
		{MediaType.Text, "EnrichmentText"},
		{MediaType.Picture, "EnrichmentPicture"},
		{MediaType.Video, "EnrichmentVideo"},
		{MediaType.Room, "EnrichmentRoom"}
	};
	private Dictionary<MediaCameraMode, string> _mediaCameraMode = new Dictionary<MediaCameraMode, string>{
		{MediaCameraMode.Mono, "Sphere"},
		{MediaCameraMode.SideBySide, "Stereoscopic"},
		{MediaCameraMode.TopBottom, "Stereoscopic"}		
	};
	private Dictionary<MediaCanvasMode, string> _mediaCanvasMode = new Dictionary<MediaCanvasMode, string>{
		{MediaCanvasMode.Flat, "Plane"},
		{MediaCanvasMode.Hemisphere, "HalfSphere"},
		{MediaCanvasMode.Sphere, "Sphere"}		
	};

    public void AddTemplate(GameObject gameObject){
		if(gameObject == null || _templates.ContainsKey(gameObject.name)){
            return;
        }
		_templates.Add(gameObject.name, gameObject);
	}

	/// <summary>
	/// Hands out the live dictionary itself, so changes made by callers alter the cache.
	/// </summary>
	public Dictionary<string, GameObject> GetTemplates()
	{
		return _templates;
	}

	public GameObject GetTemplate(string templateId){
		if(string.IsNullOrEmpty(templateId))
		{
			return null;
		}

		// On a miss the scene is searched; if nothing is found, null is returned and the next call
		// searches again.
		if(_templates.Count == 0 || !_templates.ContainsKey(templateId))
		{
			GameObject newTemplate = FindTemplate(templateId);
			if(newTemplate != null)
			{
				AddTemplate(newTemplate);
			}

			// Checked again because AddTemplate keys by the found object's own name, so only this
			// confirms the requested id is now cached.
			if(_templates.Count == 0 || !_templates.ContainsKey(templateId))
			{
				return null;
			}
		}

		GameObject template = null;
		_templates.TryGetValue(templateId, out template);
		return template;
	}

	public void ClearTemplates()
	{
		_templates.Clear();
	}

    private GameObject FindTemplate(string name)
    {
        GameObject parentElement = GameObject.Find("Templates");
        if (parentElement)
        {
            return GUIHelper.Instance.GetChildFromGameObject(parentElement, name);
        }
        return null;
    }

    // Use this for initialization
    void Start () {
		ClearTemplates();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
