using System;

namespace UnityMidi.Processing
{
	/// <summary>
	/// Raised when a playing sequencer halts.
	/// </summary>
	public class StoppedEventArgs : EventArgs
	{
	}
}
