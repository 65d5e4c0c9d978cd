/*
 * Stores, for each of the six cube faces, an image path and raw picture data. These come in three
 * parallel sets: mono, stereo left and stereo right. Paths live in fixed arrays indexed by the
 * face's integer value, and raw data in BlockingDictionary maps keyed by the face. Setters and
 * getters read or write one face of one set, and Cleanup empties all of them.
 */
using System;
using AssemblyCSharp;

public class CubeMapperData
{
    /// <summary>
    /// Faces are cast to int to index the path arrays, so a face value must be 0 to 5; anything
    /// else throws IndexOutOfRangeException.
    /// </summary>
    public const int FaceCount = 6;

    private int _faceSize;

    /// <summary>
    /// Entries start as null and become string.Empty after Cleanup, so a face without a path reads
    /// as null before the first Cleanup and as an empty string after it.
    /// </summary>
    private string[] _monoFacesImagePaths = new string[FaceCount];
    private string[] _stereoLeftFacesImagePaths = new string[FaceCount];
    private string[] _stereoRightFacesImagePaths = new string[FaceCount];

    private BlockingDictionary<CubeMapper.eFace, CubeMapper.PictureData> _facesRawData = new BlockingDictionary<CubeMapper.eFace, CubeMapper.PictureData>();
    private BlockingDictionary<CubeMapper.eFace, CubeMapper.PictureData> _leftFacesRawData = new BlockingDictionary<CubeMapper.eFace, CubeMapper.PictureData>();
    private BlockingDictionary<CubeMapper.eFace, CubeMapper.PictureData> _rightFacesRawData = new BlockingDictionary<CubeMapper.eFace, CubeMapper.PictureData>();

    /// <summary>
    /// Private, so every instance has to be created through the constructor that takes a face size.
    /// </summary>
    private CubeMapperData()
    {
    }

    public CubeMapperData(int faceSize, int channels)
    {
        _faceSize = faceSize;
    }

    public CubeMapper.PictureData GetCubemapRawData(CubeMapper.eFace Face)
    {
        return _facesRawData[Face];
    }

    public CubeMapper.PictureData GetLeftCubemapRawData(CubeMapper.eFace Face)
    {
        return _leftFacesRawData[Face];
    }

    public CubeMapper.PictureData GetRightCubemapRawData(CubeMapper.eFace Face)
    {
        return _rightFacesRawData[Face];
    }

    public void SetCubemapRawData(CubeMapper.eFace Face, ref CubeMapper.PictureData PictureData)
    {
        // PictureData is passed by ref, but it is only assigned into the map; the caller's
        // variable is not changed.
        _facesRawData[Face] = PictureData;
    }

    public void SetLeftCubemapRawData(CubeMapper.eFace Face, ref CubeMapper.PictureData PictureData)
    {
        _leftFacesRawData[Face] = PictureData;
    }

    public void SetRightCubemapRawData(CubeMapper.eFace Face, ref CubeMapper.PictureData PictureData)
    {
        _rightFacesRawData[Face] = PictureData;
    }

    public string GetImagePath(CubeMapper.eFace face)
    {
        return _monoFacesImagePaths[(int)face];
    }

    public string GetLeftImagePath(CubeMapper.eFace face)
    {
        return _stereoLeftFacesImagePaths[(int)face];
    }

    public string GetRightImagePath(CubeMapper.eFace face)
    {
        return _stereoRightFacesImagePaths[(int)face];
    }

    public void SetImagePath(CubeMapper.eFace face, string path)
    {
        _monoFacesImagePaths[(int)face] = path;
    }

    public void SetLeftImagePath(CubeMapper.eFace face, string path)
    {
        _stereoLeftFacesImagePaths[(int)face] = path;
    }

    public void SetRightImagePath(CubeMapper.eFace face, string path)
    {
        _stereoRightFacesImagePaths[(int)face] = path;
    }

    /// <summary>
    /// Clear all the face paths and raw data
    /// </summary>
    public void Cleanup()
    {
        // Visits faces 0 to 5 and, for each one, clears the path and removes any raw data in all
        // three sets.
        for (int faceIndex = 0; faceIndex < FaceCount; faceIndex++)
        {
            CubeMapper.eFace face = (CubeMapper.eFace)faceIndex;

            _monoFacesImagePaths[faceIndex] = string.Empty;
            // The null check keeps clearing safe should the mono map ever be null.
            if (_facesRawData != null && _facesRawData.Count > 0 && _facesRawData.ContainsKey(face))
                _facesRawData.Remove(face);

            _stereoLeftFacesImagePaths[faceIndex] = string.Empty;
            // The Count and ContainsKey checks mean Remove is called only for faces that actually
            // have data stored.
            if (_leftFacesRawData != null && _leftFacesRawData.Count > 0 && _leftFacesRawData.ContainsKey(face))
                _leftFacesRawData.Remove(face);

            _stereoRightFacesImagePaths[faceIndex] = string.Empty;
            if (_rightFacesRawData != null && _rightFacesRawData.Count > 0 && _rightFacesRawData.ContainsKey(face))
                _rightFacesRawData.Remove(face);
        }

        // The mono map is replaced by a fresh empty one; all three maps stay usable.
        _facesRawData = new BlockingDictionary<CubeMapper.eFace, CubeMapper.PictureData>();
        // Forces an immediate garbage collection so the picture data just released can be
        // reclaimed without waiting for the next automatic collection.
        GC.Collect();
    }
}
