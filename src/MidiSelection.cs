/*
 * Shows an on-screen MIDI device picker and keeps the chosen input and output connected. Awake
 * initializes the plugins when enabled and then calls Refresh. Refresh rebuilds both name lists
 * with "None" at index 0, so list index i stands for plugin device i-1, and reconnects the device
 * saved in PlayerPrefs or the inspector default. OnGUI draws a "Midi" button until the panel is
 * opened, then turns grid clicks into disconnect, save and connect calls. The static
 * showMidiDevices flag lets other code open or close the panel, and OnDestroy silences output and
 * closes both plugins.
 */
using UnityEngine;
using UnityMidi.Unity;

public class MidiSelection : MonoBehaviour
{
	public GUISkin guiSkin;
	
	public bool initializeMidiIn = true;
	public bool initializeMidiOut = true;
	
	/// <summary>
	/// Default list index, used only when no name is saved: 0 is "None" and 1 is the first device.
	/// </summary>
	public int defaultMidiIn = 1;
	public int defaultMidiOut = 1;
	
	public bool showMidiButton = true;
	public Rect showMidiButtonRect = new Rect(10,10,100,30);
	public float lineHeight = 25;
	public static MidiInPlugin midiInPlugin;
	public static MidiOutPlugin midiOutPlugin;
	
	private string[] selMidiIn = new string[0];
	private string[] selMidiOut = new string[0];
	
	private int midiInCount = 0;
	private int midiOutCount = 0;
	
	public static bool showMidiDevices = false;
	
	private int selMidiInInt = 0;
	/// <summary>
	/// The Temp fields hold the grid's current pick and the others hold the committed, connected
	/// index; OnGUI compares the two every frame.
	/// </summary>
	private int selMidiInIntTemp = 0;
	
	private int selMidiOutInt = 0;
	private int selMidiOutIntTemp = 0;
	
	void OnGUI()
	{
		if (showMidiDevices == true)
		{
			if (guiSkin)
			{
				GUI.skin = guiSkin;
				
			}
			
			GUI.depth = 1001;

			// Box height grows with the longer list; e.g. 3 inputs and 2 outputs give counts 4 and
			// 3, so with lineHeight 25 the height is 150 + 5 × 25 = 275.
			GUI.Box( new Rect(Screen.width / 2 - 210, Screen.height / 2f - 200, 430, 150 + ((midiInCount >= midiOutCount) ? (midiInCount + 1) * lineHeight : (midiOutCount + 1) * lineHeight)), "");

			GUILayout.BeginArea(new Rect(Screen.width / 2 - 200, Screen.height / 2f - 190, 200, (midiInCount + 2) * 35));
			GUILayout.Label("MIDI IN \n");
			
			// The assignment stores the grid's pick in the Temp field and the comparison detects a
			// change against the committed index in one step.
			if (selMidiInInt != (selMidiInIntTemp = GUILayout.SelectionGrid(selMidiInIntTemp, selMidiIn, 1, "toggle", GUILayout.Width(200))))
			{
				// Input names containing "Unity" are refused: the pick reverts to the committed
				// index and nothing is disconnected or saved.
				if (selMidiIn[selMidiInIntTemp].Contains("Unity") == false)
				{
					// Index 0 is "None", so only an index above 0 has a device to disconnect or
					// connect; choosing "None" disconnects and saves the name "None".
					if (selMidiInInt > 0)
					{
						MidiInPlugin.DisconnectDevice();
					}
					
					selMidiInInt = selMidiInIntTemp;
					PlayerPrefs.SetString("MidiInName", selMidiIn[selMidiInInt]);
					
					if (selMidiInInt > 0)
					{
						MidiInPlugin.ConnectDevice(selMidiInInt - 1);
					}			
				}
				else
				{
					selMidiInIntTemp = selMidiInInt;
				}
			}
			
			GUILayout.EndArea();
			
			GUILayout.BeginArea(new Rect(Screen.width / 2, Screen.height / 2f - 190, 200, (midiOutCount + 2) * 35));
			GUILayout.Label("MIDI OUT \n");
			
			
			// Output follows the same steps as input but has no "Unity" filter.
			if (selMidiOutInt != (selMidiOutIntTemp = GUILayout.SelectionGrid(selMidiOutIntTemp, selMidiOut, 1, "toggle", GUILayout.Width(200))))
			{
				if (selMidiOutInt > 0)
				{
					MidiOutPlugin.DisconnectDevice();
				}
				
				selMidiOutInt = selMidiOutIntTemp;
				PlayerPrefs.SetString("MidiOutName", selMidiOut[selMidiOutInt]);
				
				if (selMidiOutInt > 0)
				{
					MidiOutPlugin.ConnectDevice(selMidiOutInt - 1);
				}
			}
			
			GUILayout.EndArea();
			
			// Both buttons use the box's height formula; with the example counts they start at
			// Screen.height/2 + 25 and end 40 pixels lower, inside the box that ends at
			// Screen.height/2 + 75.
			if (GUI.Button(new Rect(Screen.width / 2 + 100, Screen.height / 2f - 250 + 150 + ((midiInCount >= midiOutCount) ? (midiInCount + 1) * lineHeight : (midiOutCount + 1) * lineHeight), 80, 40), "Close", "ButtonTiny"))
			{
				showMidiDevices = false;
			}
			
			
			if (GUI.Button(new Rect(Screen.width / 2 - 180, Screen.height / 2f - 250 + 150 + ((midiInCount >= midiOutCount) ? (midiInCount + 1) * lineHeight : (midiOutCount + 1) * lineHeight), 80, 40), "Refresh", "ButtonTiny"))
			{
				Refresh();
			}
		}
		else
		{
			if (showMidiButton == true)
			{
				if (GUI.Button(showMidiButtonRect, "Midi"))
				{
					showMidiDevices = true;
				}
			}
		}
	}
	
	void Awake()
	{
		if (initializeMidiIn == true)
		{
			midiInPlugin = new MidiInPlugin();
			MidiInPlugin.Init();
		}
		
		if (initializeMidiOut == true)
		{
			midiOutPlugin = new MidiOutPlugin();
			MidiOutPlugin.Init();
		}
		
		Refresh();
	}
	
	/// <summary>
	/// Called from Awake and from the Refresh button; each list is rebuilt and its committed index
	/// reset to 0 before a device is reconnected.
	/// </summary>
	private void Refresh()
	{
		midiInCount = MidiInPlugin.GetDeviceCount() + 1;
		selMidiIn = new string[MidiInPlugin.GetDeviceCount() + 1];
		
		for (int a = 0; a < selMidiIn.Length; a++)
		{
			if (a == 0)
			{
				selMidiIn[a] = "None";
			}
			else
			{
				selMidiIn[a] = MidiInPlugin.GetDeviceName(a - 1);
			}
		}
		
		selMidiInInt = 0;
		
		if (PlayerPrefs.HasKey("MidiInName"))
		{
			string tempName = PlayerPrefs.GetString("MidiInName", "None");
			
			// If the saved name matches several devices, each is connected in turn and the last
			// stays selected; with no match the committed index stays 0.
			for (int a = 1; a < selMidiIn.Length; a++)
			{
				if (selMidiIn[a].Equals(tempName) == true)
				{
					MidiInPlugin.ConnectDevice(a - 1);
					selMidiInIntTemp = a;
					selMidiInInt = selMidiInIntTemp;
				}
			}
		}
		else
		{
			// An out-of-range default sets the pick to "None", and the range check below then
			// skips connecting.
			if(defaultMidiIn >= MidiInPlugin.GetDeviceCount() + 1)
			{
				selMidiInIntTemp = 0;
			}

			if (defaultMidiIn > 0 && defaultMidiIn < selMidiIn.Length)
			{
				if (selMidiIn[defaultMidiIn].Contains("Unity") == false)
				{
					MidiInPlugin.ConnectDevice(defaultMidiIn - 1);
					selMidiInInt = defaultMidiIn;
					selMidiInIntTemp = defaultMidiIn;
				}
			}
		}
		
		midiOutCount = MidiOutPlugin.GetDeviceCount() + 1;
		selMidiOut = new string[MidiOutPlugin.GetDeviceCount() + 1];
		
		for (int a = 0; a < selMidiOut.Length; a++)
		{
			if (a == 0)
			{
				selMidiOut[a] = "None";
			}
			else
			{
				selMidiOut[a] = MidiOutPlugin.GetDeviceName(a - 1);
			}
		}
		
		selMidiOutInt = 0;
		
		// Output is restored by the same rules as input, including the "Unity" filter on the
		// default, which OnGUI does not apply to output.
		if (PlayerPrefs.HasKey("MidiOutName"))
		{
			string tempName = PlayerPrefs.GetString("MidiOutName", "None");
			
			for (int a = 1; a < selMidiOut.Length; a++)
			{
				if (selMidiOut[a].Equals(tempName) == true)
				{
					MidiOutPlugin.ConnectDevice(a - 1);
					selMidiOutIntTemp = a;
					selMidiOutInt = selMidiOutIntTemp;
				}
			}
		}
		else
		{
			if(defaultMidiOut >= MidiOutPlugin.GetDeviceCount() + 1)
			{
				selMidiOutIntTemp = 0;
			}
				
			if (defaultMidiOut > 0 && defaultMidiOut < selMidiOut.Length)
			{
				if (selMidiOut[defaultMidiOut].Contains("Unity") == false)
				{
					MidiOutPlugin.ConnectDevice(defaultMidiOut - 1);
					selMidiOutInt = defaultMidiOut;
					selMidiOutIntTemp = defaultMidiOut;
				}
			}
		}
	}
	
	/// <summary>
	/// Runs when the object is destroyed: silences MIDI out and disconnects both devices.
	/// </summary>
	void OnDestroy()
	{
		MidiOut.AllSoundOff();
		MidiOut.ResetAllControllers();
		
		MidiOutPlugin.Close();
		MidiInPlugin.Close();
		
		midiOutPlugin = null;
		midiInPlugin = null;
	}
}
