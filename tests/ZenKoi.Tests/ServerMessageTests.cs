/*
 * Runs the game's server traffic from tests, using the game held in GameClass.Obj and the server
 * in TestGame.Server. The first class only boots the game, so queued messages move only on frames
 * where its helpers call FrameUpdate themselves. It checks message order and sequence ids, the CDN
 * disk cache against the hash table, and URL-encoded variables. The second class joins the "Played
 * game" collection, stops and restarts the server partway through, and restarts it in a finally so
 * later tests find it up. Both poll frame by frame with a short sleep, so real-time replies can
 * arrive within the frame budget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using lib.utils;
using SimpleJSON;
using UnityEngine;
using Xunit;

// Server messages: requests go through ServerInterfaceClass's queue to the game server stand-in and their
// answers come back to their handlers; server files come from the CDN through WWWCacheLoader's disk cache.
public class ServerMessageTests
{
	private static ServerInterfaceClass Php { get { return GameClass.Obj.ServerPhp; } }

	// Runs frames until the condition holds, giving each 3 ms of real time: the game's time-outs count frames, the server's answers real time.
	private static bool Wait( Func<bool> inCondition, int inMaxFrames = 3000 )
	{
		// The sleep is 2 ms per frame, so the default 3000 frames add up to at least 6 s of sleep
		// before the wait gives up.
		return TestGame.RunUntil( () => { Thread.Sleep( 2 ); return inCondition(); }, inMaxFrames );
	}

	// No GameController runs here, so each frame calls ServerPhp.FrameUpdate as GameController.Update -> GameClass.FrameUpdate would.
	private static bool Deliver( Func<bool> inCondition, int inMaxFrames = 3000 )
	{
		// FrameUpdate runs before the condition on each frame, so an answer delivered on that
		// frame is counted by the same check.
		return Wait( () => { Php.FrameUpdate(); return inCondition(); }, inMaxFrames );
	}

	[Fact]
	public void StartDataTickAndRefusedPurchaseComeBackInOrderWithTheirSequenceIds()
	{
		TestGame.Boot();
		// Boot may already have queued GetGameStartData; asking again only when it is absent keeps
		// a single start message for the handler to hook.
		if( !Php.DoesServerMessageQueueContainGetGameStartData() )
			GameClass.Obj.GetGameStartData();
		ServerMessageQueueClass queue = (ServerMessageQueueClass)Program.Field( Php, "_outgoingMessageQueue" );
		QueuedServerMessageClass start = queue.Messages.Find( m => m.CorePhpName == "GetGameStartData" );
		List<ServerResponseEventArgs> answers = new List<ServerResponseEventArgs>();
		start.ServerResponseForQueuedMessage += ( o, e ) => answers.Add( e );

		// Before the pond exists only GetGameStartData goes; the others wait in the queue.
		QueuedServerMessageClass tick = Php.CommunicationsTick( "[]", ServerInterfaceClass.DeliveryType.Normal );
		QueuedServerMessageClass purchase = Php.ProcessInAppPurchase( "TestInAppPurchase", "{\"transactionId\":\"T-1\"}" );
		tick.ServerResponseForQueuedMessage += ( o, e ) => answers.Add( e );
		purchase.ServerResponseForQueuedMessage += ( o, e ) => answers.Add( e );
		// Only the start data is expected here, because the tick and the purchase stay queued
		// until the pond exists.
		Assert.True( Deliver( () => answers.Count == 1 ) );
		URLVariables startData = answers[0].data;
		Assert.Contains( startData.getSingleValue( "result" ), new[] { "ok", "ok_newUser" } );
		Assert.Equal( TestGame.Server.Player.Pearls.ToString(), startData.getSingleValue( "pc" ) );
		Assert.Equal( TestGame.Server.Player.CurrentFishId.ToString(), startData.getSingleValue( "currentFishID" ) );
		Assert.Same( startData, Program.Field( GameClass.Obj.GameData, "_pendingData" ) ); // GameClass took the player's data
		// This 60-frame wait must time out, which shows the queue is held back rather than just
		// slow.
		Assert.False( Deliver( () => answers.Count > 1, 60 ) );
		Assert.True( Php.WaitingForGuaranteedMessageResponse );

		TestGame.Play();	// the host builds the main scene: the pond exists and the queue goes on
		// Wait is used here instead of Deliver because the played game now pumps ServerPhp each
		// frame itself.
		Assert.True( Wait( () => answers.Count == 3 ) );
		Assert.Equal( "ServerResponseCommunicationsTick", answers[1].type );
		Assert.Equal( "ok", answers[1].data.getSingleValue( "result" ) );
		// The server refuses the test receipt and echoes the transaction id back.
		Assert.Equal( "ok_invalidReceipt", answers[2].data.getSingleValue( "result" ) );
		Assert.Equal( "T-1", answers[2].data.getSingleValue( "transactionId" ) );
		Assert.Equal( "receiptNotVerified", answers[2].data.getSingleValue( "errorCode" ) );
		// Sequence ids follow queue order: if start is n, the tick is n+1 and the purchase, read
		// from its echoed answer, is n+2.
		Assert.Equal( start.ScriptVars.seq + 1, tick.ScriptVars.seq );
		Assert.Equal( start.ScriptVars.seq + 2, answers[2].data.seq );
		Assert.Empty( AlertManager.Alerts );
	}

	[Fact]
	public void CdnFilesAreCachedOnDiskAndCheckedAgainstTheVersionTable()
	{
		TestGame.Boot();
		string cached = Path.Combine( Application.persistentDataPath, "cache", "GemsData.json" );
		// File.Delete does not throw when the file is absent, so the first load here always
		// downloads.
		File.Delete( cached );
		List<WWWCacheLoader.FileLoadOutcome> outcomes = new List<WWWCacheLoader.FileLoadOutcome>();
		byte[] bytes = null;
		// A null byte array leaves the last bytes received in place for the later comparisons.
		WWWCacheLoader.LoadCompleteHandler done = ( name, b, outcome, message ) => { outcomes.Add( outcome ); bytes = b ?? bytes; };

		WWWCacheLoader.LoadFromCacheOrDownload( "GemsData.json", done, 1 );
		Assert.True( Wait( () => outcomes.Count == 1 ) );
		Assert.Equal( WWWCacheLoader.FileLoadOutcome.SUCCESS, outcomes[0] );
		Assert.Equal( bytes, File.ReadAllBytes( cached ) );
		// No wait is needed: a cache hit reports its outcome before the call returns, so
		// outcomes[1] already exists.
		WWWCacheLoader.LoadFromCacheOrDownload( "GemsData.json", done, 1 ); // from the cache: at once
		Assert.Equal( WWWCacheLoader.FileLoadOutcome.SUCCESS, outcomes[1] );

		// A damaged copy on disk is downloaded again.
		File.WriteAllText( cached, "damaged" );
		// The damaged text fails the check against the table, so the file is fetched again and
		// rewritten.
		WWWCacheLoader.LoadFromCacheOrDownload( "GemsData.json", done, 1 );
		Assert.True( Wait( () => outcomes.Count == 3 ) );
		Assert.Equal( WWWCacheLoader.FileLoadOutcome.SUCCESS, outcomes[2] );
		Assert.Equal( bytes, File.ReadAllBytes( cached ) );

		// A download whose bytes do not match the table's hash is refused; a file the server lacks fails.
		Dictionary<string, string> table = (Dictionary<string, string>)typeof( WWWCacheLoader ).GetField( "_hashes", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
		Dictionary<string, string> kept = new Dictionary<string, string>( table );
		try
		{
			WWWCacheLoader.ProcessCacheTableData( JSON.Parse( "{\"GemsData.json\":\"00112233445566778899aabbccddeeff\"}" ).AsObject );
			WWWCacheLoader.LoadFromCacheOrDownload( "GemsData.json", done, 1 );
			WWWCacheLoader.LoadFromCacheOrDownload( "NoSuchFile.json", done, 1 );
			// Both failures finish in any order, which is why the checks below use Contains and
			// not positions.
			Assert.True( Wait( () => outcomes.Count == 5 ) );
		}
		finally
		{
			table.Clear();
			foreach( KeyValuePair<string, string> pair in kept )
				table[pair.Key] = pair.Value;
		}
		Assert.Contains( WWWCacheLoader.FileLoadOutcome.ERROR_HASH_MISMATCH, outcomes );
		Assert.Contains( WWWCacheLoader.FileLoadOutcome.ERROR_DOWNLOAD_FAILED, outcomes );
		// The refused download leaves the good cached copy untouched.
		Assert.Equal( bytes, File.ReadAllBytes( cached ) );
	}

	[Fact]
	public void UrlVariablesRoundTripWithRepeatedNamesEscapesAndSequence()
	{
		URLVariables vars = new URLVariables( null );
		vars.AddField( "name", "Koi & Carp=1" );
		vars.AddField( "fid", "7" );
		vars.AddField( "fid", "8" );
		vars.seq = 42u;

		// ToString encodes the fields and the constructor parses them back, so the & and = inside
		// the value must survive escaping.
		URLVariables back = new URLVariables( vars.ToString() );
		Assert.Equal( "Koi & Carp=1", back.getSingleValue( "name" ) );
		Assert.Equal( new[] { "7", "8" }, back.getValues( "fid" ) );
		Assert.Equal( 42u, back.seq );
		Assert.Null( back.getSingleValue( "missing" ) );
		int value;
		Assert.False( back.tryGetSingleIntValue( "name", out value ) );
		// A plus sign decodes to a space, as in form encoding.
		Assert.True( new URLVariables( "a=1+2" ).getSingleValue( "a" ) == "1 2" );
	}
}

// A message the server misses waits in the played game's queue and goes again.
[Collection( "Played game" )]
public class ServerRetryTests
{
	public ServerRetryTests()
	{
		// xUnit builds a new instance for each test, so every test here starts from a played game.
		TestGame.Play();
	}

	private static ServerInterfaceClass Php { get { return GameClass.Obj.ServerPhp; } }
	private static ServerMessageQueueClass Queue { get { return (ServerMessageQueueClass)Program.Field( Php, "_outgoingMessageQueue" ); } }

	private static bool Wait( Func<bool> inCondition, int inMaxFrames = 3000 )
	{
		return TestGame.RunUntil( () => { Thread.Sleep( 2 ); return inCondition(); }, inMaxFrames );
	}

	[Fact]
	public void MessageTheServerMissesIsSentAgainEightSecondsLater()
	{
		bool serverDown = false;
		try
		{
			// The test waits for an empty queue and no pending retry, so the new tick is the first
			// message and older traffic cannot answer in its place.
			Assert.True( TestGame.RunUntil( () => Php.QueuedMessagesCount == 0 && Program.Field( Php, "_retrySendFirstMessageCoroutine" ) == null, 3000 ) );
			TestGame.Server.Stop();
			// The flag is set right after Stop so that a failing assert restarts the server in the
			// finally.
			serverDown = true;
			float sentAt = Time.unscaledTime;
			URLVariables answer = null;
			// Guaranteed delivery keeps the message queued after the send fails.
			QueuedServerMessageClass tick = Php.CommunicationsTick( "[]", ServerInterfaceClass.DeliveryType.Guaranteed );
			tick.ServerResponseForQueuedMessage += ( o, e ) => answer = e.data;
			Assert.True( Wait( () => Php.ServerIsOffline ) );
			Assert.False( Php.AwaitingQueuedMessageResponse );
			Assert.Contains( tick, Queue.Messages );

			// Restarting on the same port keeps the game's server URL valid.
			TestGame.Server.Start( new Uri( TestGame.Server.RootURL ).Port );
			serverDown = false;
			Assert.True( Wait( () => answer != null ) );
			// The resend comes no sooner than eight seconds after the first send.
			Assert.True( Time.unscaledTime >= sentAt + 8f );
			Assert.Equal( "ok", answer.getSingleValue( "result" ) );
			Assert.Equal( tick.ScriptVars.seq, answer.seq );
			Assert.NotNull( tick.ScriptVars.getSingleValue( "offline" ) ); // resent while offline: it says so
			// An answered message leaves the queue.
			Assert.DoesNotContain( tick, Queue.Messages );
		}
		finally
		{
			if( serverDown )
				TestGame.Server.Start( new Uri( TestGame.Server.RootURL ).Port );
		}
	}
}
