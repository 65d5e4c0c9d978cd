/*
 * Wraps a Unity VideoPlayer so play, seek and prepare can be requested at any time. Requests made
 * while a prepare or seek is in flight only update _isPlaying and _playTime, and the completion
 * handlers replay them. Each handler unsubscribes itself, then seeks again if the wanted time
 * changed, or else resumes playback if it is wanted. SetVideoPlayer must be called before any
 * request reaches the player.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

public class UnityVideoPlayerManager
{
    private bool _isPlaying = false;
    private bool _isSeeking = false;
    private bool _isPreparing = false;
    private double _playTime = 0.0;
    private double _seekTime = 0.0;
    private VideoPlayer _videoPlayer = null;
    private string _filePath = String.Empty;

    public UnityVideoPlayerManager()
    {
    }

    public void SetVideoPlayer(VideoPlayer videoPlayer)
    {
        _videoPlayer = videoPlayer;
    }

    public void SetPlayerUrl(string filePath)
    {
        _filePath = filePath;

        if (_videoPlayer != null && !string.IsNullOrEmpty(_filePath))
        {
            // The path becomes a file URL; an empty path leaves the previous url in place.
            _videoPlayer.url = "file://" + _filePath;
        }
    }

    public void Play()
    {
        _isPlaying = true;
        // While preparing or seeking only the wish to play is stored, and a completion handler
        // calls Play later; playback is set to loop.
        if (_videoPlayer != null && !_isPreparing && !_isSeeking)
        {
            _videoPlayer.isLooping = true;
            _videoPlayer.Play();
        }
    }

    public void Pause()
    {
        _isPlaying = false;
        if (_videoPlayer != null)
        {
            _videoPlayer.Pause();
        }
    }

    public void Stop()
    {
        _isPlaying = false;
        if (_videoPlayer != null)
        {
            _videoPlayer.Stop();
        }
    }

    public double GetActualPosition()
    {
        double time = 0.0;
        if (_videoPlayer != null)
        {
            time = _videoPlayer.time;            
        }
        return time;        
    }

    public double GetDuration()
    {
        double videoLength = 0.0;
        if (_videoPlayer != null)
        {
            // Frame count divided by frames per second, e.g. 300 frames at 30 fps gives 10
            // seconds.
            videoLength = _videoPlayer.frameCount / _videoPlayer.frameRate;
        }
        return videoLength;
    }

    public void PreparePlayer()
    {
        Debug.LogWarning("set prepare");
        if (_videoPlayer != null && !_isPreparing && !_isSeeking)
        {
            Debug.LogWarning("start prepare");
            _isPreparing = true;
            _videoPlayer.prepareCompleted += PrepareCompleted;
            _videoPlayer.Prepare();
        }
    }

    public void Seek(double time)
    {
        // The target is recorded even when the seek cannot start now, so a pending completion
        // handler seeks to it afterwards.
        this._playTime = time;

        if (_videoPlayer != null)
        {
            bool canSeek = _videoPlayer.canSetTime;
            if (canSeek && !_isPreparing && !_isSeeking)
            {
                this._isSeeking = true;

                _videoPlayer.seekCompleted += SeekCompleted;
                // _seekTime holds the target in flight; SeekCompleted compares it to _playTime to
                // catch a newer request made meanwhile.
                this._seekTime = this._playTime;
                _videoPlayer.time = this._playTime;
            }
        }
    }

    public void SetVolume(float volume)
    {
    }

    private void PrepareCompleted(VideoPlayer videoPlayer)
    {
        videoPlayer.prepareCompleted -= PrepareCompleted;
        _isPreparing = false;
        // A seek requested during preparation is applied here before playback resumes.
        if (videoPlayer.time != _playTime)
        {
            Seek(_playTime);
        }
        else if(_isPlaying)
        {
            Play();
        }
    }

    private void SeekCompleted(VideoPlayer videoPlayer)
    {
        videoPlayer.seekCompleted -= SeekCompleted;
        _isSeeking = false;

        if (_seekTime != _playTime)
        {
            Seek(_playTime);
        }
        else if (_isPlaying)
        {
            Play();
        }
    }
}
