using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using lib.utils;

public static class AudioClass 
{
	private static HandleErrorDelegate				_handleErrorFunction;

	// Sound triggers
	public const int 								GAME_START							= 0;
	public const int 								GAME_PAUSE							= 1;
	public const int 								GAME_RESUME							= 2;
	public const int 								POND_PAUSE							= 3;
	public const int 								POND_RESUME							= 4;
	public const int 								FIRST_GAME_START					= 5;
	public const int 								MATING_START						= 6;
	public const int 								MATING_END							= 7;
	public const int 								WOOING_START						= 8;
	public const int 								WOOING_END							= 9;
	public const int 								HATCH_START							= 10;
	public const int 								HATCH_END							= 11;
	public const int 								ASCEND_START						= 12;
	public const int 								ASCEND_END							= 13;
	public const int 								DRAGON_REALM_START					= 14;
	public const int 								DRAGON_REALM_END					= 15;

	private static bool 							_musicOn 							= false;
	private static bool								_soundOn 							= false;

	/// <summary>
	/// Indexed by the trigger constants, so its order must match GAME_START..DRAGON_REALM_END.
	/// </summary>
	private static	string[] 						TriggerNames						= { "GAME_START", "GAME_PAUSE", "GAME_RESUME", "POND_PAUSE", "POND_RESUME", "FIRST_GAME_START", "MATING_START", "MATING_END", "WOOING_START", "WOOING_END", "HATCH_START", "HATCH_END", "ASCEND_START", "ASCEND_END", "DRAGON_REALM_START", "DRAGON_REALM_END" };

	public const int 								INFINITE_LOOP						= int.MaxValue;
	/// <summary>
	/// Passed as inFromMilliseconds to Play to keep a sound going if it is already playing.
	/// </summary>
	public const int 								START_OR_CONTINUE					= -1;

	public const string 							DRAGON_REALM						= "Dragon_Realm";

	public const int								MUSIC_NONE							= 0;
	public const int								MUSIC_MENU							= 1;
	public const int								MUSIC_POND							= 2;
	public const int								MUSIC_WOO_							= 3;
	public const int								MUSIC_START							= 4;

	/// <summary>
	/// 0.75 s per beat is 750 ms, and 256 beats make a 192 s loop. The 24 s sync cycle in
	/// AdvanceTimeCall is 32 of these beats.
	/// </summary>
	public const float								SECONDS_PER_BEAT					= 0.75f;
	public const float								MILLISECONDS_PER_BEAT				= SECONDS_PER_BEAT * 1000; // 750;
	public const float								BEATS_PER_LOOP						= 256;
	public const float								SECONDS_PER_LOOP					= SECONDS_PER_BEAT * BEATS_PER_LOOP;
	
	public const float								CROSS_TRACK_FADE_SECONDS			= 1;
	/// <summary>
	/// A quarter beat, i.e. 0.1875 s.
	/// </summary>
	public const float								IN_TRACK_FADE_SECONDS				= SECONDS_PER_BEAT / 4;
	
	/// <summary>
	/// Track indices run 0..NUM_TRACKS-1, which the stop and update loops rely on. TRACK_NONE means
	/// no track.
	/// </summary>
	public const int 								TRACK_MENU							= 0;				
	public const int 								TRACK_POND							= 1;				
	public const int 								TRACK_WOO_							= 2;				
	public const int 								NUM_TRACKS							= 3;				
	public const int 								TRACK_NONE							= -1;				
	public static string[]							TrackNames							= { "ThemeMain", "ThemeWoo", "ThemeMenu" };

	// Track indexes. As far as possible all sound playback should be handled through these.
	private static int 								_trackIndex							= TRACK_NONE;
	private static int 								_targetTrackIndex					= TRACK_NONE;
	private static int								_lastMusicState						= MUSIC_NONE;
	private static int 								_lastPondMusicState 				= MUSIC_NONE;
	private static int								_musicState 						= MUSIC_NONE;// Can't be requested but is the sum of lots of stuff
	/// <summary>
	/// Indexed by the MUSIC_ constants 0..4.
	/// </summary>
	private static string[]							MusicStateNames						= { "NONE", "MENU", "POND", "WOO", "START" };
	/// <summary>
	/// int.MinValue means the shared music clock has not been started.
	/// </summary>
	private static int 								_masterStartTime					= int.MinValue;

	public const string 							BUTTON_AUDIO_GROUP					= "button";
	public const string 							ALERT_AUDIO_GROUP					= "alert";
	public const string 							TOGGLE_AUDIO_GROUP					= "toggle";

	/// <summary>
	/// Size of each batch created by MakeSoundChannelsPool.
	/// </summary>
	public const int 								MAX_SOUND_CHANNELS					= 20;

	// Containers
	static Dictionary<string, AudioClip>			_audioClips							= new Dictionary<string, AudioClip>();
	static Dictionary<string, SoundClass>			_snd								= new Dictionary<string, SoundClass>();
	static Dictionary<int, TrackClass>				_tracks								= new Dictionary<int, TrackClass>();
	static List<SoundChannel>						_soundChannels 						= new List<SoundChannel>();
	static GameObject 								_audioObj;
	static Dictionary<string, string[]>				_audioGroups						= new Dictionary<string, string[]>();



	/// <summary>
	/// Initialises the audio.
	/// </summary>
	/// <param name="inHandleError">In handle error.</param>
	public static void InitialiseAudio(HandleErrorDelegate inHandleError)
	{
		// Must be set first, because later steps report missing sounds through it.
		_handleErrorFunction				= inHandleError;

		// Load the audio using the resources.load function
		LoadAllSoundClips();

		// Add all tracks
		AddAllTracks();

		// Add all audio groups
		SetAudioGroup(BUTTON_AUDIO_GROUP, GameClass.ButtonSounds);
		SetAudioGroup(ALERT_AUDIO_GROUP, new string[] { "buttonDown" });
		SetAudioGroup(TOGGLE_AUDIO_GROUP, new string[] { "buttonUp" });
	}



	/// <summary>
	/// Fades the specified sound out over the specified duration
	/// </summary>
	/// <param name="soundName">Sound name.</param>
	/// <param name="fadeDuration">Fade duration in seconds.</param>
	public static void FadeOut(string inSoundName, float inFadeDuration)
	{
		CoroutineUtility.StartCoroutineImmediate(FadeCoroutine(inSoundName, 0, inFadeDuration));
	}



	/// <summary>
	/// Fades the specified sound in over the specified duration
	/// </summary>
	/// <param name="inSoundName">The sound name.</param>
	/// <param name="inFadeDuration">The fade duration in seconds.</param>
	/// <param name="inLoopTimes">The number of times to loop the sound.</param>
	/// <param name="inIsMusic">Sound is music or not.</param>
	public static void FadeIn(string inSoundName, float inFadeDuration, int inLoopTimes, bool inIsMusic)
	{
		// Music is gated by MusicOn and other sounds by SoundOn. The sound starts at volume 0 and
		// the coroutine raises it to 1.
		if ((inIsMusic && MusicOn) || (!inIsMusic && SoundOn))
		{
			Play(inSoundName, 0f, inLoopTimes, 0, inIsMusic);
			CoroutineUtility.StartCoroutineImmediate(FadeCoroutine(inSoundName, 1, inFadeDuration));
		}
	}



	/// <summary>
	/// Coroutine for fading in and out - Fade - don't pass in -ve inTargetVolumes
	/// </summary>
	/// <param name="inSoundName">In sound name.</param>
	/// <param name="inTargetVolume">In target volume.</param>
	/// <param name="inFadeDuration">In fade duration.</param>
	private static IEnumerator FadeCoroutine(string inSoundName, float inTargetVolume, float inFadeDuration)
	{
		SoundClass soundToFade 			= GetSound(inSoundName);
		float startVolume		 		= soundToFade.Volume;
		float startTime 				= Time.time;

		while (soundToFade.Volume != inTargetVolume)
		{
			// Lerp clamps its factor to 1, so once inFadeDuration has passed the target is set
			// exactly. The loop then ends, provided Volume reads back what was set. inFadeDuration
			// must be positive. Example: fading from 1 to 0 over 2 s gives 0.75 after 0.5 s.
			soundToFade.Volume 			= Mathf.Lerp(startVolume, inTargetVolume, (Time.time - startTime) / inFadeDuration);
			yield return null;
		}
	}


	
	/// <summary>
	/// Play the given sound.
	/// </summary>
	/// <param name="inSoundName">The sound name to play.</param>
	/// <param name="inFromMilliseconds">The start time of the sound clip.</param>
	/// <param name="inLoopTimes">How many times should we loop the sound.</param>
	/// <param name="inInitialVolume">The volume of the sound.</param>
	/// <param name="inMusic">Whether the sound is music or not.</param>
	public static void Play(string inSoundName, float inFromMilliseconds=0, int inLoopTimes=0, float inInitialVolume=1, bool inMusic=false)
	{
		// Non-music is rejected before any work. Music is checked only after GetSound, so its
		// SoundClass is still created when music is off.
		if (!inMusic && !_soundOn)
		{
			return;
		}

		// Make the pool on first attemp if required!
		if (_audioObj == null)
		{
			MakeSoundChannelsPool();
		}

		// Get the sound we want to play - auto loads them if not already stored in the soundDictionary container
		SoundClass snd									= GetSound (inSoundName);

		if (inMusic && !_musicOn)
		{
			return;
		}

		// Play from where track has got so far
		if (inFromMilliseconds == START_OR_CONTINUE)
		{
			// START_OR_CONTINUE leaves a sound that already has channels playing and only updates
			// its volume. Otherwise the sound starts from 0.
			if (snd.HasChannels())
			{
				if (snd.Volume != inInitialVolume)
				{
					snd.Volume = inInitialVolume;
				}
				return;
			}
			else
			{
				inFromMilliseconds = 0;
			}
		}
		
		// Ask our SoundClass to play it
		snd.Play(inFromMilliseconds, inLoopTimes, inInitialVolume, inMusic);
	}



	/// <summary>
	/// Adds all tracks. Use this providing all sounds are loaded.
	/// </summary>
	static private void AddAllTracks()
	{
		AddTrack(TRACK_MENU);
		AddTrack(TRACK_POND);
		AddTrack(TRACK_WOO_);
	}



	/// <summary>
	/// Adds the name track based on an index and loads all the required sounds.
	/// Use this to load just the tracks you intend to use as required.
	/// </summary>
	/// <returns>The track.</returns>
	/// <param name="inTrackIndex">In track index.</param>
	static private TrackClass AddTrack(int inTrackIndex)
	{
		TrackClass										track							= null;

		string[] soundArray = null;
		switch(inTrackIndex)
		{
			case TRACK_MENU:
				soundArray								= new string[]	{	"Menu24_01", "Menu24_02" };
				break;
			case TRACK_POND:
				soundArray								= new string[]	{	"Theme24_01", "Theme24_02", "Theme24_03",
																			"Theme24_04", "Theme24_05", "Theme24_06",
																			"Theme24_07", "Theme24_08", "Theme24_09",
																			"Theme24_10" 																};
				break;
			case TRACK_WOO_:
				soundArray								= new string[]	{	"Wooing24_01", "Wooing24_02", "Wooing24_03"					};
				break;
		}

		// Dictionary.Add throws if the index already exists, so each index may be added only once.
		// GetTrack checks before adding.
		if (soundArray != null)
		{
			// Get (load if not already loaded) the sounds
			List<SoundClass> 								soundList						= new List<SoundClass>();
			// Segments are added last-first, e.g. Menu24_02 then Menu24_01.
			for (int i=soundArray.Length-1; i>=0; --i)
			{
				soundList.Add(GetSound(soundArray[i]));
			}

			// Create a new track
			track											= new TrackClass(inTrackIndex, soundList.ToArray()); // convert to array
			
			// Add the new track to our track container
			_tracks.Add(inTrackIndex, track);
		}

		return 											track;
	}



	/// <summary>
	/// Gets the track by index.
	/// </summary>
	/// <returns>The track.</returns>
	/// <param name="inTrackIndex">In track index.</param>
	private static TrackClass GetTrack(int inTrackIndex)
	{
		TrackClass										track;

		// Make a new one if required
		if (_tracks.ContainsKey(inTrackIndex))
		{
			track										= _tracks[inTrackIndex];
		}
		else
		{
			// An index with no sound list, such as TRACK_NONE, returns null and is not stored, so
			// it is checked again on each call.
			track										= AddTrack(inTrackIndex);
		}

		// We're done
		return 											track;		
	}



	/// <summary>
	/// This changes the target state only. Playback and crossfading happen in AdvanceTimeCall on
	/// later frames.
	/// </summary>
	public static void MusicPlay(int inTrigger)
	{
		// Make the pool on first attemp if required!
		if (_audioObj == null)
		{
			MakeSoundChannelsPool();
		}

		// Get current state
		int										oldState							= _musicState;

		// Update current state - The title state is the start if we have not played the Title Sequence.
		UpdateMusicState(inTrigger);

		// Set only once, on the first trigger that leaves MUSIC_NONE, and AdvanceTimeCall does
		// nothing until then. Example: a call at Time.time 10 s gives 10990.
		if (_masterStartTime == int.MinValue && _musicState != AudioClass.MUSIC_NONE)
		{
			// Create a master start time: time in ms within 24 second cycle converted to seconds. We don't do .FloorToInt because we're reducing the number down to a very acceptable value but also
			// because we plan to add an extra time to it later - but don't worry because we will compensate according to when it actually plays
			_masterStartTime = GetTimeInMilliseconds() + 990;
		}

		// Stop all tracks
		if (inTrigger == AudioClass.GAME_RESUME)
		{
			// GAME_RESUME stops every track and clears _trackIndex, so the next frames fade the
			// target in from silence.
			for (int i=0; i<NUM_TRACKS; i++)
			{
				TrackClass							track							= GetTrack(i);

				if (track != null)
				{
					track.Stop();
				}
			}
			_trackIndex									= TRACK_NONE;

		}

		// inTrigger must be 0..15 and _musicState must be 0..4, since both index name arrays.
		Common.OutputAppendText(GetTimeInMilliseconds() + " Music State from: " + MusicStateNames[oldState] + " to " + MusicStateNames[_musicState] + " based on trigger " + TriggerNames[inTrigger], 16);
	}



	/// <summary>
	/// Updates the music state based on the trigger.
	/// </summary>
	/// <param name="inTrigger">In trigger.</param>
	private static void UpdateMusicState(int inTrigger)
	{
		// While in MUSIC_START, every trigger except HATCH_END keeps START, including pauses.
		if (_musicState == AudioClass.MUSIC_START)
		{
			if (inTrigger == AudioClass.HATCH_END)
			{
				int										mState							= AudioClass.MUSIC_POND;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
			else
			{
				int										mState							= AudioClass.MUSIC_START;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}

		}
		else
		{
			switch(inTrigger)
			{
			// The remaining triggers set the current, last and pond states together, discarding
			// any pause history.
			case AudioClass.GAME_START:
			{
				int											mState							= AudioClass.MUSIC_POND;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			// Pausing changes only the current state, so GAME_RESUME can restore _lastMusicState.
			case AudioClass.GAME_PAUSE:
				_musicState								= AudioClass.MUSIC_NONE;
				break;
			case AudioClass.GAME_RESUME:
				_musicState								= _lastMusicState;
				break;
			// Menu becomes both the current and the last state, but _lastPondMusicState is kept
			// for POND_RESUME.
			case AudioClass.POND_PAUSE:
				_lastMusicState															=
				_musicState																= AudioClass.MUSIC_MENU;
				break;
			case AudioClass.POND_RESUME:
				_lastMusicState															=
				_musicState																= _lastPondMusicState;
				break;
			case AudioClass.FIRST_GAME_START:
			{
				int											mState							= AudioClass.MUSIC_START;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.MATING_START:
			{
				int											mState							= AudioClass.MUSIC_NONE;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.MATING_END:
			{
				int											mState							= AudioClass.MUSIC_POND;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.WOOING_START:
			{
				int											mState							= AudioClass.MUSIC_WOO_;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.WOOING_END:
			{
				int											mState							= AudioClass.MUSIC_POND;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.HATCH_START:
			{
				int											mState							= AudioClass.MUSIC_NONE;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.HATCH_END:
			{
				int											mState							= AudioClass.MUSIC_POND;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.ASCEND_START:
			{
				int											mState							= AudioClass.MUSIC_NONE;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.ASCEND_END:
			{
				int											mState							= AudioClass.MUSIC_MENU;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.DRAGON_REALM_START:
			{
				int											mState							= AudioClass.MUSIC_NONE;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			case AudioClass.DRAGON_REALM_END:
			{
				int											mState							= AudioClass.MUSIC_MENU;
				_musicState																= 
				_lastMusicState															=
				_lastPondMusicState														= mState;
			}
				break;
			}
		}


		// Set the target track index - we only fade towards the target track index
		if (_musicState == AudioClass.MUSIC_POND || _musicState == AudioClass.MUSIC_START)
		{
			// MUSIC_START plays the pond track as well.
			_targetTrackIndex 							= AudioClass.TRACK_POND;
		}
		else if (_musicState == AudioClass.MUSIC_MENU)
		{
			_targetTrackIndex 							= AudioClass.TRACK_MENU;
		}
		else if (_musicState == AudioClass.MUSIC_WOO_)
		{
			_targetTrackIndex 							= AudioClass.TRACK_WOO_;
		}
		else
		{
			_targetTrackIndex 							= AudioClass.TRACK_NONE;
		}
	}	
	
	

	/// <summary>
	/// Used to advance the audio system one frame's worth.
	/// </summary>
	/// <param name="time">Time.</param>
	public static void AdvanceTime(float time)
	{
		// Outside release mode, exceptions propagate. In release mode they are reported and
		// swallowed so one bad frame does not break the caller.
		if (!DeviceDetailsClass.Obj.InReleaseMode)
		{
			AdvanceTimeCall(time);
		}
		else
		{
			try
			{
				AdvanceTimeCall(time);
			}
			catch (Exception exception)
			{
				_handleErrorFunction.Invoke(
					"[catch AudioClass::AdvanceTime] Error " + exception.GetType() +
					", " + exception.Message +
					", " + exception.StackTrace, true
				);
			}
		}
	}

	/// <summary>
	/// startMs is the position within a 24 s cycle (32 beats of 750 ms), offset by 1000 ms. C# %
	/// keeps the sign of the dividend, so just after MusicPlay sets the master time 990 ms ahead,
	/// elapsed time is -990 and startMs is 10. It climbs to 1000 when the master time is reached
	/// and runs 1000..24999 after that.
	/// </summary>
	private static void AdvanceTimeCall(float time)
	{
		// Tracks are slaves of the master - control from here
		if (_musicOn && _masterStartTime != int.MinValue)
		{
			// The start time for this cycle - within a 24 second cycle
			int startMs = 1000 + (GetTimeInMilliseconds() - _masterStartTime) % 24000;

			// Deal with fading tracks - little bit messy because we are only using three tracks
			if (_trackIndex != _targetTrackIndex)
			{

				// Get the mix amount based on track fading from - whichever track that is
				float mix = 0;
				// mix is crossfade progress from 0 to 1. It comes from how far the current track
				// has faded out, or from the target's volume when no track is current.
				if (_trackIndex != TRACK_NONE)
				{
					TrackClass							currentTrack					= GetTrack(_trackIndex);
					if (currentTrack != null)
					{
						mix							= 1 - currentTrack.Volume;
					}
				}

				// Or if in menu there is no current track to speak of
				else 
				{
					TrackClass							targetTrack						= GetTrack(_targetTrackIndex);
					if (targetTrack != null)
					{
						mix							= targetTrack.Volume;
					}
				}


				// We need to check if the track we're fading to is synched and play it if not
				if (_targetTrackIndex != TRACK_NONE)
				{
					TrackClass							track							= GetTrack(_targetTrackIndex);
					// A silent target is synchronized to startMs so it enters at the same point in
					// the cycle as the other tracks.
					if (!track.IsPlaying)
					{
						track.Synchronize(startMs);
					}
				}

				// Set the mix amounts of all tracks, fading out poorer mixes
				float fadeAmount						= time / AudioClass.CROSS_TRACK_FADE_SECONDS;
				mix										+= fadeAmount;
				// Once mix reaches 1, the target goes to full volume, every other track is
				// stopped, and the switch is recorded. If the target is TRACK_NONE, all tracks
				// stop.
				for (int i=0; i<NUM_TRACKS; i++)
				{

					TrackClass							track						= GetTrack(i);
					if (track != null)
					{
						// We fade out the current track
						if (mix >= 1)
						{
							// We fade in the other track, currently audible or not, so it'll come in over the last if need be
							if (i == _targetTrackIndex)
							{
								track.Volume			= 1;
							}

							// Or kill the other tracks we don't want to start playing but which might have started at the start of this call
							else
							{
								track.Stop();
							}


							// Switch track index over ready for the next time
							_trackIndex					= _targetTrackIndex;
						}
						else 
						{
							// We fade in the track we're interested in
							if (i == _targetTrackIndex)
							{
								track.Volume			= mix;
							}


							// Or fade out tracks that may have been mixing or playing alone
							else
							{
								// Each non-target track loses the same amount per frame that the
								// target gains.
								track.Volume			-= fadeAmount;
							}
						}
					}
				}
			}

			// Update synchronisation
			for (int i=0; i<NUM_TRACKS; i++)
			{
				// Every track is updated every frame, audible or not, to keep them aligned to
				// startMs.
				TrackClass									track							= GetTrack(i);
				if (track != null)
				{
					track.FrameUpdate(startMs);
				}
			}

		}
	}

	public static void StopSound(string inSoundName)
	{
		// GetSound never returns null, so an unknown name creates and caches a SoundClass and may
		// report a missing clip.
		SoundClass sndClass								= GetSound(inSoundName);
		if (sndClass != null)
		{
			sndClass.Stop();
		}
	}



	private static void LoadAllSoundClips()
	{
		// Preloads everything under Resources/Audio. When names repeat, the clip nearest the end
		// of the array is kept.
		AudioClip[] audioClips							= Resources.LoadAll<AudioClip>("Audio/");
		for (int i=audioClips.Length-1; i>=0; --i)
		{
			AudioClip audioClip							= audioClips[i];
			if (!_audioClips.ContainsKey(audioClip.name))
			{
				_audioClips.Add(audioClip.name, audioClip);
			}
		}
	}



	/// <summary>
	/// Loads the sound clip using the Resource.Load function
	/// </summary>
	/// <param name="inSoundName">The sound name to load.</param>
	private static AudioClip LoadSoundClip(string inSoundName)
	{
		AudioClip newClip 								= (Resources.Load("Audio/" + inSoundName) as AudioClip);

		if (newClip == null)
		{
			// A missing clip is reported and not cached, so each later lookup of that name tries
			// to load it again.
			_handleErrorFunction.Invoke("MISSING SOUND: " + inSoundName, true);
		}
		else
		{
			_audioClips.Add(inSoundName, newClip);
		}

		return 											newClip;
	}



	/// <summary>
	/// Makes 20 SoundChannel objects to use when playing sounds.
	/// </summary>
	private static void MakeSoundChannelsPool()
	{
		if (_audioObj == null)
		{
			_audioObj 									= new GameObject();
			_audioObj.name 								= "SoundChannelsPool";
		}

		// Every call adds another MAX_SOUND_CHANNELS channels. Callers only call it while
		// _audioObj is null.
		for (int i=0; i<MAX_SOUND_CHANNELS; i++)
		{
			_soundChannels.Add(SoundChannel.MakeSoundChannel(_audioObj));
		}
	}



	/// <summary>
	/// Gets the audio clip from the public container _audioClips. This container stores all of the audio clips in the game.
	/// </summary>
	/// <returns>The audio clip.</returns>
	/// <param name="inSoundName">The sound name to search for.</param>
	private static AudioClip GetSoundClip(string inSoundName)
	{
		AudioClip result = null;

		if (!_audioClips.ContainsKey(inSoundName))
		{
			result=LoadSoundClip(inSoundName);
		} else {
			result = _audioClips[inSoundName];
		}

		return result;
	}



	/// <summary>
	/// Gets the sound reference from the dictionary by name only - otherwise makes it if doesn't exist
	/// </summary>
	/// <returns>The sound.</returns>
	/// <param name="inSoundName">In sound name.</param>
	private static SoundClass GetSound(string inSoundName)
	{
		// A missing or null entry is replaced with a fresh SoundClass.
		SoundClass								result;

		// search for our sound - make it if doesn't exist		
		if (_snd.ContainsKey(inSoundName) && _snd[inSoundName] != null)
		{
			result = _snd[inSoundName];
		}
		else
		{
			// Names containing a track segment prefix, and DRAGON_REALM, are created as absolute
			// loops. The match is a substring test.
			bool									inAbsoLoop					= (inSoundName.Contains("Menu24") ||
																				   inSoundName.Contains("Theme24") ||
																				   inSoundName.Contains("Wooing24") ||
																				   inSoundName == DRAGON_REALM);
			result 									= new SoundClass(GetSoundClip (inSoundName), inAbsoLoop);

			// Store it
			_snd[inSoundName]						= result;
		}

		return result;
	}



	/// <summary>
	/// Gets a sound channel which is not currently playing.
	/// </summary>
	/// <returns>The sound channel.</returns>
	public static SoundChannel GetSoundChannel()
	{
		// Make the pool on first attemp if required!
		if (_audioObj == null)
		{
			MakeSoundChannelsPool();
		}

		// We can have a maximum of 20 sound channels so we loop through our container of sound channels to determine which are not in use and return that one to be used
		SoundChannel result		= null;
		// A channel that is not active and enabled counts as free. The result is null when every
		// channel is busy.
		for (int i=_soundChannels.Count-1; i>=0; i--)
		{
			SoundChannel soundChannel				= _soundChannels[i];
			if (soundChannel != null)
			{
				if (!soundChannel.isActiveAndEnabled)
				{
					result = soundChannel;
					break;
				}
			}
			else
			{
				// Unity compares destroyed objects equal to null, so destroyed channels are also
				// reported here.
				_handleErrorFunction.Invoke("[AudioClass::GetSoundChannel] soundChannel was null. Num sound channels: "+_soundChannels.Count, true);
			}
		}
		
		return result;
	}


	// References
	public static bool MusicOn
	{
		get									{ return _musicOn; }
		// Turning music off only stops the tracks. _musicState is kept, and AdvanceTimeCall stays
		// idle while music is off. Turning it on replays GAME_RESUME, which restores
		// _lastMusicState and restarts the crossfade. Setting the current value does nothing.
		set
		{
			// Audio from on to off
			if (_musicOn && !value)
			{
				_musicOn						= value;
				MusicStop();
			}

			// Audio from off to on
			if (!_musicOn && value)
			{
				_musicOn						= value;
				MusicPlay(AudioClass.GAME_RESUME);
			}
		}
	}

	public static void MusicStop()
	{
		for (int i=0; i<NUM_TRACKS; i++)
		{
			TrackClass							track								= GetTrack(i);
			if (track != null)
			{
				track.Stop();
			}
		}
		
		Common.OutputAppendText(GetTimeInMilliseconds() + " Music stopped", 16);
	}



	public static bool SoundOn
	{
		get									{ return _soundOn; }
		// This only gates new non-music Play calls. Sounds already playing are not stopped.
		set									{ _soundOn = value;													}
	}

	public static void SetAudioGroup(string inAudioGroupName, string[] inAudioGroupSounds)
	{
		// Replaces any existing group of that name.
		_audioGroups[inAudioGroupName] = inAudioGroupSounds;
	}

	public static void PlayAudioGroup(string inAudioGroupName)
	{
		if (_audioGroups.ContainsKey(inAudioGroupName))
		{
			string[] sounds = _audioGroups[inAudioGroupName];
			// Random.Range with ints excludes the maximum, giving 0..Length-1, so a group must not
			// be empty. Unknown group names are ignored.
			int i = UnityEngine.Random.Range(0, sounds.Length);
			string toPlay = sounds[i];

			Play(toPlay);
		}
	}

	
	/// <summary>
	/// Gets the current time in milliseconds.
	/// </summary>
	/// <returns>The current time in ms.</returns>
	public static int GetTimeInMilliseconds()
	{
		// Uses scaled game time, floored: 12.3456 s gives 12345. The int overflows after about
		// 24.8 days.
		return Mathf.FloorToInt(Time.time * 1000);
	}
}
