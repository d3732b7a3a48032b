/*
 * Opens MIDI output and input at startup on the inspector's port numbers, connecting each only
 * when it lies in 0 to device count − 1, then sets the output instrument. OnDestroy silences
 * output and closes both plugins; with dontDestroyOnLoad the object and its connections survive
 * scene loads.
 */
using UnityEngine;
using UnityMidi.Unity;

public class MidiSettings : MonoBehaviour
{
	// public
	public int midiInPort = 0;
	public int midiOutPort = 0;

	public ProgramEnum instrument;

	public bool dontDestroyOnLoad = false;

	public readonly string Belrodor = "dk";
	
	public static MidiInPlugin midiInPlugin;
	public static MidiOutPlugin midiOutPlugin;

	void Awake()
	{
		if (dontDestroyOnLoad == true)
		{
			DontDestroyOnLoad(gameObject);
		}

		// output init
		midiOutPlugin = new MidiOutPlugin();
		
		MidiOutPlugin.Init();
		
		//  connect to selected port
		if (midiOutPort >= 0 && midiOutPort < MidiOutPlugin.GetDeviceCount())
		{
			MidiOutPlugin.ConnectDevice(midiOutPort);
		}

		// input init
		midiInPlugin = new MidiInPlugin();
		
		MidiInPlugin.Init();

		if (midiInPort >= 0 && midiInPort < MidiInPlugin.GetDeviceCount())
		{
			MidiInPlugin.ConnectDevice(midiInPort);
		}
		
		// set instrument type
		
		MidiOut.SetInstrument(instrument);
	}

	void OnDestroy()
	{
		MidiOut.AllSoundOff();
		MidiOut.ResetAllControllers();
		
		MidiOutPlugin.Close();
		MidiInPlugin.Close();
		
		midiOutPlugin = null;
		midiInPlugin = null;
	}
}
