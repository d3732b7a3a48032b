using UnityEngine;
using System;
using System.Collections.Generic;
using UnityMidi;

namespace UnityMidi.Unity
{
	/// <summary>
	/// Drains the native input queue once per frame and keeps each note's last velocity.
	/// </summary>
	public static class MidiIn
	{
		//------------------------------
		#region Variables

		private static List<MidiMessage> m_Messages = new List<MidiMessage>();
		/// <summary>
		/// Indexed by the raw note byte; 256 entries cover any byte value, so a note from the
		/// device can never fall outside the array.
		/// </summary>
		private static float[] m_Velocity = new float[256];

		private static int m_LastFetch =1;

		#endregion
		//------------------------------
		#region Methods

		public static MidiMessage[] Fetch()
		{
			// only once per frame
			if(m_LastFetch == Time.frameCount)
				return messages;
			// Any later call in the same frame returns the batch already collected instead of
			// draining the queue again.
			m_LastFetch = Time.frameCount;

			// clear all 
			m_Messages.Clear();

			// do we have any messages?
			MidiMessage message;
			// PopMessage returns 1 while messages remain and 0 once the queue is empty, which ends
			// the loop.
			while( MidiInPlugin.PopMessage(out message) > 0)
			{
				m_Messages.Add(message);

				// keep track of velocity of note
				if(message.command == CommandEnum.NoteOn)
					m_Velocity[message.note] = message.velocity;
				else if(message.command == CommandEnum.NoteOff)
					m_Velocity[message.note] = 0f;
			}

			return messages;
		}

		public static float GetNoteVelocity(int index)
		{
			// Fetch runs first so the value includes this frame's messages. Calling this for many
			// notes in one frame still drains the queue only once.
			Fetch();
			return m_Velocity[index];
		}

		#endregion
		//------------------------------
		#region Properties

		public static MidiMessage[] messages
		{
			get{
				// convert from List -> Array for returning results
				MidiMessage[] results = new MidiMessage[m_Messages.Count];
				// Returns a new array on every read, so callers cannot change the internal list,
				// but each read allocates.
				for (int i=0; i<m_Messages.Count; ++i) results[i] = m_Messages[i];
				return results;
			}
		}

		#endregion
		//------------------------------
		#region Private/Protected functions

		private static void ResetVelocity()
		{
			for (int i=0; i<m_Velocity.Length; ++i)
				m_Velocity[i] = 0f;
		}
		#endregion
	}

	/// <summary>
	/// Builds MIDI short messages on the default channel and raises the matching events before
	/// sending.
	/// </summary>
	public static class MidiOut 
	{
		#region Events
		
		// Event Stuff
		// http://msdn.microsoft.com/en-us/library/awbftdfh(v=vs.100).aspx
		
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever a MIDI Short Message is sent.
		/// </summary>
		/// <param name="command">the command byte for the Short Message</param>
		/// <param name="data1">the first data byte for the Short Message</param>
		/// <param name="data2">the second data byte for the Short Message</param>
		public delegate void ShortMessageEventDelegate(byte command, byte data1, byte data2);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever the setting for the instrument is changed.
		/// </summary>
		/// <param name="channel">channel the instrument is set for</param>
		/// <param name="instrument">the instrument for that channel</param>
		public delegate void InstrumentEventDelegate1(ChannelEnum channel, byte instrument);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever the setting for the instrument is changed.
		/// </summary>
		/// <param name="channel">channel the instrument is set for</param>
		/// <param name="instrument">the instrument for that channel</param>
		public delegate void InstrumentEventDelegate2(ChannelEnum channel, ProgramEnum instrument);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever a NoteOn message is sent via NoteOn()
		/// </summary>
		/// <param name="channel">the channel the Note was sent to</param>
		/// <param name="note">the note sent</param>
		/// <param name="volume">the volume of the note</param>
		public delegate void NoteOnEventDelegate1(ChannelEnum channel, byte note, byte volume);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever a NoteOn message is sent via NoteOn() with a note, accidental and octave
		/// </summary>
		/// <param name="channel">the channel the Note was sent to</param>
		/// <param name="note">the note sent</param>
		/// <param name="accidental">the accidental sent</param>
		/// <param name="octave">the octave sent</param>
		/// <param name="volume">the volume of the note</param>
		public delegate void NoteOnEventDelegate2(ChannelEnum channel, NoteEnum note, AccidentalEnum accidental, OctaveEnum octave, byte volume);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever a NoteOff message is sent via NoteOff()
		/// </summary>
		/// <param name="channel">the channel the Note was sent to</param>
		/// <param name="note">the note sent</param> 
		public delegate void NoteOffEventDelegate1(ChannelEnum channel, byte note);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever a NoteOff message is sent via NoteOff() with a note, accidental and octave
		/// </summary>
		/// <param name="channel">the channel the Note was sent to</param>
		/// <param name="note">the note sent</param>
		/// <param name="accidental">the accidental sent</param>
		/// <param name="octave">the octave sent</param>
		public delegate void NoteOffEventDelegate2(ChannelEnum channel, NoteEnum note, AccidentalEnum accidental, OctaveEnum octave);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever a Control is sent
		/// </summary>
		/// <param name="channel">the channel the Control was sent to</param>
		/// <param name="control">the control</param>
		/// <param name="controlvalue">the value for control</param>
		public delegate void ControlEventDelegate1(ChannelEnum channel, byte control, byte controlvalue);
		/// <summary>
		/// MidiOut delegate for handling events.
		/// This is called whenever a Control is sent
		/// </summary>
		/// <param name="channel">the channel the Control was sent to</param>
		/// <param name="control">the control</param>
		/// <param name="controlvalue">the value for control</param>
		public delegate void ControlEventDelegate2(ChannelEnum channel, ControlEnum control, byte controlvalue);
		
		/// <summary>
		/// MidiOut event.
		/// This is called whenever a MIDI Short Message is sent.
		/// </summary>
		public static event ShortMessageEventDelegate ShortMessageEvent;	
		/// <summary>
		/// MidiOut event.
		/// This is called whenever the setting for the instrument is changed.
		/// </summary>
		public static event InstrumentEventDelegate1 InstrumentEvent1;
		/// <summary>
		/// MidiOut event.
		/// This is called whenever the setting for the instrument is changed.
		/// </summary>
		public static event InstrumentEventDelegate2 InstrumentEvent2;
		/// <summary>
		/// MidiOut event.
		/// This is called whenever a NoteOn message is sent via NoteOn()
		/// </summary>
		public static event NoteOnEventDelegate1 NoteOnEvent1;
		/// <summary>
		/// MidiOut event.
		/// This is called whenever a NoteOn message is sent via NoteOn() with a note, accidental and octave
		/// </summary>
		public static event NoteOnEventDelegate2 NoteOnEvent2;
		/// <summary>
		/// MidiOut event.
		/// This is called whenever a NoteOff message is sent via NoteOff()
		/// </summary>
		public static event NoteOffEventDelegate1 NoteOffEvent1;
		/// <summary>
		/// MidiOut event.
		/// This is called whenever a NoteOff message is sent via NoteOff() with a note, accidental and octave
		/// </summary>
		public static event NoteOffEventDelegate2 NoteOffEvent2;
		/// <summary>
		/// MidiOut event.
		/// This is called whenever a Control is sent
		/// </summary>
		public static event ControlEventDelegate1 ControlEvent1;
		/// <summary>
		/// MidiOut event.
		/// This is called whenever a Control is sent
		/// </summary>
		public static event ControlEventDelegate2 ControlEvent2;

		//called when a MidiOut.ShortMessageEvent event happens
		private static void OnShortMessageEvent(byte command, byte data1, byte data2)
		{
			// An event with no subscribers is null, so it is invoked only when something is
			// attached.
			if (ShortMessageEvent != null) ShortMessageEvent(command, data1, data2);
		}
		//called when a MidiOut.InstrumentEvent1 event happens
		private static void OnInstrumentEvent1(ChannelEnum channel, byte instrument)
		{	
			if (InstrumentEvent1 != null) InstrumentEvent1(channel, instrument);
		}
		//called when a MidiOut.InstrumentEvent2 event happens
		private static void OnInstrumentEvent2(ChannelEnum channel, ProgramEnum instrument)
		{			
			if (InstrumentEvent2 != null) InstrumentEvent2(channel, instrument);
		}
		//called when a MidiOut.NoteOnEvent1 event happens
		private static void OnNoteOnEvent1(ChannelEnum channel, byte note, byte volume)
		{
			if (NoteOnEvent1 != null) NoteOnEvent1(channel, note, volume);
		}
		//called when a MidiOut.NoteOnEvent2 event happens
		private static void OnNoteOnEvent2(ChannelEnum channel, NoteEnum note, AccidentalEnum accidental, OctaveEnum octave, byte volume)
		{
			if (NoteOnEvent2 != null) NoteOnEvent2(channel, note, accidental, octave, volume);
		}
		//called when a MidiOut.NoteOffEvent1 event happens
		private static void OnNoteOffEvent1(ChannelEnum channel, byte note)
		{
			if (NoteOffEvent1 != null) NoteOffEvent1(channel, note);
		}
		//called when a MidiOut.NoteOffEvent2 event happens
		private static void OnNoteOffEvent2(ChannelEnum channel, NoteEnum note, AccidentalEnum accidental, OctaveEnum octave)
		{       			
			if (NoteOffEvent2 != null) NoteOffEvent2(channel, note, accidental, octave);
		}
		//called when a MidiOut.ControlEvent1 event happens
		private static void OnControlEvent1(ChannelEnum channel, byte control, byte controlvalue)
		{			
			if (ControlEvent1 != null) ControlEvent1(channel, control, controlvalue);
		}
		//called when a MidiOut.ControlEvent2 event happens
		private static void OnControlEvent2(ChannelEnum channel, ControlEnum control, byte controlvalue)
		{				
			if (ControlEvent2 != null) ControlEvent2(channel, control, controlvalue);
		}
		
		#endregion
		
		#region MIDI methods		
		
		//--Set Default Channel	
		/// <summary>
		/// Set the default channel that will be used for messages.
		/// This can be also be changed on an individual message basis since it is an argument.
		/// 
		/// NOTE: ChannelEnum.None means that all channel messages will be ignored (i.e. SetInstrument(), NoteOn(), NoteOff())
		/// </summary>
		public static ChannelEnum channel = 0;
		/// <summary>
		/// Set the default channel that will be used for messages.
		/// This can be also be changed on an individual message basis since it is an argument.
		/// 
		/// NOTE: ChannelEnum.None means that all channel messages will be ignored (i.e. SetInstrument(), NoteOn(), NoteOff())
		/// </summary>
		/// <param name="aChannel">ChannelEnum representing the channel that will be used for default channel messages.</param>
		/// <returns>0 (meaning either success or error)</returns>
		public static int SetChannel(ChannelEnum aChannel)
		{
			// Always returns 0; no value of the channel is rejected here.
			channel = aChannel;		
			return 0;
		}

		//--Set Instrument
		/// <summary>
		/// Set the instrument for the specified channel.
		/// </summary>
		/// <param name="anInstrument">the instrument (Program enum) desired</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int SetInstrument(ProgramEnum anInstrument)
		{
			// Channel None returns before any event is raised, so subscribers see nothing either.
			if (channel == ChannelEnum.None) return 0;
			OnInstrumentEvent2(channel, anInstrument);
			// Program Change status is 0xC0 with the channel in the low four bits, e.g. channel 2
			// gives 0xC2. The channel value must be 0–15, or the OR changes the status nibble. The
			// trailing 0 fills the unused second data byte.
			return SendShortMessage((byte)((int)CommandEnum.Program|(int)channel), (byte)anInstrument, 0);
		}
		/// <summary>
		/// Set the instrument for the specified channel.
		/// </summary>
		/// <param name="anInstrument">the instrument id desired (see MidiMap)</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int SetInstrument(byte anInstrument)
		{
			if (channel == ChannelEnum.None) return 0;
			OnInstrumentEvent1(channel, anInstrument);
			// Same as the ProgramEnum overload, but raises InstrumentEvent1 with the raw program
			// number.
			return SendShortMessage((byte)((int)CommandEnum.Program|(int)channel), anInstrument, 0);
		}

		//--NoteOn
		/// <summary>
		/// NoteOn (using the note's mapped value)
		/// </summary>
		/// <param name="aNoteIndex">the mapped value of the note (see MidiMap)</param>
		/// <param name="aVolume">the volume of the note</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int NoteOn(byte aNoteIndex, byte aVolume)
		{
			if (channel == ChannelEnum.None) return 0;
			OnNoteOnEvent1(channel, aNoteIndex, aVolume);
			// Note On status is 0x90 with the channel in the low four bits; the volume goes out as
			// the velocity byte.
			return SendShortMessage((byte)((int)CommandEnum.NoteOn|(int)channel), aNoteIndex, aVolume);
		}
		/// <summary>
		/// NoteOn
		/// </summary>
		/// <param name="aNote">the Note representing the note (C, D, E, etc.)</param>
		/// <param name="anAccidental">the Accidental representing the accidental for the note (Natural, Flat, Sharp)</param>
		/// <param name="anOctave">the Octave representing the octave for the note (-1, 0, 1, 2, etc.)</param>
		/// <param name="aVolume">the volume of the note</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int NoteOn(NoteEnum aNote, AccidentalEnum anAccidental, OctaveEnum anOctave, byte aVolume)
		{
			if (channel == ChannelEnum.None) return 0;
			// Note index is note + accidental + octave * 12 + 24, with OctaveEnum.None treated as
			// octave 3. For example, values 0, 0 and 3 give 0 + 0 + 36 + 24 = 60. The byte cast
			// wraps any sum above 255.
			byte noteindex = (byte)((int)aNote + (int)anAccidental + (anOctave == OctaveEnum.None ? 3 : (int)anOctave)*12 + 24);
			// This raises NoteOnEvent2, then the byte overload raises NoteOnEvent1 and
			// ShortMessageEvent, so one call fires three events.
			OnNoteOnEvent2(channel, aNote, anAccidental, anOctave, aVolume);
			return NoteOn(noteindex, aVolume);
		}

		//--NoteOff
		/// <summary>
		/// NoteOff (using the note's mapped value)
		/// </summary>
		/// <param name="aNoteIndex">the mapped value of the note (see MidiMap)</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int NoteOff(byte aNoteIndex)
		{
			if (channel == ChannelEnum.None) return 0;
			OnNoteOffEvent1(channel, aNoteIndex);
			// Note Off status is 0x80 with the channel in the low four bits, sent with release
			// velocity 0.
			return SendShortMessage((byte)((int)CommandEnum.NoteOff|(int)channel), aNoteIndex, 0);
		}
		/// <summary>
		/// NoteOff
		/// </summary>
		/// <param name="aNote">the Note representing the note (C, D, E, etc.)</param>
		/// <param name="anAccidental">the Accidental representing the accidental for the note (Natural, Flat, Sharp)</param>
		/// <param name="anOctave">the Octave representing the octave for the note (-1, 0, 1, 2, etc.)</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int NoteOff(NoteEnum aNote, AccidentalEnum anAccidental, OctaveEnum anOctave)
		{
			if (channel == ChannelEnum.None) return 0;
			byte noteindex = (byte)((int)aNote + (int)anAccidental + (anOctave == OctaveEnum.None ? 3 : (int)anOctave)*12 + 24);
			// Raises NoteOffEvent2 here, then NoteOffEvent1 and ShortMessageEvent inside the byte
			// overload.
			OnNoteOffEvent2(channel, aNote, anAccidental, anOctave);
			return NoteOff(noteindex);
		}

		//--Pedals
		/// <summary>
		/// Pedal
		/// According to MIDI specification, Pedals are to be between 64 (0%) and 127(100%)
		/// </summary>
		/// <param name="aPedal">byte representing the mapped value of the Pedal</param>
		/// <param name="aValue">the value for the Pedal</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int Pedal(byte aPedal, byte aValue)
		{
			if (channel == ChannelEnum.None) return 0;
			// Pedals go out as Control Change (0xB0) but raise no control event, only
			// ShortMessageEvent.
			return SendShortMessage((byte)((int)CommandEnum.Controller|(int)channel), aPedal, aValue);
		}
		/// <summary>
		/// Pedal
		/// </summary>
		/// <param name="aPedal">The Pedal id desired</param>
		/// <param name="aValue">the value for the Pedal</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int Pedal(PedalEnum aPedal, byte aValue)
		{
			if (channel == ChannelEnum.None) return 0;
			return SendShortMessage((byte)((int)CommandEnum.Controller|(int)channel), (byte)aPedal, aValue);
		}

		//--Controls
		/// <summary>
		/// SendControl using the mapped value of the Control (see MidiMap)
		/// </summary>
		/// <param name="aControl">the mapped value of the control</param>
		/// <param name="aValue">the value for the control</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int SendControl(ControlEnum aControl, byte aValue)
		{
			if (channel == ChannelEnum.None) return 0;
			OnControlEvent2(channel, aControl, aValue);
			return SendShortMessage((byte)((int)CommandEnum.Controller|(int)channel), (byte)aControl, aValue);
		}
		/// <summary>
		/// SendControl
		/// </summary>
		/// <param name="aControl">the control</param>
		/// <param name="aValue">the value for the control</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int SendControl(byte aControl, byte aValue)
		{			
			if (channel == ChannelEnum.None) return 0;
			OnControlEvent1(channel, aControl, aValue);
			return SendShortMessage((byte)((int)CommandEnum.Controller|(int)channel), aControl, aValue);
		}

		//--Sound Off Functions
		/// <summary>
		/// AllSoundOff
		/// This is a channel message (i.e. it ignores the channel set and
		/// sends All Sound Off to all 16 channels)
		/// </summary>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int AllSoundOff()
		{
			int result = 0;
			// Sends to all 16 channels whatever the default channel is.
			for (int i = 0; i < 16; i++)
			{
				result = SendShortMessage((byte)((int)CommandEnum.Controller|i), (byte)ControlEnum.AllSoundOff, 0);
			}
			// Only the result of the last of the 16 sends is returned.
			return result;
		}

		//--Reset All Controllers
		/// <summary>
		/// ResetAllControllers
		/// This is a channel message (i.e. it ignores the channel set and
		/// sends Reset All Controllers to all 16 channels)
		/// </summary>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int ResetAllControllers()
		{
			int result = 0;
			for (int i = 0; i < 16; i++)
			{
				result = SendShortMessage((byte)((int)CommandEnum.Controller|i), (byte)ControlEnum.ResetAllControllers, 0);
			}			
			return result;
		}		
		
		/// <summary>
		/// Sends a Short Midi Message. This is a low-level method.
		/// </summary>
		/// <param name="aCommand">the first byte of midi message (Command + Channel)</param>
		/// <param name="aData1">the second byte of midi message</param>
		/// <param name="aData2">the third byte of midi message</param>
		/// <returns>MidiOutPlugin.SendShortMessage()'s flag</returns>
		public static int SendShortMessage(byte aCommand, byte aData1, byte aData2)
		{
			// The event is raised before the native send, so subscribers see every message that
			// leaves through MidiOut, including those built by the helpers above.
			OnShortMessageEvent(aCommand, aData1, aData2);
			return MidiOutPlugin.SendShortMessage(aCommand, aData1, aData2);
		}
		
		#endregion
	}
}
