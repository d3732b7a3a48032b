/*
 * Wraps the native UnityMidiWIN32 library for MIDI input: listing devices, opening a port by
 * index, closing, and taking queued messages. PopMessage pulls one packed 32-bit message from the
 * native queue and splits its low three bytes into a MidiMessage's status and two data bytes,
 * returning 1, or 0 when the queue is empty; MidiIn.Fetch calls it until it returns 0. Init only
 * sets initialized, while Close clears it and also closes the native device.
 */
using UnityEngine;
using System;
using System.Text;
using System.Runtime.InteropServices;
using UnityMidi;

namespace UnityMidi.Unity
{
	public class MidiInPlugin
	{
		// Win32 imports from the native dll.
		
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiInOpen", CharSet=CharSet.Ansi)]
		private static extern int MidiInOpen(int port);
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiInClose", CharSet=CharSet.Ansi)]
		private static extern void MidiInClose();
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiInCloseAll", CharSet=CharSet.Ansi)]
		private static extern void MidiInCloseAll();
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiInDeviceCount", CharSet=CharSet.Ansi)]
		private static extern int MidiInDeviceCount();
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiInDeviceName", CharSet=CharSet.Ansi)]
		private static extern string MidiInDeviceName(int index);
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiInPopMessage", CharSet=CharSet.Ansi)]
		private static extern int MidiInPopMessage(out MidiMessageWIN message);
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiInMessageCount", CharSet=CharSet.Ansi)]
		private static extern int MidiInMessageCount();
		
		

	    /// <summary>
	    /// Layout must match the packed 32-bit value the native call writes.
	    /// </summary>
	    struct MidiMessageWIN
        {
            public uint data;
        }
			
		//--------
		
		public static bool initialized = false;

		/// <summary>
		/// Closes the native device when an instance is collected.
		/// </summary>
		~MidiInPlugin()
		{
			Close();
		}

		//--Initialize and Close
		//Currently Init() only really sets up the system for current disconnection, but other 
		//stuff can be initialized as well if needed later.
		public static int Init()
		{
			initialized = true;
			return 1;
		}
	
		public static int Close()
		{	initialized = false;
			DisconnectDevice();
			return 1;
		}
		public static int ConnectDevice(int aDeviceIndex)
		{
			return MidiInOpen(aDeviceIndex);
		}

		public static int DisconnectDevice()
		{
			MidiInClose();
			return 0;
		}
		public static string GetDeviceName(int aDeviceIndex)
		{
			return MidiInDeviceName(aDeviceIndex);
		}
		public static int GetDeviceCount()
		{
			return MidiInDeviceCount();
		}

		public static int PopMessage(out MidiMessage aMidiMessage)
		{
			// An out parameter must be set on every path, so an empty queue yields a zeroed
			// message.
			aMidiMessage = new MidiMessage();
			
			MidiMessageWIN rawmsg;
			if (MidiInPopMessage(out rawmsg) != 0)
			{
				// Byte order follows the machine; on little-endian hardware a packed 0x00403C90
				// gives 0x90, 0x3C and 0x40, that is status, note 60 and velocity 64.
				byte[] data = BitConverter.GetBytes(rawmsg.data);
				aMidiMessage.m_Command = data[0];
				aMidiMessage.m_Data0   = data[1];
				aMidiMessage.m_Data1   = data[2];
				return 1;
			}
			
			return 0;
		}
		
	}
}
