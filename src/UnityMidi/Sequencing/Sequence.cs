using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UnityMidi.Messages;

namespace UnityMidi.Sequencing
{
	/// <summary>
	/// A Standard MIDI File (format 0 or 1) in memory: its tracks' channel messages, sysex messages
	/// and tempo changes, merged in time order, with the tempo map that turns ticks into time.
	/// </summary>
	public class Sequence : IDisposable
	{
		/// <summary>
		/// One timed event: a channel message, a sysex message or a tempo change.
		/// </summary>
		internal class MidiEvent
		{
			public int Ticks;
			public ChannelMessage Message;
			public bool SysEx;
			public int Tempo;
			/// <summary>
			/// The time from the start, and the microseconds per tick in force after the event.
			/// </summary>
			public double Microseconds;
			public double PerTick;
		}

		private const int m_DefaultTempo = 500000;

		private int m_Division = 96;
		private int m_Count = 0;
		private int m_Length = 0;
		private List<MidiEvent> m_Events = new List<MidiEvent>();

		public event ProgressChangedEventHandler LoadProgressChanged;
		public event EventHandler<AsyncCompletedEventArgs> LoadCompleted;

		public int Format { get; set; }

		/// <summary>
		/// The number of tracks.
		/// </summary>
		public int Count
		{
			get { return m_Count; }
		}

		internal List<MidiEvent> Events
		{
			get { return m_Events; }
		}

		/// <summary>
		/// The length in ticks: the end of the longest track.
		/// </summary>
		public int GetLength()
		{
			return m_Length;
		}

		/// <summary>
		/// Reads a Standard MIDI File and replaces what was loaded before; throws on data that is
		/// not a MIDI file.
		/// </summary>
		public void LoadFromMemoryStream(MemoryStream aStream)
		{
			BinaryReader reader = new BinaryReader(aStream);

			if (ReadChunkId(reader) != "MThd")
			{
				throw new InvalidDataException("Not a Standard MIDI File: no MThd header.");
			}
			int headerLength = ReadInt(reader, 4);
			int format = ReadInt(reader, 2);
			int trackCount = ReadInt(reader, 2);
			int division = ReadInt(reader, 2);
			aStream.Seek(headerLength - 6, SeekOrigin.Current);

			List<MidiEvent> events = new List<MidiEvent>();
			int length = 0;

			for (int track = 0; track < trackCount; track++)
			{
				string id = ReadChunkId(reader);
				int chunkLength = ReadInt(reader, 4);
				if (id != "MTrk")
				{
					aStream.Seek(chunkLength, SeekOrigin.Current);
					track--;
					continue;
				}
				length = Math.Max(length, ReadTrack(reader, aStream.Position + chunkLength, track, events));

				if (LoadProgressChanged != null)
				{
					LoadProgressChanged(this, new ProgressChangedEventArgs((track + 1) * 100 / trackCount, null));
				}
			}

			Format = format;
			m_Division = division;
			m_Count = trackCount;
			m_Length = length;
			// OrderBy is a stable sort: events of the same tick stay in track order, then file order.
			m_Events = events.OrderBy(midiEvent => midiEvent.Ticks).ToList();

			// Each event's time, by the tempo in force before it; a tempo change sets the one after.
			double perTick = MicrosecondsPerTick(m_DefaultTempo);
			MidiEvent previous = new MidiEvent();
			foreach (MidiEvent midiEvent in m_Events)
			{
				midiEvent.Microseconds = previous.Microseconds + (midiEvent.Ticks - previous.Ticks) * perTick;
				perTick = midiEvent.Tempo > 0 ? MicrosecondsPerTick(midiEvent.Tempo) : perTick;
				midiEvent.PerTick = perTick;
				previous = midiEvent;
			}

			if (LoadCompleted != null)
			{
				LoadCompleted(this, new AsyncCompletedEventArgs(null, false, null));
			}
		}

		/// <summary>
		/// Reads one track's events up to anEnd; returns the track's end in ticks.
		/// </summary>
		private static int ReadTrack(BinaryReader aReader, long anEnd, int aTrack, List<MidiEvent> anEvents)
		{
			Stream stream = aReader.BaseStream;
			int ticks = 0;
			int status = 0;

			while (stream.Position < anEnd)
			{
				ticks += ReadVariableLength(aReader);
				int first = aReader.ReadByte();

				if (first < 0x80)
				{
					// running status: the first byte is already data
					if (status == 0)
					{
						throw new InvalidDataException("Data byte without a status in track " + aTrack + ".");
					}
				}
				else
				{
					status = first;
					if (status < 0xF0)
					{
						first = aReader.ReadByte();
					}
				}

				if (status < 0xF0)
				{
					ChannelCommand command = (ChannelCommand)(status & 0xF0);
					bool oneDataByte = command == ChannelCommand.ProgramChange || command == ChannelCommand.ChannelPressure;
					int data2 = oneDataByte ? 0 : aReader.ReadByte();
					ChannelMessage message = new ChannelMessage(command, status & 0x0F, first, data2);
					message.TrackID = aTrack;
					anEvents.Add(new MidiEvent { Ticks = ticks, Message = message });
				}
				else if (status == 0xFF)
				{
					int type = aReader.ReadByte();
					byte[] data = aReader.ReadBytes(ReadVariableLength(aReader));
					status = 0;
					if (type == 0x51 && data.Length == 3)
					{
						anEvents.Add(new MidiEvent { Ticks = ticks, Tempo = data[0] << 16 | data[1] << 8 | data[2] });
					}
					else if (type == 0x2F)
					{
						break;
					}
				}
				else
				{
					// sysex (F0) or its continuation (F7)
					aReader.ReadBytes(ReadVariableLength(aReader));
					status = 0;
					anEvents.Add(new MidiEvent { Ticks = ticks, SysEx = true });
				}
			}
			stream.Position = anEnd;
			return ticks;
		}

		private static string ReadChunkId(BinaryReader aReader)
		{
			byte[] id = aReader.ReadBytes(4);
			return id.Length == 4 ? System.Text.Encoding.ASCII.GetString(id) : string.Empty;
		}

		private static int ReadInt(BinaryReader aReader, int aByteCount)
		{
			int value = 0;
			for (int a = 0; a < aByteCount; a++)
			{
				value = value << 8 | aReader.ReadByte();
			}
			return value;
		}

		private static int ReadVariableLength(BinaryReader aReader)
		{
			int value = 0;
			int next;
			do
			{
				next = aReader.ReadByte();
				value = value << 7 | (next & 0x7F);
			}
			while ((next & 0x80) != 0);
			return value;
		}

		/// <summary>
		/// Microseconds from the start to aTicks, by the division and the tempo changes before it.
		/// </summary>
		internal double TicksToMicroseconds(int aTicks)
		{
			MidiEvent last = m_Events.LastOrDefault(midiEvent => midiEvent.Ticks <= aTicks);
			return last == null ? aTicks * MicrosecondsPerTick(m_DefaultTempo) : last.Microseconds + (aTicks - last.Ticks) * last.PerTick;
		}

		/// <summary>
		/// The tick reached aMicroseconds after the start; the inverse of TicksToMicroseconds.
		/// </summary>
		internal int MicrosecondsToTicks(double aMicroseconds)
		{
			MidiEvent last = m_Events.LastOrDefault(midiEvent => midiEvent.Microseconds <= aMicroseconds);
			return last == null ? (int)(aMicroseconds / MicrosecondsPerTick(m_DefaultTempo)) : last.Ticks + (int)((aMicroseconds - last.Microseconds) / last.PerTick);
		}

		/// <summary>
		/// A positive division counts ticks per quarter note at the tempo; a negative one is SMPTE:
		/// frames per second in its high byte, ticks per frame in its low byte.
		/// </summary>
		private double MicrosecondsPerTick(int aTempo)
		{
			if ((m_Division & 0x8000) != 0)
			{
				return 1000000.0 / (-(sbyte)(m_Division >> 8) * (m_Division & 0xFF));
			}
			return (double)aTempo / m_Division;
		}

		public void Dispose()
		{
			m_Events = new List<MidiEvent>();
			m_Count = 0;
			m_Length = 0;
		}
	}
}
