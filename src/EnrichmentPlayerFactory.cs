/*
 * Builds the playback component for one enrichment. It looks up the enrichment's properties in the
 * Experience singleton, adds the Unity component that matches the media type to a GameObject, and
 * stamps that component with the enrichment GUID. It then stores the player on the enrichment's
 * pair so the experience can reach it later. The result is null for an empty GUID, for an
 * enrichment the Experience does not know, or for a type with no case below, such as
 * MediaType.None.
 */
using System;

public static class EnrichmentPlayerFactory
{
    public static IEnrichmentPlayer CreateEnrichmentPlayer( Guid EnrichmentGuid, UnityEngine.GameObject ObjectToAttachPlayerTo )
    {
        // The empty GUID is rejected before any GameObject is created.
        if ( EnrichmentGuid == Guid.Empty )
        {
            return null;
        }

        if ( ObjectToAttachPlayerTo == null )
        {
            // Without a host, a new parentless GameObject is made here; the caller gets back only
            // the player component.
            ObjectToAttachPlayerTo = new UnityEngine.GameObject( "Temporary Gameobject for Enrichment" );
        }

        IEnrichmentProps enrichmentProps = Singleton<Experience>.Instance.GetEnrichment( EnrichmentGuid );
        IEnrichmentPlayer player = null;
        if ( enrichmentProps != null )
        {            
            switch ( enrichmentProps.Type )
            {
                case MediaType.Video:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_MPMPVideoPlayer>();                
                    break;

                case MediaType.Audio:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_Audio>();
                    break;

                case MediaType.Picture:
                    PictureEnrichment picture = enrichmentProps as PictureEnrichment;
                    // A Picture enrichment whose props are not a PictureEnrichment, or are not
                    // cube mapped, gets the flat picture player.
                    if ( picture != null && picture.IsCubeMapped )
                    {
                        player = ObjectToAttachPlayerTo.AddComponent<Player_CubePicture>();               
                    }
                    else
                    {
                        player = ObjectToAttachPlayerTo.AddComponent<Player_Picture>();                                   
                    }
                    break;

                case MediaType.Vrs:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_Vrs>();           
                    break;

                case MediaType.Text:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_Text>();                
                    break;

                case MediaType.RoomConnector:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_RoomConnector>();                
                    break;

                case MediaType.Room:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_Room>();                
                    break;

                case MediaType.EnrichmentContainer:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_EnrichmentContainer>();                
                    break;

                case MediaType.OrientationMarker:
                    player = ObjectToAttachPlayerTo.AddComponent<Player_OrientationMarker>();
                    break;
            }

            // A type with no case leaves player null, so no GUID is set and no pair is updated.
            if ( player != null )
            { 
                player.EnrichmentGuid = EnrichmentGuid;

                // A missing pair only skips the registration; the new player is still returned.
                EnrichmentPair<IEnrichmentProps,IEnrichmentPlayer> pair = Singleton<Experience>.Instance.GetEnrichmentPair(EnrichmentGuid);
                if (pair != null)
                {
                    pair.Player = player;
                }
            }
        }

        return player;
    }
}
