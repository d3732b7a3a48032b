/*
 * Builds a scene of MIDI components, a sampled piano under them and a mouse-look camera. It then
 * runs engine frames until the sequencer reports that playback is complete, and finally sends
 * OnApplicationQuit. Each setup lambda runs before that component's Awake.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityMidi.Unity;

/// <summary>
/// Does the engine's part for a scene that holds every component, and plays a MIDI file: the one
/// named on the command line, else example.mid.
/// </summary>
public static class Program
{
	public static void Main(string[] anArguments)
	{
		string file = anArguments.Length > 0 ? anArguments[0] : Path.Combine(AppContext.BaseDirectory, "example.mid");

		GameObject midi = new GameObject();
		midi.name = "MIDI";
		Engine.AddComponent<MidiSettings>(midi, settings => settings.instrument = ProgramEnum.AcousticGrandPiano);
		Engine.AddComponent<MidiSelection>(midi);
		// File.ReadAllBytes throws on a missing file, so a bad path fails before any frame runs.
		Engine.AddComponent<MidiSequencer>(midi, sequencer => sequencer.midiFile = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)));
		Engine.AddComponent<MidiInput>(midi, input => input.midiOut = true);
		Engine.AddComponent<Unity3dMidi>(midi);

		GameObject piano = new GameObject();
		piano.name = "Piano";
		// The parent is set before the instrument is added, so it is in place when that
		// component's Awake runs.
		piano.transform.parent = midi.transform;
		Engine.AddComponent<Unity3dInstrument>(piano, instrument =>
		{
			instrument.LoadFromResources = true;
			instrument.ResourceDirectory = "Piano";
			instrument.MidiStartIdx = 60;
			instrument.MidiEndIdx = 72;
		});

		GameObject camera = new GameObject();
		camera.name = "Camera";
		Engine.AddComponent<MouseLook>(camera);

		// What MIDI out sends, the sampled instrument plays too.
		MidiOut.ShortMessageEvent += (aCommand, aData1, aData2) => Unity3dMidi.messages.Add(new MidiMessage { m_Command = aCommand, m_Data0 = aData1, m_Data1 = aData2 });

		bool completed = false;
		MidiSequencer.PlayingCompleted += (aSender, anArgs) => completed = true;

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (completed == false)
		{
			double now = clock.Elapsed.TotalSeconds;
			// The delta is the measured time since the last frame, not the 16 ms sleep: a frame
			// that takes 5 ms gives about 0.021 s.
			Engine.Frame((float)(now - last));
			last = now;
			Thread.Sleep(16);
		}
		Engine.SendMessage("OnApplicationQuit");
	}
}
