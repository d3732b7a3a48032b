/*
 * Plays MIDI notes through 128 child AudioSources, one per note number, using the samples of the
 * current instrument. Awake builds the voices and sets singleton, and Update drains the static
 * messages list in order, with NoteOn playing and NoteOff stopping that note's voice. The first
 * instrument registered becomes current, and SetInstrument gives each voice its clip by offset
 * from MidiStartIdx.
 */
using System.Collections;

using UnityEngine; // for MonoBehaviour

using UnityMidi;
using UnityMidi.Unity;

public class Unity3dMidi : MonoBehaviour
{
	public static Unity3dMidi singleton;

	public static Unity3dInstrument instrument;
	public static int instrumentIdx = -1;
	public static ArrayList instruments = new ArrayList ();

	public static ArrayList messages = new ArrayList ();
	
	/// <summary>
	/// Indexed directly by MIDI note number 0–127.
	/// </summary>
	private static GameObject[] voices = new GameObject[128];

	#region monobehaviour event functions
	
	// Use this for initialization
	void Awake ()
	{
		singleton = this;

		for (int note_id = 0; note_id < 128; ++note_id)
		{
			GameObject voice = new GameObject();
			voice.transform.parent = gameObject.transform;
			voice.name = note_id.ToString();
			
			voice.AddComponent(typeof(AudioSource));
			voice.audio.playOnAwake = false;
			
			voices[note_id] = voice;
		}
	}
	
	// Use this for initialization
	void Start ()
	{	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// process midi messages
		while (messages.Count > 0)
		{
			// Taking from the front and then removing keeps messages in arrival order.
			ProcessMessage((MidiMessage)messages[0]);
			messages.RemoveAt(0);
		}
	}
	
	#endregion monobehaviour event functions

	public static void RegisterInstrument(Unity3dInstrument anInstrument)
	{
		instruments.Add(anInstrument);

		// set up a default instrument
		if (instrument == null)
			SetInstrument(0);
	}

	/// <summary>
	/// Reads voices' AudioSources, so Awake must have run first.
	/// </summary>
	public static void SetInstrument(int anInstrumentIdx)
	{
		instrumentIdx = anInstrumentIdx;
		instrument = (Unity3dInstrument)instruments[anInstrumentIdx];

		for (int note_id = 0; note_id < 128; ++note_id)
		{
			// A note maps to samples[note - MidiStartIdx]; with a start of 36, note 40 gets
			// samples[4]. Notes outside the range or past the sample array keep their earlier
			// clip.
			if (note_id >= instrument.MidiStartIdx && note_id <= instrument.MidiEndIdx &&
				note_id - instrument.MidiStartIdx >= 0 && note_id - instrument.MidiStartIdx < instrument.samples.Length)
			{
				voices[note_id].audio.clip = instrument.samples[note_id - instrument.MidiStartIdx];
			}
		}
	}

	private void ProcessMessage(UnityMidi.Unity.MidiMessage message)
	{
		switch (message.command)
		{
		case CommandEnum.NoteOn:
			PlaySample(message.note, message.velocity);
			break;
		case CommandEnum.NoteOff:
			StopSample(message.note);
			break;
		}
	}
	
	private void PlaySample(int aMidiId, float aVolume)
	{
		// With no instrument registered yet, notes are dropped.
		if (instrument == null) return;

		if (aMidiId >= instrument.MidiStartIdx && aMidiId <= instrument.MidiEndIdx &&
			aMidiId - instrument.MidiStartIdx >= 0 && aMidiId - instrument.MidiStartIdx < instrument.samples.Length)
		{
			// PlayOneShot lets repeated hits of one note overlap on the same voice.
			voices[aMidiId].audio.PlayOneShot(instrument.samples[aMidiId - instrument.MidiStartIdx]);
		}
	}
	
	private void StopSample(int aMidiId)
	{
		if (instrument == null) return;

		if (aMidiId >= instrument.MidiStartIdx && aMidiId <= instrument.MidiEndIdx)
		{
			voices[aMidiId].audio.Stop();
		}
	}
}
