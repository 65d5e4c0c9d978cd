/*
 * Builds a looping VR experience room from a list of pictures and videos placed over the picture
 * slots of a chosen VRS style. Items are collected through AddItem and RemoveItem, then
 * GenerateVRX clears the shared Experience singleton, creates one room with the VRS as its
 * background, and spreads the items across the slots in order. Each item gets its own container at
 * its slot's position, scaled to keep its aspect ratio, and a start offset on one running
 * timeline. GenerateVRX does not write a file. It only fills the Experience and returns the save
 * path for the caller to save.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;


public class PhotoStoryWizard
{
    /// <summary>
    /// Holds items in the order they were added, and GenerateVRX fills slots in that order. Only
    /// Picture and Video items are ever stored here.
    /// </summary>
    private List<VRMediaFile> _items = new List<VRMediaFile>();
    /// <summary>
    /// Sets both the timeline length given to each picture and the amount the running offset
    /// advances after a picture.
    /// </summary>
    private double _defaultPictureDurationInSeconds = 5.0f;

    public PhotoStoryWizard()
    {

    }

    public IList<VRMediaFile> GetItems()
    {
        // The wrapper is read-only but still live, so later AddItem or RemoveItem calls show
        // through it.
        return _items.AsReadOnly();
    }

    public string AddItem( VRMediaFile NewItem )
    {
        // Duplicates are matched by path, ignoring case, and the path already stored is returned.
        // Media types other than Picture and Video are not stored, yet their path is still
        // returned.
        foreach( VRMediaFile item in _items )
        {
            if( item.FullPath.Equals( NewItem.FullPath, StringComparison.CurrentCultureIgnoreCase ) )
            {
                return item.FullPath;
            }
        }

        if ( NewItem.MediaType == MediaType.Picture || NewItem.MediaType == MediaType.Video )
            _items.Add( NewItem );

        return NewItem.FullPath;
    }

    public void RemoveItem( string FullPath )
    {
        // Matches the path exactly, with case, unlike AddItem. Only the first match is removed.
        for( int i = 0; i < _items.Count; ++i )
        {
            if( _items[i].FullPath == FullPath )
            {
                _items.RemoveAt(i);
                break;
            }
        }
    }

    public string GenerateVRX(VRS vrs, string name, string savePath)
    {
        // If the VRS has no picture slots, this returns an empty string and leaves the Experience
        // untouched. The scene manager treats that as failure and goes back to style selection.
        Singleton<UATracker>.Instance.Track_Project_GenerateByWizardStyle(System.IO.Path.GetFileNameWithoutExtension(vrs.FullPath));

        List<IEnrichmentProps> pictureSlots = vrs.GetPossibleEnrichments(MediaType.Picture);

        if (pictureSlots.Count > 0)
        {
            // Create a room
            Singleton<Experience>.Instance.Clear();
            // Rounds up the share per slot, e.g. 7 items over 3 slots gives ceil(2.33) = 3, so
            // the slots take 3, 3 and 1. A whole multiple is spread evenly, e.g. 6 over 3
            // gives 2 per slot and 9 over 3 gives 3 per slot.
            int PicturesPerSlot = (int)Math.Ceiling(_items.Count / (float)pictureSlots.Count);
            Guid roomGuid = System.Guid.Empty;
            roomGuid = Singleton<Experience>.Instance.CreateNewRoom(roomGuid);
            AddVRSToRoom(roomGuid, vrs);

            int index = 0;

            // Running timeline position in seconds, shared by all slots. For example, a picture, a
            // 12 s video and then a picture start at 0, 5 and 17, ending at 22.
            double currentOffset = 0; 

            for (int slotIndex = 0; slotIndex < pictureSlots.Count; ++slotIndex)
            {
                // With 7 items over 3 slots, slot 0 takes items 0 to 2, slot 1 takes 3 to 5 and
                // slot 2 takes item 6. The Min stops the last slot at the end of the list.
                for (int itemIndex = index; itemIndex < Math.Min(index + PicturesPerSlot, _items.Count); ++itemIndex)
                {
                    _items[itemIndex].InitIfNecessary();

                    // Calls GetTexture repeatedly until the item reports it is initialized, before
                    // its size and duration are read below.
                    while (!_items[itemIndex].IsInitialized())
                        _items[itemIndex].GetTexture();

                    //Generate enrichments based on position
                    if (_items[itemIndex].MediaType == MediaType.Picture)
                    {
                        Guid containerGuid = AddContainerToRoom(roomGuid, pictureSlots[slotIndex]);
                        AddPictureToContainer(containerGuid, _items[itemIndex], pictureSlots[slotIndex], currentOffset);
                        currentOffset = currentOffset + _defaultPictureDurationInSeconds;
                    }
                    else if (_items[itemIndex].MediaType == MediaType.Video)
                    {
                        Guid containerGuid = AddContainerToRoom(roomGuid, pictureSlots[slotIndex]);
                        AddVideoToContainer(containerGuid, _items[itemIndex], pictureSlots[slotIndex], currentOffset);
                        currentOffset = currentOffset + _items[itemIndex].Duration.TotalSeconds;
                    }
                }

                index += PicturesPerSlot;

                // Stops early when items run out, so with 2 items over 3 slots the third slot gets
                // nothing.
                if (index >= _items.Count)
                    break;
            }

            // set the looped entry marker as the end of the last container
            IEnrichmentProps enrich = Singleton<Experience>.Instance.GetEnrichment(roomGuid);
            // The room's end marker equals the summed durations, and the loop action replays the
            // whole sequence.
            enrich.EndMarkerPosition = currentOffset; 
            ( enrich as IRoomProps ).FinalRoomAction = eFinalRoomAction.ActionLoop;

            // Re-init the experience meta data or we end up with thumbnails from the last experience
            Singleton<Experience>.Instance.MetaData = new ExperienceMetadata();
            Singleton<Experience>.Instance.MetaData.Description = name;
            Singleton<Experience>.Instance.MetaData.Thumbnail = vrs.PreviewImage;

            return savePath;
        }

        return string.Empty;
    }

    private Guid AddVRSToRoom(Guid RoomId, VRS vrs)
    {
        // Create the VRS
        VrsEnrichment vrsEnrichment = new VrsEnrichment();
        vrsEnrichment.MediaPath = vrs.FullPath;
        vrsEnrichment.Name = System.IO.Path.GetFileNameWithoutExtension(vrs.FullPath);

        // The VRS enrichment becomes the room's background. The room is then made read-only and
        // given the VRS preview image, JPG-encoded into a base64 string.
        Guid vrsEnGuid = Singleton<Experience>.Instance.AddEnrichmentToRoom(RoomId, vrsEnrichment, System.Guid.Empty);

        // Set the new vrs as the room's background media
        IRoomProps room = Singleton<Experience>.Instance.GetEnrichment(RoomId) as IRoomProps;

        if ( room != null )
        {
            room.BackgroundMediaID = vrsEnGuid;
            room.ReadOnly = true;

            if ( vrs.PreviewImage != null )
            {
                room.PreviewWidth = vrs.PreviewImage.width;
                room.PreviewHeight = vrs.PreviewImage.height;
                room.PreviewTextureString = System.Convert.ToBase64String( ImageConversion.EncodeToJPG(vrs.PreviewImage) );
            }
        }

        return vrsEnGuid;
    }

    private Guid AddContainerToRoom(Guid RoomId, IEnrichmentProps positionTemplate)
    {
        ContainerEnrichment container = new ContainerEnrichment();
        // Unit scale on the container: the slot's scale is applied to the picture or video inside,
        // not here.
        container.Scale = new Vector3(1.0f, 1.0f, 1.0f);
        container.Position = positionTemplate.Position;
        container.Orientation = positionTemplate.Orientation;

        return Singleton<Experience>.Instance.AddEnrichmentToRoom(RoomId, container, System.Guid.Empty );
    }

    private Guid GetRandomContainerGuid( List<Guid> containers)
    {
        // Picks an index in [0, Count) using a new Random. An empty list makes the indexer throw.
        System.Random rn = new System.Random();
        return containers[rn.Next(0, containers.Count)];
    }

    private Guid AddPictureToContainer(Guid ContainerId, VRMediaFile MediaFile, IEnrichmentProps positionTemplate, double StartOffset)
    {
        Guid picture = System.Guid.Empty;

        IEnrichmentProps containerEnrichment = Singleton<Experience>.Instance.GetEnrichment(ContainerId);

        if ( containerEnrichment != null )
        {
            List<Guid> mediaSlots = (containerEnrichment as IContainerProps).EnumerateEnrichments(MediaType.Picture);

            // set pics scale (maintain aspect ratio)

            Vector3 PicScale = positionTemplate.Scale;
            // Fits the media inside the slot's x by z size while keeping its ratio. A 2 by 1 slot
            // and a 1600 by 900 picture (ratio 1.78) give z = min(1, 1.125) = 1 and x = 1.78. A
            // 900 by 1600 picture (0.5625) gives x = min(2, 0.5625) and z = 1.
            float AspectRatio = (float)MediaFile.Width / (float)MediaFile.Height;

            if (AspectRatio > 1.0f)
            {
                PicScale.z = Math.Min(PicScale.z, PicScale.x / AspectRatio);
                PicScale.x = PicScale.z * AspectRatio;
            }
            else
            {
                PicScale.x = Math.Min(PicScale.x, PicScale.z * AspectRatio);
                PicScale.z = PicScale.x / AspectRatio;
            }

            // Mirrored slots with negative scale still produce a positive media size.
            PicScale.x = Mathf.Abs(PicScale.x);
            PicScale.y = Mathf.Abs(PicScale.y);
            PicScale.z = Mathf.Abs(PicScale.z);

            // create enrichment
            PictureEnrichment pe = new PictureEnrichment();
            pe.MediaPath = MediaFile.FullPath;
            pe.CameraMode = MediaFile.MediaCameraMode;
            pe.CanvasMode = MediaFile.MediaCanvasMode;
            pe.Scale = PicScale;
            // ArrangerStartOffset places the picture on the room timeline, and EndMarkerPosition
            // gives it the fixed picture duration.
            pe.ArrangerStartOffset = StartOffset;
            pe.EndMarkerPosition = _defaultPictureDurationInSeconds;

            picture = Singleton<Experience>.Instance.AddEnrichmentToContainer(ContainerId, pe, System.Guid.Empty, 0d);
        }

        // Returns Guid.Empty when the container enrichment cannot be found.
        return picture;
    }

    private Guid AddVideoToContainer(Guid ContainerId, VRMediaFile MediaFile, IEnrichmentProps positionTemplate, double StartOffset)
    {
        Guid video = System.Guid.Empty;

        IEnrichmentProps containerEnrichment = Singleton<Experience>.Instance.GetEnrichment(ContainerId);

        if (containerEnrichment != null)
        {
            List<Guid> mediaSlots = (containerEnrichment as IContainerProps).EnumerateEnrichments(MediaType.Picture);

            // set pics scale (maintain aspect ratio)

            Vector3 PicScale = positionTemplate.Scale;
            // Same fit as for pictures. For example, a 1920 by 1080 video in a 2 by 1 slot becomes
            // 1.78 by 1.
            float AspectRatio = (float)MediaFile.Width / (float)MediaFile.Height;

            if (AspectRatio > 1.0f)
            {
                PicScale.z = Math.Min(PicScale.z, PicScale.x / AspectRatio);
                PicScale.x = PicScale.z * AspectRatio;
            }
            else
            {
                PicScale.x = Math.Min(PicScale.x, PicScale.z * AspectRatio);
                PicScale.z = PicScale.x / AspectRatio;
            }

            PicScale.x = Mathf.Abs(PicScale.x);
            PicScale.y = Mathf.Abs(PicScale.y);
            PicScale.z = Mathf.Abs(PicScale.z);

            // create enrichment
            MPMPVideoPlayerEnrichment vpe = new MPMPVideoPlayerEnrichment();
            vpe.MediaPath = MediaFile.FullPath;
            vpe.CameraMode = MediaFile.MediaCameraMode;
            vpe.CanvasMode = MediaFile.MediaCanvasMode;
            vpe.Scale = PicScale;
            vpe.ArrangerStartOffset = StartOffset;
            // The video stays on the timeline for its own full duration, which matches how far
            // GenerateVRX advances the offset.
            vpe.EndMarkerPosition = MediaFile.Duration.TotalSeconds;

            video = Singleton<Experience>.Instance.AddEnrichmentToContainer(ContainerId, vpe, System.Guid.Empty, 0d);
        }

        return video;
    }
}
