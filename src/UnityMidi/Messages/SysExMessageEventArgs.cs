using System;

namespace UnityMidi.Messages
{
	/// <summary>
	/// Raised for each system exclusive message that a sequence plays.
	/// </summary>
	public class SysExMessageEventArgs : EventArgs
	{
	}
}
