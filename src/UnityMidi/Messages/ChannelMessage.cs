namespace UnityMidi.Messages
{
	/// <summary>
	/// One channel voice message, with the track it came from.
	/// </summary>
	public class ChannelMessage
	{
		public ChannelMessage(ChannelCommand aCommand, int aMidiChannel, int aData1, int aData2)
		{
			Command = aCommand;
			MidiChannel = aMidiChannel;
			Data1 = aData1;
			Data2 = aData2;
		}

		public ChannelCommand Command { get; private set; }

		public int MidiChannel { get; private set; }

		public int Data1 { get; private set; }

		/// <summary>
		/// 0 for the commands that carry one data byte (program change, channel pressure).
		/// </summary>
		public int Data2 { get; private set; }

		/// <summary>
		/// The index of the track that the message came from.
		/// </summary>
		public int TrackID { get; set; }

		/// <summary>
		/// True for a message that came from a MIDI input device.
		/// </summary>
		public bool MidiInMessage { get; set; }

		/// <summary>
		/// A new array of status (command | channel), data1 and data2.
		/// </summary>
		public byte[] GetBytes()
		{
			return new byte[] { (byte)((int)Command | MidiChannel), (byte)Data1, (byte)Data2 };
		}
	}
}
