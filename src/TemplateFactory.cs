/*
 * Creates scene objects from templates held by TemplateManager, either by template name or by
 * looking up an enrichment in the Experience singleton and mapping its media type to a template
 * name. In Awake it subscribes to scene unloads, so that unloading the "Edit" scene clears
 * TemplateManager's templates.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Template Factory
/// - Instantiates templates by name or by enrichment type
/// </summary>
public class TemplateFactory : Singleton<TemplateFactory>
{
    /// <summary>
    /// Public names for the panorama templates; the type switch below does not use them.
    /// </summary>
    public const string TemplateNameCubeMap = "360Cube6S";
    public const string TemplateNameStereoscopicCubeMap = "360Cube6S3D";
    public const string TemplateName360Sphere = "360Sphere";

    const string _templateNameContainer = "EnrichmentContainer";
    const string _templateNameConnector = "RoomConnector";
    const string _templateNameText      = "TextEnrichment";
    const string _templateNamePicture   = "PictureEnrichment";
    const string _templateNameAudio     = "AudioEnrichment";
    const string _templateNameVideo     = "VideoEnrichment";
    const string _templateNameVRS       = "EnrichmentVRS";
    const string _templateNameOrientationMarker = "OrientationMarker";

    public GameObject CreateTemplateInstance( Guid enrichmentGuid, Transform parent )
    {
        GameObject ret = null;

        IEnrichmentProps enrichmentProps = Singleton<Experience>.Instance.GetEnrichment( enrichmentGuid );

        if ( enrichmentProps != null )
        {
            // Room and any type without a case fall through, leaving the result null.
            switch ( enrichmentProps.Type )
            {
                case MediaType.EnrichmentContainer:
                    ret = CreateTemplateInstance( _templateNameContainer, parent );
                    break;

                case MediaType.RoomConnector:
                    ret = CreateTemplateInstance( _templateNameConnector, parent );
                    break;

                case MediaType.Text:
                    ret = CreateTemplateInstance( _templateNameText, parent );
                    break;

                case MediaType.Picture:
                    ret = CreateTemplateInstance( _templateNamePicture, parent );
                    break;

                case MediaType.Vrs:
                    ret = CreateTemplateInstance( _templateNameVRS, parent );
                    break;

                case MediaType.Video:
                    ret = CreateTemplateInstance( _templateNameVideo, parent );
                    break;

                case MediaType.Audio:
                    ret = CreateTemplateInstance( _templateNameAudio, parent );
                    break;

                case MediaType.OrientationMarker:
                    ret = CreateTemplateInstance( _templateNameOrientationMarker, parent );
                    break;
            }
        }

        return ret;
    }

    public GameObject CreateTemplateInstance( string name, Transform parent )
    {
        // The lookup is by name, and a name TemplateManager does not hold gives null.
        GameObject template = TemplateManager.Instance.GetTemplate( name );

        if ( template != null )
        {
            // Without a parent the copy is created at the scene root; with one,
            // Instantiate(template, parent) keeps the template's transform values as local values
            // under that parent.
            if ( parent == null )
            {
                return GameObject.Instantiate( template );
            }
            return GameObject.Instantiate( template, parent );
        }

        return null;
    }

    public void UnInitScene( Scene scene )
    {
        // The match is exact and case-sensitive, so only a scene named "Edit" clears the
        // templates.
        if ( scene.name.Equals( "Edit" ) )
        {
            TemplateManager.Instance.ClearTemplates();
        }
    }

    void Awake()
    {
        // This subscription makes UnInitScene run for every scene that unloads, not only for
        // "Edit".
        SceneManager.sceneUnloaded += UnInitScene;
    }

    // Use this for initialization
    void Start()
    {
        
    }
    
    // Update is called once per frame
    void Update()
    {
    }
}
