/*
 * Each frame, this pulls pending MIDI input and turns note-on and note-off messages into channel
 * messages that carry this component's track id, its channel and a velocity scaled by volume. It
 * raises static events for notes and for controller messages whose number matches a pedal. If
 * midiOut is set, it also echoes every fetched message. The events are static, so subscribers need
 * no instance reference. Setting cleanBuffer makes the next fetched batch go unprocessed.
 */
using System;
using UnityEngine;
using UnityMidi;
using UnityMidi.Unity;
using UnityMidi.Messages;

public class MidiInput : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so with several instances the last one to wake is kept.
	/// </summary>
	public static MidiInput singleton;

	public bool midiOut;
	public ChannelEnum midiChannel;
	public int trackId;
	/// <summary>
	/// One-shot flag: the next frame's batch is ignored and the flag resets to false.
	/// </summary>
	public bool cleanBuffer;

	public float volume = 1;
	
	private MidiMessage[] midiMessages;
	/// <summary>
	/// Overwritten by GetBytes for each message: index 0 is used as the status byte, 1 as note or
	/// controller number, 2 as velocity or value.
	/// </summary>
	private byte[] bytes;

	/// <summary>
	/// Handlers receive the raw second and third bytes, not the volume-scaled velocity.
	/// </summary>
	public delegate void MidiNoteEventHandler(byte aMidiIdx, byte aValue);
	public static event MidiNoteEventHandler NoteOn;
	public static event MidiNoteEventHandler NoteOff;
	public delegate void MidiPedalEventHandler(PedalEnum aPedal, byte aValue);
	public static event MidiPedalEventHandler RightPedalOn;
	public static event MidiPedalEventHandler RightPedalOff;
	public static event MidiPedalEventHandler CenterPedalOn;
	public static event MidiPedalEventHandler CenterPedalOff;
	public static event MidiPedalEventHandler LeftPedalOn;
	public static event MidiPedalEventHandler LeftPedalOff;
	public static event EventHandler<ChannelMessageEventArgs> ChannelMessagePlayed;
	
	/// <summary>
	/// Each raiser checks for subscribers first, since invoking an event with none attached would
	/// throw.
	/// </summary>
	private static void OnNoteOn(byte aMidiIdx, byte aValue){
		if (NoteOn != null)
			NoteOn (aMidiIdx, aValue);
	}
	private static void OnNoteOff(byte aMidiIdx, byte aValue){
		if (NoteOff != null)
			NoteOff(aMidiIdx, aValue);
	}
	private static void OnRightPedalOn(PedalEnum aPedal, byte aValue)
	{
		if (RightPedalOn != null)
			RightPedalOn(aPedal, aValue);
	}
	private static void OnRightPedalOff(PedalEnum aPedal, byte aValue)
	{
		if (RightPedalOff != null)
			RightPedalOff(aPedal, aValue);
	}
	private static void OnCenterPedalOn(PedalEnum aPedal, byte aValue)
	{
		if (CenterPedalOn != null)
			CenterPedalOn(aPedal, aValue);
	}
	private static void OnCenterPedalOff(PedalEnum aPedal, byte aValue)
	{
		if (CenterPedalOff != null)
			CenterPedalOff(aPedal, aValue);
	}
	private static void OnLeftPedalOn(PedalEnum aPedal, byte aValue)
	{
		if (LeftPedalOn != null)
			LeftPedalOn(aPedal, aValue);
	}
	private static void OnLeftPedalOff(PedalEnum aPedal, byte aValue)
	{
		if (LeftPedalOff != null)
			LeftPedalOff(aPedal, aValue);
	}
	
	private static void OnChannelMessagePlayed(ChannelMessageEventArgs e)
	{
		if (ChannelMessagePlayed != null)
			ChannelMessagePlayed(null, e);
	}

	void Awake()
	{
		singleton = this;
	}

	/// <summary>
	/// The volume that scales input velocities and the echo: a volume outside 0..1 counts as 1.
	/// </summary>
	private float effectiveVolume
	{
		get { return volume >= 0f && volume <= 1f ? volume : 1; }
	}

	// Update is called once per frame
	void Update ()
	{
		ProcessMidiInMessages ();
	}
		
	private void ProcessMidiInMessages()
	{
		// Fetch runs before the cleanBuffer check, so a flagged frame still fetches and then drops
		// the result.
		midiMessages = MidiIn.Fetch();

		if (this.cleanBuffer)
		{
			this.cleanBuffer = false;
			return;
		}

	    for (var i = 0; i < midiMessages.Length; i++)
		{
			midiMessages[i].GetBytes(out bytes);

	        switch (midiMessages[i].command)
			{
				case CommandEnum.NoteOn:
					var msgOn = new ChannelMessageBuilder();
					msgOn.Command = ChannelCommand.NoteOn;
					msgOn.Data1 = midiMessages[i].note;
					// For example, velocity 100 at volume 0.5 gives 50, and at volume 3 stays 100.
					msgOn.Data2 = Mathf.RoundToInt(midiMessages[i].velocity * effectiveVolume);
					// ChannelEnum.None maps to channel 0; any other value is cast to its integer.
					msgOn.MidiChannel = midiChannel == ChannelEnum.None ? 0 : (int)midiChannel;
					msgOn.Build();
					var cmOn = msgOn.Result;
					cmOn.TrackID = this.trackId;
					// Marks the message as live input from this track for ChannelMessagePlayed
					// subscribers.
					cmOn.MidiInMessage = true;
					
					// Subscribers to ChannelMessagePlayed are notified before NoteOn listeners.
					OnChannelMessagePlayed(new ChannelMessageEventArgs(cmOn));
					
					OnNoteOn(bytes[1], bytes[2]);
					break;
				case CommandEnum.NoteOff:
					var msgOff = new ChannelMessageBuilder();
					msgOff.Command = ChannelCommand.NoteOff;
					msgOff.Data1 = midiMessages[i].note;
					msgOff.Data2 = Mathf.RoundToInt(midiMessages[i].velocity * effectiveVolume);
					msgOff.MidiChannel = midiChannel == ChannelEnum.None ? 0 : (int)midiChannel;
					msgOff.Build();
					var cmOff = msgOff.Result;
					cmOff.TrackID = this.trackId;
					cmOff.MidiInMessage = true;
					
					OnChannelMessagePlayed(new ChannelMessageEventArgs(cmOff));
					
					OnNoteOff(bytes[1], bytes[2]);
					break;
				case CommandEnum.Controller:
					// The controller number selects a pedal, and its value decides the event: for
					// example, 64 raises the On event and 0 raises Off. Other controller numbers
					// raise nothing but are still echoed.
					switch (bytes[1])
					{
					case (byte)PedalEnum.right:
						if (bytes[2] > 0)
							OnRightPedalOn(PedalEnum.right, bytes[2]);
						else
							OnRightPedalOff(PedalEnum.right, bytes[2]);
						break;
					case (byte)PedalEnum.center:
						if (bytes[2] > 0)
							OnCenterPedalOn(PedalEnum.center, bytes[2]);
						else
							OnCenterPedalOff(PedalEnum.center, bytes[2]);
						break;
					case (byte)PedalEnum.left:
						if (bytes[2] > 0)
							OnLeftPedalOn(PedalEnum.left, bytes[2]);
						else
							OnLeftPedalOff(PedalEnum.left, bytes[2]);
						break;
					default:
						break;
					}
					break;
				default:
					break;
			}
		
			// Every fetched message is echoed, controllers included, and its third byte is
			// multiplied by effectiveVolume. The channel is ORed into the status byte.
			if (midiOut)
				MidiOut.SendShortMessage((byte)(bytes[0] | (midiChannel == ChannelEnum.None ? 0:(int)midiChannel)), bytes[1], (byte)(Mathf.RoundToInt(bytes[2]) * effectiveVolume)); // Thru
        }
	}
}
