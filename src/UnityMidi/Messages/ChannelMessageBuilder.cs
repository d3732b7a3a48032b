namespace UnityMidi.Messages
{
	/// <summary>
	/// Collects the parts of a channel message; Build makes Result from them.
	/// </summary>
	public class ChannelMessageBuilder
	{
		public ChannelCommand Command { get; set; }

		public int MidiChannel { get; set; }

		public int Data1 { get; set; }

		public int Data2 { get; set; }

		public ChannelMessage Result { get; private set; }

		public void Build()
		{
			Result = new ChannelMessage(Command, MidiChannel, Data1, Data2);
		}
	}
}
