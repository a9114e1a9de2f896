// Sound and music; sound groups play by name, the music follows the game's triggers, the on/off flags hold.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots the game in its constructor, and Dispose puts back the sound and music flags and
/// stops the music. Sounds are seen through the AudioSource components on AudioClass's private
/// _audioObj and their clip names. Music is seen through the private _tracks dictionary, indexed by
/// track number. The local Frames runs engine frames and advances audio time with them, so music
/// fades move.
/// </summary>
public class AudioTests : IDisposable
{
	/// <summary>
	/// Field initialisers run before the constructor body, so these are the flags from before this
	/// test's boot.
	/// </summary>
	private readonly bool _soundOn = AudioClass.SoundOn, _musicOn = AudioClass.MusicOn;

	public AudioTests()
	{
		TestGame.Boot();
	}

	public void Dispose()
	{
		AudioClass.SoundOn = _soundOn;
		AudioClass.MusicOn = _musicOn;
		AudioClass.MusicStop();
	}

	[Fact]
	public void SoundGroupsPlayByNameAndTheMusicSwitchesWithTheGame()
	{
		AudioClass.SoundOn = true;
		List<string> before = Playing();
		AudioClass.PlayAudioGroup( AudioClass.BUTTON_AUDIO_GROUP );
		AudioClass.Play( "Zen_UI_NewEgg" );
		List<string> playing = Playing();
		// Drops every name that was already playing, even one started again, so only the two new
		// sounds remain.
		playing.RemoveAll( before.Contains );
		Assert.Equal( 2, playing.Count );
		Assert.Contains( "Zen_UI_NewEgg", playing );
		// The button group plays one of GameClass.ButtonSounds, and which one isn't fixed. So the
		// test takes whichever new name isn't the new-egg clip.
		Assert.Contains( playing.Find( name => name != "Zen_UI_NewEgg" ), GameClass.ButtonSounds );
		Engine.Frames( 31 );
		Assert.DoesNotContain( "Zen_UI_NewEgg", Playing() );

		// The pond's music comes in, then the dragon realm's results cross-fade to the menu's.
		AudioClass.MusicOn = true;
		AudioClass.MusicPlay( AudioClass.GAME_START );
		// With the 33 ms frames the debug overlay reports, 15 frames are about 0.5 s and 31 about
		// 1 s. So the pond track is checked mid fade-in, then at full volume.
		Frames( 15 );
		Assert.True( Track( AudioClass.TRACK_POND ).IsPlaying );
		Assert.InRange( Track( AudioClass.TRACK_POND ).Volume, 0.3f, 0.7f );
		Frames( 16 );
		Assert.Equal( 1f, Track( AudioClass.TRACK_POND ).Volume );
		AudioClass.MusicPlay( AudioClass.DRAGON_REALM_END );
		Frames( 31 );
		Assert.True( Track( AudioClass.TRACK_MENU ).IsPlaying );
		Assert.Equal( 1f, Track( AudioClass.TRACK_MENU ).Volume );
		Assert.False( Track( AudioClass.TRACK_POND ).IsPlaying );
		Assert.Empty( Engine.Exceptions );
	}

	[Fact]
	public void OffFlagsHoldTheSoundAndMusicAndMusicOnResumesTheLastMusic()
	{
		// Counts what plays now, since sounds left from earlier may still run.
		int playing = Playing().Count;
		AudioClass.SoundOn = false;
		AudioClass.PlayAudioGroup( AudioClass.BUTTON_AUDIO_GROUP );
		AudioClass.Play( "Zen_UI_NewEgg" );
		AudioClass.SoundOn = true;
		// An unknown group name plays nothing and raises nothing.
		AudioClass.PlayAudioGroup( "no such group" );
		Assert.Equal( playing, Playing().Count );

		AudioClass.MusicOn = true;
		AudioClass.MusicPlay( AudioClass.WOOING_START );
		AudioClass.MusicOn = false;
		Frames( 31 );
		Assert.False( Track( AudioClass.TRACK_WOO_ ).IsPlaying );
		// Music asked for while music is off isn't heard but is remembered. Turning music on
		// starts this last request's menu track, not the earlier wooing one.
		AudioClass.MusicPlay( AudioClass.POND_PAUSE );
		AudioClass.MusicOn = true;
		Frames( 31 );
		Assert.True( Track( AudioClass.TRACK_MENU ).IsPlaying );
		Assert.False( Track( AudioClass.TRACK_WOO_ ).IsPlaying );
	}

	// Frames as GameController runs them: the engine's, with the audio advanced.
	private static void Frames( int inCount )
	{
		for( int i = 0; i < inCount; ++i )
		{
			Engine.Frame();
			// Audio time moves by the same step that the engine frame just set.
			AudioClass.AdvanceTime( Time.deltaTime );
		}
	}

	private static TrackClass Track( int inIndex )
	{
		// The dictionary indexer throws KeyNotFoundException if no track holds this index yet.
		return ( (Dictionary<int, TrackClass>)typeof( AudioClass ).GetField( "_tracks", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null ) )[inIndex];
	}

	// The clips that the sound channels play now.
	private static List<string> Playing()
	{
		List<string> names = new List<string>();
		GameObject pool = (GameObject)typeof( AudioClass ).GetField( "_audioObj", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
		// If the pool object doesn't exist or was destroyed, Unity's bool test fails and no names
		// are returned.
		foreach( AudioSource source in pool ? pool.GetComponents<AudioSource>() : new AudioSource[0] )
			if( source.isPlaying )
				names.Add( source.clip.name );
		return names;
	}
}
