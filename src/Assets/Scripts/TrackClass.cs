/*
 * Plays a music track made of interchangeable sound segments, keeping a current segment and, once
 * queued, a next one started in step with a rhythm clock. Synchronize starts a segment at a given
 * elapsed time. FrameUpdate must run every frame: it promotes the next segment when the current
 * one has no channels left, and it queues a random different segment once the clock passes 24000
 * ms. Volume is stored and applied both to live segments and to each newly queued one.
 */
using System;
using UnityEngine;
using lib.utils;


public class TrackClass {

    private const int STARTING_TRACK_INDEX = 0;
    private const int SMOOTHING_OFFSET = 100;
    private const int IDEAL_OFFSET = SMOOTHING_OFFSET + 11;
    private const uint DEBUG_LEVEL_AUDIO_GENERAL = 16u;
	
    private SoundClass[] _sounds;
    private int _currentSoundIndex;
    private int _nextSoundIndex;
    private int _timeOfLastNextSoundIndexReset;
    private int _lastSoundIndex;
    private int _trackIndex;
    private float _volume;
    private bool _playing;

    /// <summary>
    /// Used only in debug output and indexed by _trackIndex, so that index must be 0, 1 or 2.
    /// </summary>
    private string[] TrackIndexNames = { "MENU", "POND", "WOO_" };

    public TrackClass(int inTrackIndex, SoundClass[] inSounds) {
        _trackIndex = inTrackIndex;
        _sounds = inSounds;
        _currentSoundIndex = -1;
        _lastSoundIndex = -1;
        _nextSoundIndex = -1;
    }

    public void Stop() {
        _volume = 0.0f;
        _timeOfLastNextSoundIndexReset = 0;
        if (_sounds != null) {
            for (int i = 0; i < _sounds.Length; i++) {
				if (_sounds [i] != null) {
					_sounds [i].Stop ();
					_playing = false;
				}
			}
        }
    }

    /// <summary>
    /// Resumes the next segment if one is queued, else the current one, falling back to the last
    /// and then to index 0. The segment starts SMOOTHING_OFFSET ms past the elapsed time, at zero
    /// volume. Recording now minus the elapsed time dates the 12000 ms queueing gate from the start
    /// of the rhythm.
    /// </summary>
    public void Synchronize(int inElapsedMilliseconds) {
        if (_currentSoundIndex < 0) {
            _currentSoundIndex = _lastSoundIndex;
        }
        if (_currentSoundIndex <= 0) {
            _currentSoundIndex = STARTING_TRACK_INDEX;
        }
        int soundIndex = (_nextSoundIndex >= 0) ? _nextSoundIndex : _currentSoundIndex;
        Common.OutputAppendText(AudioClass.GetTimeInMilliseconds() + " Track " + TrackIndexNames[_trackIndex] + ": _currentSoundIndex = " + _currentSoundIndex + ", _nextSoundIndex = " + _nextSoundIndex + ", Synchronise soundIndex = " + soundIndex + ", at inElapsedMilliseconds = " + inElapsedMilliseconds + ".", DEBUG_LEVEL_AUDIO_GENERAL);
        _sounds[soundIndex].Play(inElapsedMilliseconds + SMOOTHING_OFFSET, 0, 0.0f, true);
        int soundTime = AudioClass.GetTimeInMilliseconds();
        _timeOfLastNextSoundIndexReset = (soundTime - inElapsedMilliseconds);
        _playing = true;
    }

    public float Volume {
        get {
            return _volume;
        }
        set {
            // The value is clamped to 0..1; the stored value also sets the starting volume of the
            // next queued segment.
            if (value < 0) value = 0f;
            if (value > 1) value = 1f;
            _volume = value;
            if (_sounds != null && _currentSoundIndex >= 0) {
                _sounds[_currentSoundIndex].Volume = value;
                if (_nextSoundIndex >= 0) {
                    _sounds[_nextSoundIndex].Volume = value;
                }
            }
        }
    }

    public bool IsPlaying {
        get {
            return _playing;
        }
    }

    public void FrameUpdate(int inElapsedMilliseconds) {
        int rhythmTime = inElapsedMilliseconds;
        int soundTime = AudioClass.GetTimeInMilliseconds();

        //last one has run its course, put the next one into current one.
        if (_currentSoundIndex >= 0 && !_sounds[_currentSoundIndex].HasChannels()) {
            lib.utils.Common.OutputAppendText(soundTime + " Track " + TrackIndexNames[_trackIndex] + ": _currentSoundIndex(" + _currentSoundIndex + ") has stopped. Set _currentSoundIndex = " + _nextSoundIndex + ", _volume=" + _volume + ".", DEBUG_LEVEL_AUDIO_GENERAL);
            _lastSoundIndex = _currentSoundIndex;
            _currentSoundIndex = _nextSoundIndex;
            _nextSoundIndex = -1;
            _timeOfLastNextSoundIndexReset = soundTime;
        }
        if (rhythmTime > 24000) {
            if (
                soundTime - _timeOfLastNextSoundIndexReset > 12000
                && _nextSoundIndex < 0
                && _currentSoundIndex >= 0
                ) {
                _nextSoundIndex = GetNextSoundIndex(_currentSoundIndex);
				// The offset into the next segment is the rhythm time past 24000 plus 100 ms,
				// nudged 2 ms toward IDEAL_OFFSET. For rhythmTime 24005 it is 105, raised to 107;
				// for 24020 it is 120, lowered to 118.
				int currentTrackOffset = rhythmTime - 24000 + SMOOTHING_OFFSET;
                if (currentTrackOffset < IDEAL_OFFSET) {
                    currentTrackOffset += 2;
                }
                else {
                    currentTrackOffset -= 2;
                }
                _sounds[_nextSoundIndex].Play(currentTrackOffset, 0, _volume, _sounds[_nextSoundIndex].IsMusic); 
                _playing = true;
                lib.utils.Common.OutputAppendText(AudioClass.GetTimeInMilliseconds() + " Track " + TrackIndexNames[_trackIndex] + ": _currentSoundIndex=" + _currentSoundIndex + ". There's no next sound playing, so pick _nextSoundIndex = " + _nextSoundIndex + ", and play it from " + currentTrackOffset + ".", DEBUG_LEVEL_AUDIO_GENERAL);
            }
        }
    }

    /// <summary>
    /// Picks a random index below _sounds.Length and, if it hits the excluded one, takes the
    /// following index with wraparound: with three sounds, excluding 2, a roll of 2 gives 0.
    /// </summary>
    private int GetNextSoundIndex(int inExclude) {
        int nextSoundIndex = UnityEngine.Random.Range(0, _sounds.Length);
        if (nextSoundIndex == inExclude) {
            //Increment nextSoundIndex to not include current sound index, wrap around if necessary
            nextSoundIndex = (nextSoundIndex + 1) % _sounds.Length;
        }
        return nextSoundIndex;
    }

    public void Destroy() {
        Stop();
    }
}
