/*
 * Plays one AudioClip on channels obtained from AudioClass, keeping the channels it started in a
 * list so it can stop them, set their volume and tell whether any are still playing. A channel
 * leaves the list either when it is stopped here or when it raises SoundCompleteEvent after
 * finishing on its own. Music sounds stop their existing channels before starting a new one, so
 * only the latest copy plays.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SoundClass {

    private readonly AudioClip _soundClip;
    private List<SoundChannel> _channels = new List<SoundChannel>();
    protected bool _music;
    protected int _fadeDurationMilliseconds = 1000;
    protected float _fadeStartVolume;
    protected float _fadeEndVolume;
    protected int _fadeStartTimeMilliseconds;

    public SoundClass(AudioClip inSoundClip, bool inMusic) {
        _soundClip = inSoundClip;
        _music = inMusic;
    }

    public bool IsMusic {
        get {
            return _music;
        }
    }

    public void Play(float inFromMilliseconds, int inLoopTimes, float inInitialVolume, bool inMusic) {
        if (_soundClip != null) {
            // For music, every existing channel of this sound is stopped first; the loop runs
            // backwards because StopChannel removes entries from the list.
            if (inMusic) {
                if (_channels.Count > 0 && _channels[0] != null) {
                    for (int i = _channels.Count - 1; i >= 0; i--) {
						SoundChannel channel = _channels [i];
						if (channel != null) {
							StopChannel(channel);
						}
					}
                }
            }
            SoundChannel soundChannel = AudioClass.GetSoundChannel();
            if (soundChannel != null) {
                _channels.Add(soundChannel);
                soundChannel.Play(_soundClip, inFromMilliseconds, inLoopTimes);
                // Subscribing lets a channel that finishes on its own drop out of the list, which
                // is how HasChannels turns false.
                soundChannel.SoundCompleteEvent += SoundCompleteHandler;
            } else {
                Debug.Log("AUDIO: Already playing too many sounds at the moment. Not gonna play this one.");
            }
            // A negative volume keeps each channel's current volume; zero, as TrackClass passes
            // when synchronizing, starts the sound silent.
            if (inInitialVolume >= 0) {
                Volume = inInitialVolume;
            }
        }
    }

    public void Stop() {
        DeleteChannels();
    }

    public void DeleteChannels() {
        SoundChannel soundChannel = null;
        if (_channels.Count == 0) {
            return;
        }
        for (int i = _channels.Count - 1; i >= 0; i--) {
			soundChannel = _channels [i];
			if (soundChannel != null) {
				StopChannel(soundChannel);
			}
		}
    }

    /// <summary>
    /// Unsubscribes first, so the handler is not called when the stopped channel later completes in
    /// its own Update.
    /// </summary>
    private void StopChannel(SoundChannel inChannel) {
        inChannel.Stop();
        RemoveChannel(inChannel);
        _channels.Remove(inChannel);
    }

    public bool HasChannels() {
        if (_channels == null || _channels.Count == 0) {
            return false;
        } else {
            for (int i = 0; i < _channels.Count; i++) {
                if (_channels[i] != null) {
                    return true;
                }
            }
            return false;
        }
    }

    private void SoundCompleteHandler(object Sender, EventArgs e) {
        SoundChannel senderAsSoundChannel = Sender as SoundChannel;
        if (senderAsSoundChannel != null) {
            RemoveChannel(senderAsSoundChannel);
        }
    }

    private void RemoveChannel(SoundChannel inChannel) {
        inChannel.SoundCompleteEvent -= SoundCompleteHandler;
        bool removedSuccessfully = _channels.Remove(inChannel);
    }

    /// <summary>
    /// Reads the first non-null channel's volume, or 0 when there is none; setting applies the
    /// value to every channel in the list.
    /// </summary>
    public float Volume {
        get {
            //return the volume of the first one
            if (_channels != null) {
                for (int i = 0; i < _channels.Count; i++) {
					SoundChannel soundChannel = _channels [i];
					if (soundChannel != null) {
						return soundChannel.Volume;
					}
				}
            }
            return 0.0f;
        }
        set {
           
            if (_channels != null) {
                for (int i = 0; i < _channels.Count; i++) {
					SoundChannel soundChannel = _channels [i];
					if (soundChannel != null) {
						soundChannel.Volume = value;
					}
				}
            }
        }
    }
}
