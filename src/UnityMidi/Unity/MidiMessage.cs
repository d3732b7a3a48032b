/*
 * Holds one three-byte MIDI short message and decodes it: the command from the status byte's upper
 * nibble, note and velocity from the two data bytes.
 */
using UnityEngine;
using System;

namespace UnityMidi.Unity
{
	public struct MidiMessage 
	{
		//------------------------------
		#region Variables
		
		public byte m_Command;   // command will be first 4 bits of byte 0 
		public byte m_Data0;     // second and third byte of the message
		public byte m_Data1;
		
		private System.IntPtr connection;

		#endregion
		//------------------------------
		#region Properties
		
		public CommandEnum command
		{
			get{ 
				// buid in capability to optimize for speed later		
				int cmd = m_Command >> 4;
				// Any unlisted nibble, such as 14 for pitch bend, reports NoteOff.
				CommandEnum returned = CommandEnum.NoteOff;
				switch(cmd)
				{
				case 8: 
					returned = CommandEnum.NoteOff;
					break;
				case 9: 
					// Note On with velocity 0 counts as Note Off, as MIDI allows.
					if(m_Data1 == 0)
						returned = CommandEnum.NoteOff;
					else
						returned = CommandEnum.NoteOn;
					break;
				case 11: 
					returned = CommandEnum.Controller;
					break;
				case 12: 
					returned = CommandEnum.Program; 
					break;
				}
				return returned;
			}
		}

		public int note
		{
			get{ return m_Data0; }
		}

		public int velocity
		{
			get{ return m_Data1; }
		}

		public void GetBytes(out byte[] bytes)
		{
			// The fourth byte is left at 0.
			bytes = new byte[4];
			bytes[0] = m_Command;
			bytes[1] = m_Data0;
			bytes[2] = m_Data1;
		}

		public float normalizedVelocity
		{
			// Divides by 128, so the maximum 127 gives about 0.992 and never 1.
			get{ return m_Data1/128f; }
		}

		#endregion
	}
}
