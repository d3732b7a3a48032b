using System;
using System.IO;
using UnityEngine;
using UnityMidi.Unity;
using Xunit;

public class SceneTests : Scene
{
	/// <summary>
	/// Builds a child instrument of aParent whose clips come from aDirectory in the resources
	/// folder and cover notes 60 to 61.
	/// </summary>
	private static Unity3dInstrument Instrument(GameObject aParent, string aDirectory)
	{
		GameObject gameObject = new GameObject();
		gameObject.transform.parent = aParent.transform;
		return Engine.AddComponent<Unity3dInstrument>(gameObject, instrument =>
		{
			instrument.LoadFromResources = true;
			instrument.ResourceDirectory = aDirectory;
			instrument.MidiStartIdx = 60;
			instrument.MidiEndIdx = 61;
		});
	}

	private static void Play(byte aStatus, byte aNote, byte aVelocity)
	{
		Unity3dMidi.messages.Add(new MidiMessage { m_Command = aStatus, m_Data0 = aNote, m_Data1 = aVelocity });
	}

	[Fact]
	public void TheInstrumentPlaysItsClipsInNameOrderAndStopsTheVoiceOnNoteOff()
	{
		Engine.ResourcesFolder = Directory.CreateTempSubdirectory().FullName;
		foreach (string clip in new[] { "Piano/b.wav", "Piano/a.ogg", "Piano/notes.txt", "Organ/x.wav", "Organ/y.wav" })
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Engine.ResourcesFolder, clip)));
			File.WriteAllBytes(Path.Combine(Engine.ResourcesFolder, clip), new byte[0]);
		}
		GameObject midi = new GameObject();
		Engine.AddComponent<Unity3dMidi>(midi);
		Instrument(midi, "Piano");
		Instrument(midi, "Organ");
		StringWriter speaker = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(speaker);
		try
		{
			Engine.Frame(0);
			// Clips go to notes in name order, a to 60 and b to 61, so 61 plays b; 62 is outside
			// 60 to 61 and plays nothing.
			Play(0x90, 61, 100);
			Play(0x90, 62, 100);
			Play(0x80, 61, 0);
			Engine.Frame(0);
			// Instrument 1 is the second child, Organ, whose x is note 60; the velocity-0 Note On
			// stops it.
			Unity3dMidi.SetInstrument(1);
			Play(0x90, 60, 100);
			Play(0x90, 60, 0);
			Engine.Frame(0);
		}
		finally
		{
			Console.SetOut(console);
		}

		Assert.Equal(new[] { "AudioSource 61: plays b", "AudioSource 61: stops", "AudioSource 60: plays x", "AudioSource 60: stops" },
			speaker.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
		Assert.Equal(2, Unity3dMidi.instruments.Count);
	}

	[Fact]
	public void MouseLookTurnsByTheMouseClampsPitchAndStandsStillWhilePaused()
	{
		GameObject camera = new GameObject();
		Rigidbody body = (Rigidbody)camera.AddComponent(typeof(Rigidbody));
		Engine.AddComponent<MouseLook>(camera);
		Engine.SetAxis("Mouse X", 1);
		Engine.SetAxis("Mouse Y", 10);
		Engine.Frame(0);
		Assert.True(body.freezeRotation);
		// Yaw input 1 turns 15 degrees; pitch input 10 ends at 300, that is -60, where the clamp
		// holds it.
		Assert.Equal((300f, 15f), (camera.transform.localEulerAngles.x, camera.transform.localEulerAngles.y));

		Time.timeScale = 0;
		Engine.Frame(0);
		Assert.Equal(15f, camera.transform.localEulerAngles.y);
	}

	[Fact]
	public void MouseLookOnOneAxisTurnsOnlyThatAxis()
	{
		Transform yaw = Engine.AddComponent<MouseLook>(new GameObject(), look => look.axes = MouseLook.RotationAxes.MouseX).transform;
		Transform pitch = Engine.AddComponent<MouseLook>(new GameObject(), look => look.axes = MouseLook.RotationAxes.MouseY).transform;
		Engine.SetAxis("Mouse X", -1);
		Engine.SetAxis("Mouse Y", 1);
		Engine.Frame(0);

		// Mouse X of -1 yaws to 345 and Mouse Y of 1 pitches to 345, so positive input lowers each
		// angle by 15.
		Assert.Equal((0f, 345f), (yaw.localEulerAngles.x, yaw.localEulerAngles.y));
		Assert.Equal((345f, 0f), (pitch.localEulerAngles.x, pitch.localEulerAngles.y));
	}
}
