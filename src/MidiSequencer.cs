/*
 * Plays a MIDI sequence and turns its messages into static C# events and MIDI output on Unity's
 * main loop. Awake creates a linked Sequence and Sequencer and wires their events; the handlers
 * only enqueue messages and completion or stop notices under lockObject. Update drains those
 * queues through ProcessMidiSequencerMessages, which scales note velocity, applies channel and
 * track filters, tracks pedal and instrument state, raises events and forwards bytes to MidiOut.
 * Start can load a file from a TextAsset or from Resources and begin playback after a delay, and
 * sequencerState follows Play, Stop, Continue, completion and application pause.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using UnityMidi;
using UnityMidi.Sequencing;
using UnityMidi.Messages;
using UnityMidi.Processing;
using UnityMidi.Unity;

public class MidiSequencer : MonoBehaviour
{
	public delegate void MidiNoteEventHandler(byte aMidiIdx, byte aValue);
	public delegate void MidiPedalEventHandler(PedalEnum aPedal, byte aValue);
	
	/// <summary>
	/// Settings for each of the 16 MIDI channels; enabled filters note-ons when useChannels is set,
	/// and the instrument fields are filled from program-change messages.
	/// </summary>
	public struct ChannelStruct
	{
		public bool enabled;
		public Color color;
		public byte instrumentIndex; // program enum
		public string instrumentName;
	}

	/// <summary>
	/// One entry per sequence track, used as a note-on filter when useTracks is set.
	/// </summary>
	public struct TrackStruct
	{
		public bool enabled;
		public Color color;
	}
	
	//delegates
	public static event MidiNoteEventHandler NoteOn;
	public static event MidiNoteEventHandler NoteOff;
	
	public static event MidiPedalEventHandler RightPedalOn;
	public static event MidiPedalEventHandler RightPedalOff;
	
	public static event MidiPedalEventHandler CenterPedalOn;
	public static event MidiPedalEventHandler CenterPedalOff;
	
	public static event MidiPedalEventHandler LeftPedalOn;
	public static event MidiPedalEventHandler LeftPedalOff;
	
	public static event EventHandler PlayingCompleted;
	public static event EventHandler PlayingStarted;
	public static event EventHandler PlayingStopped;
	public static event EventHandler PlayingContinued;
	
	public static event EventHandler AsyncLoaded;
	public static event EventHandler<ChannelMessageEventArgs> ChannelMessagePlayed;

	private object lockObject = new object();

	// private
	private ArrayList completedMessages = new ArrayList();
	/// <summary>
	/// Queues filled by sequencer event handlers and emptied in Update; every add and remove on
	/// them happens under lockObject.
	/// </summary>
	private ArrayList stoppedMessages = new ArrayList();
	
	private List<ChannelMessage> channelMessages = new List<ChannelMessage>();
	
	/// <summary>
	/// Awake calls this before Start, so the load methods and Play find both objects in place.
	/// </summary>
	private void CreateSequencer()
	{
		sequence = new Sequence();
		sequencer = new Sequencer();
		
		sequence.Format = 1;
		
		sequence.LoadProgressChanged += new ProgressChangedEventHandler(HandleLoadProgressChanged);
		sequence.LoadCompleted += new EventHandler<AsyncCompletedEventArgs>(HandleLoadCompleted);
		
		sequencer.Position = 0;
		// Loading into this same sequence object changes what the sequencer plays, so a new file
		// needs no reassignment.
		sequencer.Sequence = sequence;
		
		sequencer.PlayingCompleted += new EventHandler(HandlePlayingCompleted);
		sequencer.ChannelMessagePlayed += new EventHandler<ChannelMessageEventArgs>(HandleChannelMessagePlayed);
		sequencer.Stopped += new EventHandler<StoppedEventArgs>(HandleStopped);
		sequencer.SysExMessagePlayed += new EventHandler<SysExMessageEventArgs>(HandleSysExMessagePlayed);
		sequencer.Chased += new EventHandler<ChasedEventArgs>(HandleChased);

		initialized = true;
	}
	
	private void DisposeSequencer()
	{
		initialized = false;
		
		sequence.Dispose();
		sequencer.Dispose();
	}

	public void Play()
	{
		sequencerState = SequencerState.playing;
		sequencer.Start();
		
		OnPlayingStarted(new System.EventArgs());
	}

	IEnumerator DelayedStart(float aDelay)
	{
		yield return new WaitForSeconds(aDelay);
		Play();		
	}

	public void Play(float aDelay)
	{
		// The coroutine is started by name, so this string must match the DelayedStart method.
		StartCoroutine("DelayedStart",aDelay);
	}
	
	public void Stop()
	{		
		sequencer.Stop();
		
		// A stop made by OnApplicationPause keeps the paused state so resuming can call Continue;
		// any other stop marks it finished. Queued, unprocessed messages are dropped.
		if(sequencerState != SequencerState.paused)
		{
			sequencerState = SequencerState.finished;
		}

		channelMessages.Clear();

	}
	
	public void Continue()
	{
		sequencer.Continue();
		sequencerState = SequencerState.playing;
		
		OnPlayingContinued(new System.EventArgs());
	}
	
	public int GetPosition()
	{
		return sequencer.Position;
	}
	
	public void SetPosition(int aPosition)
	{
		sequencer.Position = aPosition;
	}
	
	public int GetLength()
	{
		return sequence.GetLength();
	}
	
	public void Volume(float aValue, float aTime)
	{
		// The new value applies to note-on velocities as they are processed, not to notes already
		// sounding.
		this.volume = aValue;
	}
	
	/// <summary>
	/// Re-queues the recorded setup messages so the next Update replays them through the normal
	/// path, including events and MIDI out.
	/// </summary>
	public void ResendMidiInitSequence()
	{
		lock(lockObject)
		{
			for (int a = 0; a < midiInitSequence.Count; a++)
			{
				channelMessages.Add(midiInitSequence[a]);
			}
		}
	}
	
	public void ClearMidiInitSequence()
	{
		midiInitSequence.Clear();
	}

	/// <summary>
	/// Injects a note into the same queue as sequenced notes, so it gets volume scaling, filters,
	/// events and MIDI out; with useTracks, track 0 must be enabled for it to pass.
	/// </summary>
	public void SendNoteOn(int aMidiIdx, int aVolume)
	{
		ChannelMessageBuilder builder = new ChannelMessageBuilder();
		
		builder.Command = ChannelCommand.NoteOn;
		builder.Data1 = aMidiIdx;
		builder.Data2 = aVolume;
		
		builder.Build();
		
		ChannelMessage msg = builder.Result;
		
		msg.TrackID = 0;
		
		HandleChannelMessagePlayed(null, new ChannelMessageEventArgs(msg));
	}

	public void SendNoteOff(int aMidiIdx)
	{
		ChannelMessageBuilder builder = new ChannelMessageBuilder();
		
		builder.Command = ChannelCommand.NoteOff;
		builder.Data1 = aMidiIdx;
		builder.Data2 = 0;
		
		builder.Build();
		
		ChannelMessage msg = builder.Result;
		
		msg.TrackID = 0;
		
		HandleChannelMessagePlayed(null, new ChannelMessageEventArgs(msg));
	}

	//======> Event Dispatcher Functions

	private static void OnNoteOn(byte aMidiIdx, byte aValue)
	{
		if (NoteOn != null)
		{
			NoteOn(aMidiIdx, aValue);
		}
	}

	private static void OnNoteOff(byte aMidiIdx, byte aValue)
	{
		if (NoteOff != null)
		{
			NoteOff(aMidiIdx, aValue);
		}
	}

	private static void OnRightPedalOn(PedalEnum aPedal, byte aValue)
	{
		if (RightPedalOn != null)
		{
			RightPedalOn(aPedal, aValue);
		}
	}

	private static void OnRightPedalOff(PedalEnum aPedal, byte aValue)
	{
		if (RightPedalOff != null)
		{
			RightPedalOff(aPedal, aValue);
		}
	}

	private static void OnCenterPedalOn(PedalEnum aPedal, byte aValue)
	{
		if (CenterPedalOn != null)
		{
			CenterPedalOn(aPedal, aValue);
		}
	}

	private static void OnCenterPedalOff(PedalEnum aPedal, byte aValue)
	{
		if (CenterPedalOff != null)
		{
			CenterPedalOff(aPedal, aValue);
		}
	}

	private static void OnLeftPedalOn(PedalEnum aPedal, byte aValue)
	{
		if (LeftPedalOn != null)
		{
			LeftPedalOn(aPedal, aValue);
		}
	}

	private static void OnLeftPedalOff(PedalEnum aPedal, byte aValue)
	{
		if (LeftPedalOff != null)
		{
			LeftPedalOff(aPedal, aValue);
		}
	}

	private static void OnChannelMessagePlayed(ChannelMessageEventArgs e)
	{
		if (ChannelMessagePlayed != null)
		{
			ChannelMessagePlayed(null, e);
		}
	}

	private static void OnAsyncLoaded(System.EventArgs e)
	{
		if (AsyncLoaded != null)
		{
			AsyncLoaded(null, e);
		}
	}

	private static void OnPlayingCompleted(System.EventArgs e)
	{
		if (PlayingCompleted != null)
		{
			PlayingCompleted(null, e);
		}
	}

	private static void OnPlayingStarted(System.EventArgs e)
	{
		if (PlayingStarted != null)
		{
			PlayingStarted(null, e);
		}
	}
	
	private static void OnPlayingStopped(System.EventArgs e)
	{
		if (PlayingStopped != null)
		{
			PlayingStopped(null, e);
		}
	}	

	private void OnPlayingContinued(System.EventArgs e)
	{
		if (PlayingContinued != null)
		{
			PlayingContinued(null, e);
		}
	}

	//======> Event Handler Functions

	private void HandleLoadProgressChanged(object sender, ProgressChangedEventArgs e)
	{

	}

	private void HandleLoadCompleted(object sender, AsyncCompletedEventArgs e)
	{
		// Unlike playback events, this is raised directly inside the sequence's callback rather
		// than queued for Update.
		OnAsyncLoaded(new System.EventArgs());
	}

	private void HandleChannelMessagePlayed(object sender, ChannelMessageEventArgs e)
	{
		lock(lockObject)
		{
			channelMessages.Add(e.Message);
		}
	}

	private void HandleChased(object sender, ChasedEventArgs e)
	{

	}
	
	private void HandleSysExMessagePlayed(object sender, SysExMessageEventArgs e)
	{

	}

	private void HandleStopped(object sender, StoppedEventArgs e)
	{
		lock(lockObject)
		{
			stoppedMessages.Add(e);
		}
	}

	private void HandlePlayingCompleted(object sender, System.EventArgs e)
	{
		lock(lockObject)
		{
			// Only the notice is queued; PlayingCompleted is raised later from Update, while the
			// state changes at once.
			completedMessages.Add(e);
		}

		sequencerState = SequencerState.finished;
		
	}

	public enum SequencerState
	{
		finished,
		paused,
		playing
	}
	
	// public
	public SequencerState sequencerState = SequencerState.finished;
	
	public bool initialized = false;

	public Sequence sequence = null;
	public Sequencer sequencer = null;

	public ChannelStruct[] channels = new ChannelStruct[16];
	public TrackStruct[] tracks = new TrackStruct[0];

	public string lastLoadedFile = string.Empty;
	public string fileName = string.Empty;
	
	/// <summary>
	/// Pedal state per MIDI channel 0–15, set from controller messages.
	/// </summary>
	public bool[] rightPedalDown = new bool[16];
	public bool[] centerPedalDown = new bool[16];
	public bool[] leftPedalDown = new bool[16];

	/// <summary>
	/// Collects every message processed while recordMidiInitSequence is true, which ends at the
	/// first note-on, for replay by ResendMidiInitSequence.
	/// </summary>
	public List<ChannelMessage> midiInitSequence = new List<ChannelMessage>();
	public bool recordMidiInitSequence = false;
	
	private ChannelMessage chmsg;
	
	// unity-like singleton
	public static MidiSequencer singleton;

	// variables
	public TextAsset midiFile;

	public float delay = 1f;

	public bool playOnStart = true;

	public bool useChannels = false;

	public bool useTracks = false;

	public bool midiOut = true;

	public float volume = 1.0f;

	/// <summary>
	/// Returns true only for a non-empty asset. Playback stops even for a null asset, which changes
	/// nothing else; an empty asset leaves one enabled track and reset channels and sets
	/// lastLoadedFile but returns false. A loaded file gets one enabled track per sequence track,
	/// and channels reset to enabled yellow with instrument info cleared.
	/// </summary>
	public bool LoadMidiTextAsset(TextAsset aMidiFile)
	{

		// Gets set to true if the file was properly loaded.
		var success = false;

		sequencer.Stop();
		MidiOut.ResetAllControllers();
		
		if (aMidiFile != null)
		{
			if(aMidiFile.bytes.Length > 0)
			{//not empty:
				MemoryStream memoryStream = new MemoryStream(aMidiFile.bytes);
				sequence.LoadFromMemoryStream(memoryStream);

				tracks = new TrackStruct[sequence.Count];
				for (int a = 0; a < tracks.Length; a++)
				{
					tracks[a].enabled = true;
				}

				for (int a = 0; a < channels.Length; a++)
				{
					channels[a] = new ChannelStruct();
					channels[a].enabled = true;
					channels[a].color = Color.yellow;
				}
				success = true;
			}
			else
			{//empty:
				tracks = new TrackStruct[1];
				for (int a = 0; a < tracks.Length; a++)
				{
					tracks[a].enabled = true;
				}

				for (int a = 0; a < channels.Length; a++)
				{
					channels[a] = new ChannelStruct();
					channels[a].enabled = true;
					channels[a].color = Color.yellow;
				}
			}
			lastLoadedFile = aMidiFile.name;
		}
		return (success);
	}

	public bool LoadMidiFileFromResources(string aFileNameWithoutExt)
	{
		var success = false;

		sequencer.Stop();
		MidiOut.ResetAllControllers();

		var textasset = Resources.Load(aFileNameWithoutExt) as TextAsset;
		// A missing resource gives null here and is taken as an empty file.
		if (textasset != null && textasset.bytes.Length > 0)
		{//not empty:
			MemoryStream memoryStream = new MemoryStream(textasset.bytes);
			sequence.LoadFromMemoryStream(memoryStream);
			
			tracks = new TrackStruct[sequence.Count];
			for (int a = 0; a < tracks.Length; a++)
			{
				tracks[a].enabled = true;
			}
			
			for (int a = 0; a < channels.Length; a++)
			{
				channels[a] = new ChannelStruct();
				channels[a].enabled = true;
				channels[a].color = Color.yellow;
			}
			success = true;
		}
		else
		{//empty:
			tracks = new TrackStruct[1];
			for (int a = 0; a < tracks.Length; a++)
			{
				tracks[a].enabled = true;
			}
			
			for (int a = 0; a < channels.Length; a++)
			{
				channels[a] = new ChannelStruct();
				channels[a].enabled = true;
				channels[a].color = Color.yellow;
			}
		}
		lastLoadedFile = aFileNameWithoutExt;
		return (success);
	}

	/// <summary>
	/// Reset for each message; false means the message raises no ChannelMessagePlayed event and is
	/// not sent to MIDI out.
	/// </summary>
	private static bool sendmessage = true;

	private void ProcessMidiSequencerMessages()
	{
		while (channelMessages.Count > 0)
		{
			sendmessage = true;

			// Only this thread removes, so the count read above holds; the lock waits out an add
			// that is still under way.
			lock(lockObject)
			{
				chmsg = channelMessages[0];
			}
			
			var data = chmsg.GetBytes();
			
			switch (chmsg.Command)
			{
				case ChannelCommand.NoteOn:
					
					// The first note-on ends recording, and since the flag is cleared before the
					// recording check below, that note itself is not recorded.
					recordMidiInitSequence = false;
					
					// Velocity is scaled and truncated: 100 at volume 0.5 gives 50, while 1 at 0.4
					// gives 0 and is handled as a note-off below. The scaled byte is also what
					// goes to MIDI out.
					data[2] = (byte)(data[2] * volume);
					
					// With useChannels its channel, and with useTracks its track, must be enabled (a
					// track that the file lacks is not); a blocked note raises no event and is neither
					// forwarded nor sent to MIDI out.
					if ((useChannels == true && channels[chmsg.MidiChannel].enabled == false) || (useTracks == true && (chmsg.TrackID >= tracks.Length || tracks[chmsg.TrackID].enabled == false)))
					{
						sendmessage = false;
					}
					else if (data[2] == 0)
					{
						// A note-on with velocity 0, from the file or from scaling, raises NoteOff
						// but is still forwarded as a note-on message with velocity 0.
						OnNoteOff(data[1], data[2]);
					}
					else
					{
						OnNoteOn(data[1], data[2]);
					}
					
					break;
					
				case ChannelCommand.NoteOff:
					
					OnNoteOff(data[1], data[2]);
					
					break;
					
				case ChannelCommand.Controller:
					
					// The controller number is compared with PedalEnum values; a value above 0
					// counts as pressed and 0 as released. Other controllers raise no pedal event
					// but are still forwarded.
					switch (chmsg.Data1)
					{
							
						case (int)PedalEnum.right:
							
							if (data[2] > 0)
							{
								OnRightPedalOn(PedalEnum.right, data[2]);
								rightPedalDown[chmsg.MidiChannel] = true;
							}
							else
							{
								OnRightPedalOff(PedalEnum.right, data[2]);
								rightPedalDown[chmsg.MidiChannel] = false;
							}
							
							
							break;
							
						case (int)PedalEnum.center:
							
							if (data[2] > 0)
							{
								OnCenterPedalOn(PedalEnum.center, data[2]);
								centerPedalDown[chmsg.MidiChannel] = true;
							}
							else
							{
								OnCenterPedalOff(PedalEnum.center, data[2]);
								centerPedalDown[chmsg.MidiChannel] = false;
							}
							
							break;
							
						case (int)PedalEnum.left:
							
							if (data[2] > 0)
							{
								OnLeftPedalOn(PedalEnum.left, data[2]);
								leftPedalDown[chmsg.MidiChannel] = true;
							}
							else
							{
								OnLeftPedalOff(PedalEnum.left, data[2]);
								leftPedalDown[chmsg.MidiChannel] = false;
							}
							
							break;
					}
					
					break;
					
				case ChannelCommand.ProgramChange:
					
					channels[chmsg.MidiChannel].instrumentIndex = (byte)chmsg.Data1;
					// Enum.GetName gives null for a program number that ProgramEnum does not
					// define.
					channels[chmsg.MidiChannel].instrumentName = System.Enum.GetName(typeof(ProgramEnum), (ProgramEnum)chmsg.Data1);
					
					break;
			}
			
			if (sendmessage == true)
			{
				OnChannelMessagePlayed(new ChannelMessageEventArgs(chmsg));
				
				if (midiOut == true)
				{
					MidiOut.SendShortMessage(data[0], data[1], data[2]);
				}
			}
			
			// Recording takes every message, including ones blocked by the filters above.
			if (recordMidiInitSequence == true)
			{
				midiInitSequence.Add(chmsg);
			}
			
			lock(lockObject)
			{
				// Removal comes last, so the loop's count check stays above zero while the message
				// is in use.
				channelMessages.RemoveAt(0);
			}

		}

		// Completion and stop notices are raised only here, on the main loop; each stored stop
		// argument is dropped and a fresh EventArgs raised instead.
		while (completedMessages.Count > 0)
		{
			OnPlayingCompleted((System.EventArgs)completedMessages[0]);
			
			lock(lockObject)
			{
				completedMessages.RemoveAt(0);
			}
		}
		
		while (stoppedMessages.Count > 0)
		{
			OnPlayingStopped(new System.EventArgs());
			
			lock(lockObject)
			{
				stoppedMessages.RemoveAt(0);
			}
		}
	}

	//---------------------------------------
	// Unity3d Events
	//---------------------------------------

	void Start()
	{
		if (playOnStart == true)
		{
			if (midiFile != null)
			{
				LoadMidiTextAsset(midiFile);
			}
			else
			{
				LoadMidiFileFromResources(fileName);
			}
            // Playback is scheduled whether or not the load succeeded; delay is in seconds.
            StartCoroutine("DelayedStart",delay);
		}
	}
	
	void Awake()
	{
		// Each Awake overwrites the static reference, so with several instances the last one to
		// wake is kept.
		singleton = this;
		CreateSequencer();
	}

	void OnApplicationQuit()
	{
		DisposeSequencer();
	}

	void OnApplicationPause(bool pause)
	{
		// Resuming continues only from paused, so a sequence that had finished is not restarted;
		// on pause the state is set before Stop so Stop keeps it.
		if (pause == false)
		{
			if(sequencerState == SequencerState.paused)
			{
				Continue();
			}
			return;
		}
		if(pause == true)
		{
			sequencerState = SequencerState.paused;
			Stop();
		}
	}
	
	void Update()
	{
		ProcessMidiSequencerMessages();
	}
}
