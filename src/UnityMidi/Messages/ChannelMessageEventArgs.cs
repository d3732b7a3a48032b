/*
 * Carries one played channel message to handlers of Sequencer's ChannelMessagePlayed event.
 */
using System;

namespace UnityMidi.Messages
{
	public class ChannelMessageEventArgs : EventArgs
	{
		public ChannelMessageEventArgs(ChannelMessage aMessage)
		{
			Message = aMessage;
		}

		public ChannelMessage Message { get; private set; }
	}
}
