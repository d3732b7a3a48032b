/*
 * Holds audio clips for an instrument, loading every AudioClip under ResourceDirectory in Awake
 * when enabled and ordering them by name, then registers itself with Unity3dMidi in Start, after
 * the clips are ready.
 */
using UnityEngine;

public class Unity3dInstrument : MonoBehaviour {
	
	public int MidiStartIdx = 36;
	public int MidiEndIdx = 96;
	public AudioClip[] samples;
	
	public bool LoadFromResources = false;
	public string ResourceDirectory = string.Empty;
	
	void Awake(){
		if(LoadFromResources){
			Object[] loadedSamples = Resources.LoadAll(ResourceDirectory,typeof(AudioClip));
			samples = new AudioClip[loadedSamples.Length];
			
			for(int a=0; a<samples.Length; a++){
				samples[a] = loadedSamples[a] as AudioClip;
			}
			
			System.Array.Sort (samples, delegate(AudioClip aClip, AudioClip anotherClip)
			                   {
				return aClip.name.CompareTo(anotherClip.name);	// order ascending by clip name
			});
		}
		}
	
	void Start () {
		Unity3dMidi.RegisterInstrument(this);
	}
}
