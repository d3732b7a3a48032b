/*
 * Tests MIDI file playback: MidiSequencer loading files from TextAssets or resources, playing them
 * in real time to its static events and MidiOut, stopping, continuing, pausing, filtering by
 * channel and track and recording its set-up messages, plus the lower-level Sequence and Sequencer
 * on hand-built files. Files come from Scene.MidiFile, and playback is driven by frames until an
 * expected event is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityMidi.Sequencing;
using Xunit;

public class SequencerTests : Scene
{
	private readonly List<string> played = new List<string>();
	private readonly List<string> events = new List<string>();

	/// <summary>
	/// Two tracks at a quarter note of 0.1 s: track 0 holds the tempo and a note on channel 0,
	/// track 1 a program change, the three pedals and a note on channel 1.
	/// </summary>
	private static readonly byte[] song = MidiFile(96,
		new[] { At(0, 0xFF, 0x51, 3, 0x01, 0x86, 0xA0), At(0, 0xC0, 0x28), At(0, 0x90, 60, 100), At(96, 0x80, 60, 0) },
		new[] { At(0, 0xC1, 0x49), At(0, 0xB1, 64, 127), At(0, 0xB1, 66, 127), At(0, 0xB1, 67, 0), At(48, 0x91, 64, 80), At(48, 0x91, 64, 0) });

	/// <summary>
	/// Eight notes on channel 0, one every 0.1 s.
	/// </summary>
	private static readonly byte[] scale = MidiFile(96,
		Enumerable.Range(60, 8).Select(note => At(96, 0x90, (byte)note, 100)).Prepend(At(0, 0xFF, 0x51, 3, 0x01, 0x86, 0xA0)).ToArray());

	public SequencerTests()
	{
		MidiSequencer.ChannelMessagePlayed += (aSender, anArgs) => played.Add(Hex(anArgs.Message.GetBytes()) + " T" + anArgs.Message.TrackID);
		MidiSequencer.NoteOn += (aNote, aValue) => events.Add("on " + aNote + " " + aValue);
		MidiSequencer.NoteOff += (aNote, aValue) => events.Add("off " + aNote);
		MidiSequencer.RightPedalOn += (aPedal, aValue) => events.Add(aPedal + " " + aValue);
		MidiSequencer.CenterPedalOn += (aPedal, aValue) => events.Add(aPedal + " " + aValue);
		MidiSequencer.LeftPedalOff += (aPedal, aValue) => events.Add(aPedal + " " + aValue);
		MidiSequencer.PlayingStarted += (aSender, anArgs) => events.Add("started");
		MidiSequencer.PlayingStopped += (aSender, anArgs) => events.Add("stopped");
		MidiSequencer.PlayingContinued += (aSender, anArgs) => events.Add("continued");
		MidiSequencer.PlayingCompleted += (aSender, anArgs) => events.Add("completed");
		MidiSequencer.AsyncLoaded += (aSender, anArgs) => events.Add("loaded");
	}

	private static MidiSequencer Sequencer(byte[] aFile, Action<MidiSequencer> aSetup = null)
	{
		return Add<MidiSequencer>(sequencer => { sequencer.midiFile = new TextAsset("song", aFile); aSetup?.Invoke(sequencer); });
	}

	[Fact]
	public void AFilePlaysAfterItsDelayInFileOrderToEventsAndMidiOut()
	{
		MidiSequencer sequencer = Sequencer(song, sequencer => sequencer.delay = 0.5f);
		// With a delay of 0.5 s, two frames of 0.1 s only load the file; nothing has started yet.
		Engine.Frame(0.1f);
		Engine.Frame(0.1f);
		Assert.Equal(new[] { "loaded" }, events);

		FramesUntil(() => events.Contains("completed"), 0.1f);
		Engine.Frame(0);

		// Equal ticks play in track order: at tick 0 track 0 then track 1, at tick 96 the off on
		// T0 before T1's; the tempo event is not a channel message.
		string[] file = { "C0 28 00 T0", "90 3C 64 T0", "C1 49 00 T1", "B1 40 7F T1", "B1 42 7F T1", "B1 43 00 T1", "91 40 50 T1", "80 3C 00 T0", "91 40 00 T1" };
		Assert.Equal(file, played);
		// The first 16 messages MidiOut sent come before the file's and are skipped; Substring
		// drops the track tag.
		Assert.Equal(file.Select(message => message.Substring(0, 8)), sent.Skip(16).Select(bytes => Hex(bytes)));
		// Controllers 64, 66 and 67 raise the right, center and left pedal, and the velocity-0
		// Note On for 64 arrives as off.
		Assert.Equal(new[] { "loaded", "started", "on 60 100", "right 127", "center 127", "left 0", "on 64 80", "off 60", "off 64", "completed" }, events);
		// Programs 0x28 and 0x49 name channel 0 Violin and channel 1 Flute; the sustain on channel
		// 1 is never released.
		Assert.Equal(("Violin", "Flute"), (sequencer.channels[0].instrumentName, sequencer.channels[1].instrumentName));
		Assert.True(sequencer.rightPedalDown[1]);
		// Both tracks end at tick 96, track 1 as 48 plus 48.
		Assert.Equal(96, sequencer.GetLength());
	}

	[Fact]
	public void StopKeepsThePositionThatContinueAndSetPositionPlayFrom()
	{
		MidiSequencer sequencer = Sequencer(scale, sequencer => sequencer.playOnStart = false);
		sequencer.LoadMidiTextAsset(sequencer.midiFile);
		sequencer.Play();
		FramesUntil(() => events.Count(text => text.StartsWith("on")) >= 3);
		sequencer.Stop();
		Engine.Frame(0);
		int position = sequencer.GetPosition();
		Thread.Sleep(200);
		Engine.Frame(0);
		Assert.Equal(position, sequencer.GetPosition());
		// Notes fall every 96 ticks from tick 96, so between the third (tick 288) and the fourth
		// (384) the position lies in 288 to 384.
		Assert.InRange(position, 3 * 96, 4 * 96);
		Assert.Equal(new[] { "loaded", "started", "on 60 100", "on 61 100", "on 62 100", "stopped" }, events);

		sequencer.Continue();
		FramesUntil(() => events.Contains("completed"));
		Assert.Equal(Enumerable.Range(60, 8).Select(note => "on " + note + " 100"), events.Where(text => text.StartsWith("on")));
		Assert.Equal(new[] { "stopped", "continued" }, events.Skip(5).Take(2));

		events.Clear();
		// Tick 576 is exactly the sixth note's time, and note 65 plays, so an event at the
		// position is not skipped.
		sequencer.SetPosition(6 * 96);
		sequencer.Continue();
		FramesUntil(() => events.Contains("completed"));
		Assert.Equal(new[] { "continued", "on 65 100", "on 66 100", "on 67 100", "completed" }, events);
	}

	[Fact]
	public void APauseStopsPlaybackAndTheResumeContinuesIt()
	{
		MidiSequencer sequencer = Sequencer(scale, sequencer => sequencer.delay = 0);
		FramesUntil(() => events.Contains("on 61 100"));
		// Pausing the application pauses the sequencer and raises PlayingStopped.
		Engine.SendMessage("OnApplicationPause", true);
		Engine.Frame(0);
		Assert.Equal(MidiSequencer.SequencerState.paused, sequencer.sequencerState);
		Assert.Equal("stopped", events.Last());

		Engine.SendMessage("OnApplicationPause", false);
		FramesUntil(() => events.Contains("completed"));
		// The resumed run still yields each of the eight notes once.
		Assert.Equal(8, events.Count(text => text.StartsWith("on")));

		events.Clear();
		Engine.SendMessage("OnApplicationPause", false);
		Assert.Empty(events);
	}

	[Fact]
	public void ANoteIsRaisedOnceWhenItsChannelAndTrackAreEnabledAndBlockedWhenEitherIsNot()
	{
		MidiSequencer sequencer = Sequencer(song, sequencer => { sequencer.playOnStart = false; sequencer.useChannels = true; sequencer.useTracks = true; });
		sequencer.LoadMidiTextAsset(sequencer.midiFile);
		sent.Clear();
		events.Clear();

		// An injected note goes out on channel 0, track 0; disabling either one keeps it from
		// events, played and MidiOut.
		sequencer.SendNoteOn(60, 100);
		Engine.Frame(0);
		sequencer.channels[0].enabled = false;
		sequencer.SendNoteOn(61, 100);
		Engine.Frame(0);
		sequencer.channels[0].enabled = true;
		sequencer.tracks[0].enabled = false;
		sequencer.SendNoteOn(62, 100);
		Engine.Frame(0);

		Assert.Equal(new[] { "on 60 100" }, events);
		Assert.Equal(new[] { "90 3C 64 T0" }, played);
		Assert.Single(sent);
	}

	[Fact]
	public void TheSetUpMessagesBeforeTheFirstNoteAreRecordedAndResentAndInjectedNotesAreScaled()
	{
		MidiSequencer sequencer = Sequencer(song, sequencer => { sequencer.delay = 0; sequencer.recordMidiInitSequence = true; });
		FramesUntil(() => events.Contains("completed"));
		// Recording stops at the first note: file order is C0 28, then 90 3C, so track 1's program
		// change and pedals are not kept.
		Assert.Equal(new[] { "C0 28 00" }, sequencer.midiInitSequence.Select(message => Hex(message.GetBytes())));

		sent.Clear();
		sequencer.ResendMidiInitSequence();
		sequencer.ClearMidiInitSequence();
		sequencer.ResendMidiInitSequence();
		// Volume 0.5 scales velocity 100 to 50 (0x32) in both MidiOut and the NoteOn event.
		sequencer.Volume(0.5f, 0);
		sequencer.SendNoteOn(60, 100);
		sequencer.SendNoteOff(60);
		Engine.Frame(0);
		Assert.Equal(new[] { "C0 28 00", "90 3C 32", "80 3C 00" }, sent.Select(bytes => Hex(bytes)));
		Assert.Equal(new[] { "on 60 50", "off 60" }, events.Skip(events.Count - 2));
	}

	[Fact]
	public void AFileLoadsFromResourcesAndAMissingOneOrDataThatIsNotMidiIsRefused()
	{
		Engine.ResourcesFolder = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllBytes(Path.Combine(Engine.ResourcesFolder, "song.bytes"), song);
		MidiSequencer sequencer = Sequencer(song, sequencer => sequencer.playOnStart = false);

		Assert.True(sequencer.LoadMidiFileFromResources("song"));
		Assert.Equal(2, sequencer.tracks.Length);
		Assert.False(sequencer.LoadMidiFileFromResources("missing"));
		// Data that is not a MIDI file throws instead of returning false.
		Assert.Throws<InvalidDataException>(() => sequencer.LoadMidiTextAsset(new TextAsset("text", new byte[] { 0x68, 0x65, 0x6C, 0x6C, 0x6F, 0, 0, 0 })));
	}

	[Fact]
	public void ASequencePlaysRunningStatusOneByteMessagesSysExAndTempoChangesInTime()
	{
		// At the first tempo of 50000 microseconds per quarter, 96 ticks take 0.05 s; at 200000,
		// 96 more take 0.2 s, 0.25 s in all, hence the lower bound of 0.24 s.
		byte[] file = MidiFile(96, new[] {
			At(0, 0xFF, 0x51, 3, 0x00, 0xC3, 0x50), At(0, 0xF0, 2, 0x7E, 0xF7), At(0, 0xD0, 0x20), At(0, 0x90, 60, 100), At(96, 60, 0),
			At(0, 0xFF, 0x51, 3, 0x03, 0x0D, 0x40), At(96, 0xE0, 0, 64) });
		Sequence sequence = new Sequence();
		sequence.LoadFromMemoryStream(new MemoryStream(file));
		Sequencer sequencer = new Sequencer();
		sequencer.Sequence = sequence;
		int sysEx = 0;
		ManualResetEventSlim completed = new ManualResetEventSlim();
		// SysEx goes to its own event; channel pressure, 0xD0, has one data byte and shows with a
		// trailing 00.
		sequencer.ChannelMessagePlayed += (aSender, anArgs) => played.Add(Hex(anArgs.Message.GetBytes()));
		sequencer.SysExMessagePlayed += (aSender, anArgs) => sysEx++;
		sequencer.PlayingCompleted += (aSender, anArgs) => completed.Set();

		Stopwatch clock = Stopwatch.StartNew();
		sequencer.Start();
		// No frames run here: the test blocks up to 5 s for PlayingCompleted.
		Assert.True(completed.Wait(5000));

		// The note off written with running status, 60 0 after 0x90, comes back as 90 3C 00.
		Assert.Equal(new[] { "D0 20 00", "90 3C 64", "90 3C 00", "E0 00 40" }, played);
		Assert.Equal(1, sysEx);
		Assert.Equal(192, sequence.GetLength());
		Assert.InRange(clock.Elapsed.TotalSeconds, 0.24, 1.0);
	}
}
