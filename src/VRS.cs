/*
 * Represents one scene file at a path. The constructor reads its metadata dictionary through
 * VRSLoader and keeps Name and Description. The preview image and the 3D scene are loaded on first
 * access and cached in fields. MainGameObject also resets the transform of a child named
 * "Enrichments" without moving that child's own children. GetPossibleEnrichments maps a MediaType
 * to a placeholder object name and searches the scene for it, which loads the scene if needed. It
 * records each match's scale, rotation and position, then deactivates the match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class VRS
{
    private GameObject _gameObject = null;
    private string _fullPath = string.Empty;
    private string _name = string.Empty;
    private string _description = string.Empty;
    /// <summary>
    /// Cached preview; stays null until PreviewImage finds the preview file on disk.
    /// </summary>
    private Texture2D _previewTexture = null;


    public VRS(string path)
    {
        var vrsData = VRSLoader.LoadVRSMetaData(path);

        // A missing key leaves the field at string.Empty rather than null.
        if (vrsData.ContainsKey("Name"))
            Name = vrsData["Name"];
        if (vrsData.ContainsKey("Description"))
            Description = vrsData["Description"];

        FullPath = path;
    }


    public string FullPath
    {
        get
        {
            return _fullPath;
        }
        private set
        {
            _fullPath = value;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
        private set
        {
            _name = value;
        }
    }

    public string Description
    {
        get
        {
            return _description;
        }
        private set
        {
            _description = value;
        }
    }

    public string BackgroundMusicPath
    {
        get
        {
            return VRSLoader.GetVRSBackgroundMusicFilePath(FullPath);
        }
    }

    public byte[] PreviewImageBuffer
    {
        get
        {
            // Before PreviewImage has cached a texture, this returns the file's raw bytes without
            // caching them. Afterwards it re-encodes the texture as JPG, so the bytes can differ
            // from the file. It returns null when there is no preview file.
            if (_previewTexture == null)
            {
                string previewPath = VRSLoader.GetVRSPreviewImageFilePath(FullPath);
                if (File.Exists(previewPath))
                    return File.ReadAllBytes(previewPath);

                return null;
            }

            return _previewTexture.EncodeToJPG();
        }
    }

    public Texture2D PreviewImage
    {
        get
        {
            if (_previewTexture == null)
            {
                string previewPath = VRSLoader.GetVRSPreviewImageFilePath(FullPath);
                if (File.Exists(previewPath))
                {
                    // The 100x100 size is only an initial value; LoadImage resizes the texture to
                    // the decoded image. If the file is missing, the field stays null and every
                    // later access checks the disk again.
                    _previewTexture = new Texture2D(100, 100);
                    _previewTexture.LoadImage(File.ReadAllBytes(previewPath));
                }
            }
            return _previewTexture;
        }
    }

    public GameObject MainGameObject
    {
        get
        {
            // Only a non-null result is cached, so a failed load is tried again on the next
            // access.
            if (_gameObject == null)
            {
                _gameObject = VRSLoader.LoadVRS3DScene(FullPath, string.Empty);
                if(_gameObject != null)
                {

                    GameObject enrichmentsGO = GUIHelper.Instance.FindInactiveObject(_gameObject, "Enrichments", false);
                    if(enrichmentsGO != null)
                    {
                        int cntEnrichments = 0;
                        // The children are copied out first because DetachChildren empties the
                        // transform that the loop enumerates.
                        Transform[] childes = new Transform[enrichmentsGO.transform.childCount];

                        foreach (Transform child in enrichmentsGO.transform)
                        {
                            childes[cntEnrichments++] = child;
                        }
                        // Detach, reset, reparent: the Enrichments object moves to the origin with
                        // identity rotation and unit scale. Because SetParent keeps world
                        // placement by default, each child keeps its world position.
                        enrichmentsGO.transform.DetachChildren();
                        enrichmentsGO.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                        enrichmentsGO.transform.localScale = Vector3.one;
                        foreach (Transform child in childes)
                        {
                            child.SetParent(enrichmentsGO.transform);
                        }
                    }

                }

            }
            return _gameObject;
        }

        private set { _gameObject = value; }
    }

    public List<IEnrichmentProps> GetPossibleEnrichments(MediaType mediaType)
    {
        return GetEnrichmentsOfType(mediaType);
    }

    private IEnrichmentProps GetEnrichmentFromGameObject(GameObject go, MediaType type)
    {
        EnrichmentPropsImpl enrichmentProps = new EnrichmentPropsImpl();

        // enrichments need a diffrent Pivot
        if (go.GetComponent<RectTransform>() != null)
        {
            // The anchors are set to the top-left corner and the pivot to the centre. This changes
            // the scene object itself, before its transform values are read.
            go.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 1.0f);
            go.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 1.0f);
            go.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        }


        enrichmentProps.Scale = go.transform.localScale;
        // Rotation and position are world-space values, while scale is local.
        enrichmentProps.Orientation = go.transform.rotation;
        enrichmentProps.Position = go.transform.position;
        enrichmentProps.Type = type;

        return enrichmentProps;
    }

    private List<IEnrichmentProps> GetEnrichmentsOfType(MediaType type)
    {
        List<IEnrichmentProps> allEnrichmentsOfAType = new List<IEnrichmentProps>();

        string vrsMediaType = MediaTypeToVRSString(type);

        if (!string.IsNullOrEmpty(vrsMediaType))
        {
            // Reading MainGameObject loads the scene on first use. Each match is hidden after it
            // is read.
            var allGameObjectsOfType = GUIHelper.Instance.FindInactiveObjects(MainGameObject, vrsMediaType, false);

            foreach (var go in allGameObjectsOfType)
            {
                IEnrichmentProps singleEnrichment = GetEnrichmentFromGameObject(go, type);
                if (singleEnrichment != null)
                {
                    allEnrichmentsOfAType.Add(singleEnrichment);
                }
                go.SetActive(false);
            }
        }
        return allEnrichmentsOfAType;
    }

    /// <summary>
    /// Video and Picture share one placeholder name. Any other type maps to an empty string, which
    /// makes GetEnrichmentsOfType return an empty list.
    /// </summary>
    private string MediaTypeToVRSString(MediaType type)
    {
        switch (type)
        {
            case MediaType.Audio:
                return "Audio_PlaceHolder";
            case MediaType.Video:
            case MediaType.Picture:
                return "PictureOrVideo_PlaceHolder";
            case MediaType.Text:
                return "Text_PlaceHolder";
            case MediaType.RoomConnector:
                return "Loop_Door";
            default:
                return string.Empty;
        }
    }
}
