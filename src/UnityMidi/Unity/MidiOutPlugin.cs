/*
 * Wraps the native UnityMidiWIN32 library for MIDI output: listing devices, opening a port,
 * closing and sending short messages. MidiOut.SendShortMessage raises its event and then calls
 * SendShortMessage here. Init only sets initialized, while Close clears it and closes the device.
 * The finalizer silences and resets all 16 channels before disconnecting, so notes aren't left
 * sounding.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using UnityMidi;

namespace UnityMidi.Unity
{
	public class MidiOutPlugin
	{
		// Win32 imports from the native dll.
		
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiOutOpen", CharSet=CharSet.Ansi)]
		private static extern int MidiOutOpen(int port);
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiOutClose", CharSet=CharSet.Ansi)]
		private static extern void MidiOutClose();
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiOutCloseAll", CharSet=CharSet.Ansi)]
		private static extern void MidiOutCloseAll();
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiOutDeviceCount", CharSet=CharSet.Ansi)]
		private static extern int MidiOutDeviceCount();
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiOutDeviceName", CharSet=CharSet.Ansi)]
		private static extern string MidiOutDeviceName(int index);
		[DllImport ("UnityMidiWIN32", EntryPoint="MidiOutShortMessage", CharSet=CharSet.Ansi)]
		private static extern void MidiOutShortMessage(int command, int byte1, int byte2);
				
		//--------
		
		public static bool initialized = false;
		
		~MidiOutPlugin()
		{
			// These are sent while the device is still open, before DisconnectDevice.
			MidiOut.AllSoundOff();
			MidiOut.ResetAllControllers();
			DisconnectDevice();
		}
		
		//--Send a MIDI Short Message
		public static int SendShortMessage(byte Command, byte Data1, byte Data2)
		{
			// The native call returns nothing, so 1 is returned whatever happens.
			MidiOutShortMessage(Command, Data1, Data2);
			return 1;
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
		{	
			initialized = false;
			DisconnectDevice();
			return 1;
		}
		public static int ConnectDevice(int aDeviceIndex)
		{
			return MidiOutOpen(aDeviceIndex);
		}
		
		public static int DisconnectDevice()
		{
			MidiOutClose();
			// Returns 0 on every call.
			return 0;
		}
		public static string GetDeviceName(int aDeviceIndex)
		{
			return MidiOutDeviceName(aDeviceIndex);
		}
		public static int GetDeviceCount()
		{
			return MidiOutDeviceCount();
		}
		
	}
}
