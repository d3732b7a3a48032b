using System;

namespace UnityMidi.Processing
{
	/// <summary>
	/// Raised when playback goes on from a position past the start.
	/// </summary>
	public class ChasedEventArgs : EventArgs
	{
	}
}
