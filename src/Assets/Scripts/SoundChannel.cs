/*
 * Wraps one AudioSource on a GameObject as a channel that can repeat a clip a set number of times
 * and reports when it has finished. MakeSoundChannel builds it disabled; Play enables it and
 * starts a clip. Update replays the clip while loops remain. HandleSoundCompleted clears and
 * disables the channel and raises SoundCompleteEvent.
 */
using UnityEngine;
using System;

public class SoundChannel : MonoBehaviour {

    private AudioSource _audioSource;
    private int _numLoopsLeft;

    public event EventHandler SoundCompleteEvent;

    public static SoundChannel MakeSoundChannel(GameObject obj) {
        var channel = obj.AddComponent<SoundChannel>();
        var audioSource = obj.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.bypassEffects = true;
        audioSource.bypassListenerEffects = true;
        audioSource.bypassReverbZones = true;
        // The source must be assigned before SetChannelActive, which touches it.
        channel.AudioSource = audioSource;
        channel.SetChannelActive(false);
        return channel;
    }

    /// <summary>
    /// Unity calls this only while the component is enabled; once the source stops, a remaining
    /// loop restarts it, otherwise the channel completes. With inLoops 2 the clip sounds three
    /// times in all.
    /// </summary>
    void Update() {
        if (this.enabled && !_audioSource.isPlaying) {
            if (_numLoopsLeft > 0) {
                _audioSource.Play();
                _numLoopsLeft--;
            } else {
                HandleSoundCompleted();
            }
        }
    }
        
    public AudioSource AudioSource {
        set {
            _audioSource = value;
        }
    }

    public float Volume {
        get {
            return _audioSource.volume;
        }
        set {
            _audioSource.volume = value;
        }
    }

    public bool IsPlaying {
        get {
            return _audioSource.isPlaying;
        }
    }

    public void Stop() {
        // Clearing the loop count makes the next Update complete the channel instead of replaying
        // the clip.
        _audioSource.Stop();
        _numLoopsLeft = 0;
    }

    public void Play(AudioClip inSoundClip, float inStartTime = 0f, int inLoops = 0) {
        if (inSoundClip != null) {
            SetChannelActive(true);
            _audioSource.clip = inSoundClip;
            //start time is specified in milliseconds, the audio source wants seconds
            float startTime = inStartTime / 1000;
            //Subtract 0.01f so the value remains within the audio length and time bounds... just a cheeky hack to prevent crashes when we force track synchro. So we get a silent start. 
            _audioSource.time = Mathf.Min(startTime, inSoundClip.length - 0.01f);
            _audioSource.Play();
            _numLoopsLeft = inLoops;
        } else {
            HandleSoundCompleted();
        }
    }

    public void HandleSoundCompleted() {
        _audioSource.clip = null;
        SetChannelActive(false);
		if (SoundCompleteEvent != null) { SoundCompleteEvent(this, EventArgs.Empty);  }
    }

    public void SetChannelActive(bool inIsActive) {
        this.enabled = inIsActive;
        _audioSource.enabled = inIsActive;
    }
}
