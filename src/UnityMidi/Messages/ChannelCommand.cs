namespace UnityMidi.Messages
{
	/// <summary>
	/// The channel voice commands, valued as the command bits of their status byte.
	/// </summary>
	public enum ChannelCommand
	{
		NoteOff = 0x80,
		NoteOn = 0x90,
		PolyPressure = 0xA0,
		Controller = 0xB0,
		ProgramChange = 0xC0,
		ChannelPressure = 0xD0,
		PitchWheel = 0xE0
	}
}
