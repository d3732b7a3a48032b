using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityMidi.Messages;
using UnityMidi.Processing;

namespace UnityMidi.Sequencing
{
	/// <summary>
	/// Plays a Sequence in real time on a thread of its own, raising each event at its time.
	/// </summary>
	public class Sequencer : IDisposable
	{
		private readonly object m_Lock = new object();
		private readonly Stopwatch m_Clock = new Stopwatch();

		private Sequence m_Sequence;
		private Thread m_Thread;
		private bool m_Playing = false;
		/// <summary>
		/// Where a stopped sequencer stands, and the first event that it has not played (-1: the
		/// first at m_Position, found when playback starts).
		/// </summary>
		private int m_Position = 0;
		private int m_NextIndex = 0;
		private double m_StartMicroseconds = 0;

		public event EventHandler PlayingCompleted;
		public event EventHandler<ChannelMessageEventArgs> ChannelMessagePlayed;
		public event EventHandler<SysExMessageEventArgs> SysExMessagePlayed;
		public event EventHandler<StoppedEventArgs> Stopped;
		public event EventHandler<ChasedEventArgs> Chased;

		public Sequence Sequence
		{
			set
			{
				Halt();
				m_Sequence = value;
				Position = 0;
			}
		}

		/// <summary>
		/// The position in ticks; setting it while playing moves playback there.
		/// </summary>
		public int Position
		{
			get
			{
				lock (m_Lock)
				{
					return m_Playing ? CurrentTicks() : m_Position;
				}
			}
			set
			{
				bool playing = Halt();
				lock (m_Lock)
				{
					m_Position = value;
					m_NextIndex = -1;
				}
				if (playing)
				{
					Play();
				}
			}
		}

		/// <summary>
		/// Plays from the beginning.
		/// </summary>
		public void Start()
		{
			Halt();
			Position = 0;
			Play();
		}

		/// <summary>
		/// A playing sequencer halts where it is and raises Stopped; a stopped one does nothing.
		/// </summary>
		public void Stop()
		{
			if (Halt() && Stopped != null)
			{
				Stopped(this, new StoppedEventArgs());
			}
		}

		/// <summary>
		/// Plays on from Position, with the tempo in force there.
		/// </summary>
		public void Continue()
		{
			if (m_Playing == false)
			{
				Play();
			}
		}

		public void Dispose()
		{
			Halt();
		}

		private void Play()
		{
			if (m_Position > 0 && Chased != null)
			{
				Chased(this, new ChasedEventArgs());
			}
			lock (m_Lock)
			{
				List<Sequence.MidiEvent> events = m_Sequence.Events;
				if (m_NextIndex < 0)
				{
					m_NextIndex = events.FindIndex(midiEvent => midiEvent.Ticks >= m_Position);
					m_NextIndex = m_NextIndex < 0 ? events.Count : m_NextIndex;
				}
				m_Playing = true;
				m_StartMicroseconds = m_Sequence.TicksToMicroseconds(m_Position);
				m_Clock.Restart();
				m_Thread = new Thread(Run);
				m_Thread.IsBackground = true;
				m_Thread.Start();
			}
		}

		/// <summary>
		/// Ends playback and keeps its position; returns whether it was playing.
		/// </summary>
		private bool Halt()
		{
			Thread thread;
			lock (m_Lock)
			{
				if (m_Playing == false)
				{
					return false;
				}
				List<Sequence.MidiEvent> events = m_Sequence.Events;
				m_Position = m_NextIndex < events.Count ? Math.Min(CurrentTicks(), events[m_NextIndex].Ticks) : CurrentTicks();
				m_Playing = false;
				thread = m_Thread;
				Monitor.PulseAll(m_Lock);
			}
			if (thread != Thread.CurrentThread)
			{
				thread.Join();
			}
			return true;
		}

		private int CurrentTicks()
		{
			return Math.Min(m_Sequence.MicrosecondsToTicks(m_StartMicroseconds + m_Clock.Elapsed.TotalMilliseconds * 1000), m_Sequence.GetLength());
		}

		/// <summary>
		/// The playback thread: waits for each event's time, takes the event under the lock and
		/// raises it outside, then completes at the end of the longest track.
		/// </summary>
		private void Run()
		{
			List<Sequence.MidiEvent> events = m_Sequence.Events;
			double end = m_Sequence.TicksToMicroseconds(m_Sequence.GetLength());

			while (true)
			{
				Sequence.MidiEvent midiEvent;
				lock (m_Lock)
				{
					if (m_Playing == false || m_Thread != Thread.CurrentThread)
					{
						return;
					}
					double due = (m_NextIndex < events.Count ? events[m_NextIndex].Microseconds : end) - m_StartMicroseconds;
					double wait = due - m_Clock.Elapsed.TotalMilliseconds * 1000;
					if (wait > 0)
					{
						Monitor.Wait(m_Lock, TimeSpan.FromMilliseconds(Math.Ceiling(wait / 1000)));
						continue;
					}
					if (m_NextIndex == events.Count)
					{
						m_Playing = false;
						m_Position = m_Sequence.GetLength();
						break;
					}
					midiEvent = events[m_NextIndex++];
				}

				if (midiEvent.Message != null && ChannelMessagePlayed != null)
				{
					ChannelMessagePlayed(this, new ChannelMessageEventArgs(midiEvent.Message));
				}
				else if (midiEvent.SysEx && SysExMessagePlayed != null)
				{
					SysExMessagePlayed(this, new SysExMessageEventArgs());
				}
			}

			if (PlayingCompleted != null)
			{
				PlayingCompleted(this, EventArgs.Empty);
			}
		}
	}
}
