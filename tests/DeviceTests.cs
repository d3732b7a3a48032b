using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityMidi.Messages;
using UnityMidi.Unity;
using Xunit;

public class DeviceTests : Scene
{
	[Fact]
	public void SettingsConnectThePortsAndSendTheInstrumentOnMidiOutsChannel()
	{
		// Channel3 is status nibble 2, so Loopback's program change is 0xC2 with Violin's General
		// MIDI program 0x28.
		MidiOut.channel = ChannelEnum.Channel3;
		Loopback(ProgramEnum.Violin);

		Assert.Equal(new[] { "C2 28 00" }, Received());
		// After OnDestroy nothing reaches the loopback, so the ports are expected to be released.
		Engine.SendMessage("OnDestroy");
		MidiOut.NoteOn(60, 1);
		Assert.Empty(Received());
	}

	[Fact]
	public void DialogListsTheDevicesConnectsAClickedOneAndRemembersItsName()
	{
		Add<MidiSelection>();
		Engine.Click("Midi");
		Engine.Frame(0);
		Engine.Frame(0);
		Assert.Equal(new[] { "None", "Stub MIDI In", "Unity Loopback", "None", "Stub MIDI Out", "Unity Loopback" },
			Engine.Controls.Where(control => control.Kind == "SelectionGrid").Select(control => control.Text));

		Engine.Click("Unity Loopback");
		Engine.Frame(0);
		Assert.False(PlayerPrefs.HasKey("MidiInName"));
		Engine.Click("None");
		Engine.Frame(0);
		Assert.Equal("None", PlayerPrefs.GetString("MidiInName", null));

		Engine.Click("Unity Loopback", 1);
		Engine.Frame(0);
		Assert.Equal("Unity Loopback", PlayerPrefs.GetString("MidiOutName", null));
		MidiInPlugin.ConnectDevice(1);
		MidiOut.NoteOn(60, 1);
		Assert.Equal(new[] { "90 3C 01" }, Received());

		// This moves the output to device 0; note 61 still reaching the loopback shows Refresh
		// reconnecting the remembered output.
		MidiOutPlugin.ConnectDevice(0);
		Engine.Click("Refresh");
		Engine.Frame(0);
		MidiInPlugin.ConnectDevice(1);
		MidiOut.NoteOn(61, 1);
		Assert.Equal(new[] { "90 3D 01" }, Received());

		Engine.Click("Close");
		Engine.Frame(0);
		Engine.Frame(0);
		Assert.Equal(new[] { "Midi" }, Engine.Controls.Select(control => control.Text));

		Engine.SendMessage("OnDestroy");
		MidiOut.NoteOn(62, 1);
		Assert.Empty(Received());
	}

	[Fact]
	public void MidiOutSendsEachMessageOnItsChannelAndRaisesItsEvents()
	{
		List<string> events = new List<string>();
		// Only the enum SetInstrument, NoteOn and SendControl raise these events; the byte forms,
		// NoteOff and Pedal add nothing.
		MidiOut.NoteOnEvent1 += (aChannel, aNote, aVolume) => events.Add("on " + aNote);
		MidiOut.NoteOnEvent2 += (aChannel, aNote, anAccidental, anOctave, aVolume) => events.Add("on " + aNote + anAccidental + anOctave);
		MidiOut.InstrumentEvent2 += (aChannel, anInstrument) => events.Add(aChannel + " " + anInstrument);
		MidiOut.ControlEvent2 += (aChannel, aControl, aValue) => events.Add(aControl + " " + aValue);

		MidiOut.SetChannel(ChannelEnum.Channel2);
		MidiOut.SetInstrument(ProgramEnum.Flute);
		MidiOut.SetInstrument((byte)5);
		// C sharp in Octave3 is note 61 (0x3D); the named event is raised before the numeric one.
		MidiOut.NoteOn(NoteEnum.C, AccidentalEnum.Sharp, OctaveEnum.Octave3, 90);
		MidiOut.NoteOff(NoteEnum.B, AccidentalEnum.Flat, OctaveEnum.None);
		MidiOut.NoteOff(48);
		MidiOut.Pedal(PedalEnum.left, 127);
		MidiOut.Pedal((byte)64, 0);
		MidiOut.SendControl(ControlEnum.Sustain, 10);
		MidiOut.SendControl((byte)7, 100);
		MidiOut.SendShortMessage(0xE0, 0, 64);

		Assert.Equal(new[] { "C1 49 00", "C1 05 00", "91 3D 5A", "81 46 00", "81 30 00", "B1 43 7F", "B1 40 00", "B1 40 0A", "B1 07 64", "E0 00 40" }, sent.Select(bytes => Hex(bytes)));
		Assert.Equal(new[] { "Channel2 Flute", "on CSharpOctave3", "on 61", "Sustain 10" }, events);

		sent.Clear();
		// Both calls ignore MidiOut.channel and send controller 120 (0x78), then 121 (0x79), on
		// each of the 16 channels.
		MidiOut.AllSoundOff();
		MidiOut.ResetAllControllers();
		Assert.Equal(Enumerable.Range(0, 16).Select(channel => Hex((byte)(0xB0 | channel), 0x78, 0))
			.Concat(Enumerable.Range(0, 16).Select(channel => Hex((byte)(0xB0 | channel), 0x79, 0))), sent.Select(bytes => Hex(bytes)));
	}

	[Fact]
	public void ChannelNoneSendsNothing()
	{
		MidiOut.channel = ChannelEnum.None;
		MidiOut.SetInstrument(ProgramEnum.Flute);
		MidiOut.NoteOn(NoteEnum.C, AccidentalEnum.Natural, OctaveEnum.Octave3, 90);
		MidiOut.NoteOff(60);
		MidiOut.Pedal(PedalEnum.right, 127);
		MidiOut.SendControl((byte)7, 100);
		MidiOut.SendControl(ControlEnum.None, 0);
		Assert.Empty(sent);
	}

	[Fact]
	public void FetchDrainsTheDeviceOncePerFrameAndKeepsEachNotesVelocity()
	{
		Loopback();
		Engine.Frame(0);
		MidiOut.NoteOn(60, 100);
		MidiOut.NoteOn(62, 0);
		MidiOut.NoteOff(64);

		MidiMessage[] messages = MidiIn.Fetch();
		// A second Fetch in the same frame returns the same batch, so note 65 waits for the next
		// frame.
		MidiOut.NoteOn(65, 90);
		Assert.Equal(messages, MidiIn.Fetch());
		Assert.Equal(new[] { CommandEnum.Program, CommandEnum.NoteOn, CommandEnum.NoteOff, CommandEnum.NoteOff }, messages.Select(message => message.command));
		// Velocity 100 normalizes to 100 / 128 = 0.78125, while GetNoteVelocity keeps the raw 100.
		Assert.Equal(100f / 128f, messages[1].normalizedVelocity);
		byte[] bytes;
		messages[1].GetBytes(out bytes);
		Assert.Equal(new byte[] { 0x90, 60, 100, 0 }, bytes);
		Assert.Equal(100f, MidiIn.GetNoteVelocity(60));
		Assert.Equal(0f, MidiIn.GetNoteVelocity(65));

		// In a new frame the next query fetches again and sees note 65; its velocity-0 Note On
		// sets it back to 0.
		Engine.Frame(0);
		Assert.Equal(90f, MidiIn.GetNoteVelocity(65));
		MidiOut.NoteOn(65, 0);
		Engine.Frame(0);
		Assert.Equal(0f, MidiIn.GetNoteVelocity(65));
	}
}

public class InputTests : Scene
{
	private readonly List<ChannelMessage> played = new List<ChannelMessage>();
	private readonly List<string> events = new List<string>();

	public InputTests()
	{
		// Received drains the program change that Loopback sent, so each test starts with an empty
		// device input.
		Loopback();
		Received();
		MidiInput.ChannelMessagePlayed += (aSender, anArgs) => played.Add(anArgs.Message);
		MidiInput.NoteOn += (aNote, aValue) => events.Add("on " + aNote + " " + aValue);
		MidiInput.NoteOff += (aNote, aValue) => events.Add("off " + aNote + " " + aValue);
		MidiInput.RightPedalOn += (aPedal, aValue) => events.Add(aPedal + " on " + aValue);
		MidiInput.CenterPedalOn += (aPedal, aValue) => events.Add(aPedal + " on " + aValue);
		MidiInput.LeftPedalOff += (aPedal, aValue) => events.Add(aPedal + " off " + aValue);
	}

	[Fact]
	public void ANoteFromTheDeviceBecomesAChannelMessageAndANoteEventAndIsEchoed()
	{
		// Channel3 becomes MidiChannel 2, and velocity 100 times volume 0.5 gives Data2 50 (0x32),
		// while the note event keeps the raw 100.
		MidiInput input = Add<MidiInput>(input => { input.volume = 0.5f; input.midiChannel = ChannelEnum.Channel3; input.trackId = 4; input.midiOut = true; });
		MidiOut.NoteOn(60, 100);
		// This drops MidiOut's own Note On, so sent holds only the echo.
		sent.Clear();
		Engine.Frame(0);

		ChannelMessage message = Assert.Single(played);
		Assert.Equal((ChannelCommand.NoteOn, 60, 50, 2, 4, true), (message.Command, message.Data1, message.Data2, message.MidiChannel, message.TrackID, message.MidiInMessage));
		Assert.Equal(new[] { "on 60 100" }, events);
		Assert.Equal(new[] { "92 3C 32" }, sent.Select(bytes => Hex(bytes)));

		// A volume of 3 echoes velocity 100 unchanged (0x64), not 300 or 127, so the scale is
		// expected to stop at 1.
		input.volume = 3;
		Received();
		MidiOut.NoteOn(61, 100);
		sent.Clear();
		Engine.Frame(0);
		Assert.Equal(new[] { "92 3D 64" }, sent.Select(bytes => Hex(bytes)));
	}

	[Fact]
	public void PedalControllersRaiseTheirOwnPedal()
	{
		Add<MidiInput>();
		// Sustain, Sostenuto and SoftPedal map to the right, center and left pedals; value 1
		// already counts as on, 0 as off.
		MidiOut.SendControl(ControlEnum.Sustain, 1);
		MidiOut.SendControl(ControlEnum.Sostenuto, 127);
		MidiOut.SendControl(ControlEnum.SoftPedal, 0);
		Engine.Frame(0);

		Assert.Equal(new[] { "right on 1", "center on 127", "left off 0" }, events);
	}

	[Fact]
	public void CleanBufferDropsOneFrameOfInput()
	{
		// The first frame's note 60 is dropped and the flag clears itself, so the next frame's
		// note off gets through.
		MidiInput input = Add<MidiInput>(input => input.cleanBuffer = true);
		MidiOut.NoteOn(60, 100);
		Engine.Frame(0);
		MidiOut.NoteOff(61);
		Engine.Frame(0);

		Assert.Equal(new[] { "off 61 0" }, events);
		Assert.False(input.cleanBuffer);
	}
}
