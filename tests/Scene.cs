using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityMidi.Unity;
using Xunit;

// The scripts keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helpers: a fresh scene for each test, frames, the stand-in device and small MIDI files.
/// </summary>
public abstract class Scene : IDisposable
{
	/// <summary>
	/// What went out through MidiOut, as status, data1, data2.
	/// </summary>
	protected readonly List<byte[]> sent = new List<byte[]>();

	protected Scene()
	{
		Engine.SendMessage("OnApplicationQuit");
		Engine.Reset();
		// MidiIn keeps the batch of the frame it last fetched in (frame 1 before any fetch): start
		// on a new frame after it.
		do
		{
			Engine.Frame(0);
		}
		while (Time.frameCount < 2);
		foreach (Type type in new[] { typeof(MidiSequencer), typeof(MidiInput), typeof(MidiOut) })
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(field => typeof(Delegate).IsAssignableFrom(field.FieldType)))
			{
				field.SetValue(null, null);
			}
		}
		// Finalizers of earlier plugins close and reset devices: let them run now.
		MidiSettings.midiInPlugin = null;
		MidiSettings.midiOutPlugin = null;
		MidiSelection.midiInPlugin = null;
		MidiSelection.midiOutPlugin = null;
		MidiSelection.showMidiDevices = false;
		GC.Collect();
		GC.WaitForPendingFinalizers();
		Unity3dMidi.instrument = null;
		Unity3dMidi.instruments.Clear();
		Unity3dMidi.messages.Clear();
		MidiOut.channel = 0;
		MidiOut.ShortMessageEvent += (aCommand, aData1, aData2) => sent.Add(new[] { aCommand, aData1, aData2 });
	}

	public void Dispose()
	{
		Engine.SendMessage("OnApplicationQuit");
	}

	protected static T Add<T>(Action<T> aSetup = null) where T : Component
	{
		return Engine.AddComponent(new GameObject(), aSetup);
	}

	/// <summary>
	/// MIDI in and out on the stand-in device's loopback, as MidiSettings connects them.
	/// </summary>
	protected static MidiSettings Loopback(ProgramEnum anInstrument = ProgramEnum.AcousticGrandPiano)
	{
		return Add<MidiSettings>(settings => { settings.midiInPort = 1; settings.midiOutPort = 1; settings.instrument = anInstrument; });
	}

	/// <summary>
	/// Runs frames of aSeconds of engine time, each after a pause of real time, until aDone.
	/// </summary>
	protected static void FramesUntil(Func<bool> aDone, float aSeconds = 0.02f)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (aDone() == false)
		{
			Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
			Thread.Sleep(5);
			Engine.Frame(aSeconds);
		}
	}

	/// <summary>
	/// What the stand-in device's input holds now, packed as it delivers it.
	/// </summary>
	protected static List<string> Received()
	{
		List<string> received = new List<string>();
		MidiMessage message;
		while (MidiInPlugin.PopMessage(out message) > 0)
		{
			received.Add(Hex(message.m_Command, message.m_Data0, message.m_Data1));
		}
		return received;
	}

	protected static string Hex(params byte[] aBytes)
	{
		return BitConverter.ToString(aBytes).Replace('-', ' ');
	}

	/// <summary>
	/// A Standard MIDI File of format 1 from tracks of (delta ticks, event bytes).
	/// </summary>
	protected static byte[] MidiFile(int aDivision, params (int, byte[])[][] aTracks)
	{
		MemoryStream file = new MemoryStream();
		file.Write(new byte[] { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 1, 0, (byte)aTracks.Length, (byte)(aDivision >> 8), (byte)aDivision });
		foreach ((int, byte[])[] track in aTracks)
		{
			MemoryStream data = new MemoryStream();
			foreach ((int delta, byte[] bytes) in track)
			{
				if (delta >= 128)
				{
					data.WriteByte((byte)(0x80 | delta >> 7));
				}
				data.WriteByte((byte)(delta & 0x7F));
				data.Write(bytes);
			}
			data.Write(new byte[] { 0, 0xFF, 0x2F, 0 });
			file.Write(new byte[] { (byte)'M', (byte)'T', (byte)'r', (byte)'k', 0, 0, (byte)(data.Length >> 8), (byte)data.Length });
			file.Write(data.ToArray());
		}
		return file.ToArray();
	}

	protected static (int, byte[]) At(int aDelta, params byte[] aBytes)
	{
		return (aDelta, aBytes);
	}
}
