namespace UnityMidi.Unity
{
	/// <summary>
	/// The sixteen MIDI channels, valued as the low nibble of a status byte; None sends nothing.
	/// </summary>
	public enum ChannelEnum
	{
		Channel1 = 0,
		Channel2 = 1,
		Channel3 = 2,
		Channel4 = 3,
		Channel5 = 4,
		Channel6 = 5,
		Channel7 = 6,
		Channel8 = 7,
		Channel9 = 8,
		Channel10 = 9,
		Channel11 = 10,
		Channel12 = 11,
		Channel13 = 12,
		Channel14 = 13,
		Channel15 = 14,
		Channel16 = 15,
		None = 16
	}

	/// <summary>
	/// The channel commands that MidiMessage tells apart, valued as the command bits of their status byte.
	/// </summary>
	public enum CommandEnum
	{
		NoteOff = 0x80,
		NoteOn = 0x90,
		Controller = 0xB0,
		Program = 0xC0
	}

	/// <summary>
	/// The pedals, valued as the controllers that send them.
	/// </summary>
	public enum PedalEnum
	{
		right = 64,
		center = 66,
		left = 67
	}

	/// <summary>
	/// The 128 General MIDI programs.
	/// </summary>
	public enum ProgramEnum
	{
		AcousticGrandPiano = 0,
		BrightAcousticPiano = 1,
		ElectricGrandPiano = 2,
		HonkyTonkPiano = 3,
		ElectricPiano1 = 4,
		ElectricPiano2 = 5,
		Harpsichord = 6,
		Clavinet = 7,
		Celesta = 8,
		Glockenspiel = 9,
		MusicBox = 10,
		Vibraphone = 11,
		Marimba = 12,
		Xylophone = 13,
		TubularBells = 14,
		Dulcimer = 15,
		DrawbarOrgan = 16,
		PercussiveOrgan = 17,
		RockOrgan = 18,
		ChurchOrgan = 19,
		ReedOrgan = 20,
		Accordion = 21,
		Harmonica = 22,
		TangoAccordion = 23,
		AcousticGuitarNylon = 24,
		AcousticGuitarSteel = 25,
		ElectricGuitarJazz = 26,
		ElectricGuitarClean = 27,
		ElectricGuitarMuted = 28,
		OverdrivenGuitar = 29,
		DistortionGuitar = 30,
		GuitarHarmonics = 31,
		AcousticBass = 32,
		ElectricBassFinger = 33,
		ElectricBassPick = 34,
		FretlessBass = 35,
		SlapBass1 = 36,
		SlapBass2 = 37,
		SynthBass1 = 38,
		SynthBass2 = 39,
		Violin = 40,
		Viola = 41,
		Cello = 42,
		Contrabass = 43,
		TremoloStrings = 44,
		PizzicatoStrings = 45,
		OrchestralHarp = 46,
		Timpani = 47,
		StringEnsemble1 = 48,
		StringEnsemble2 = 49,
		SynthStrings1 = 50,
		SynthStrings2 = 51,
		ChoirAahs = 52,
		VoiceOohs = 53,
		SynthVoice = 54,
		OrchestraHit = 55,
		Trumpet = 56,
		Trombone = 57,
		Tuba = 58,
		MutedTrumpet = 59,
		FrenchHorn = 60,
		BrassSection = 61,
		SynthBrass1 = 62,
		SynthBrass2 = 63,
		SopranoSax = 64,
		AltoSax = 65,
		TenorSax = 66,
		BaritoneSax = 67,
		Oboe = 68,
		EnglishHorn = 69,
		Bassoon = 70,
		Clarinet = 71,
		Piccolo = 72,
		Flute = 73,
		Recorder = 74,
		PanFlute = 75,
		BlownBottle = 76,
		Shakuhachi = 77,
		Whistle = 78,
		Ocarina = 79,
		Lead1Square = 80,
		Lead2Sawtooth = 81,
		Lead3Calliope = 82,
		Lead4Chiff = 83,
		Lead5Charang = 84,
		Lead6Voice = 85,
		Lead7Fifths = 86,
		Lead8BassAndLead = 87,
		Pad1NewAge = 88,
		Pad2Warm = 89,
		Pad3Polysynth = 90,
		Pad4Choir = 91,
		Pad5Bowed = 92,
		Pad6Metallic = 93,
		Pad7Halo = 94,
		Pad8Sweep = 95,
		FX1Rain = 96,
		FX2Soundtrack = 97,
		FX3Crystal = 98,
		FX4Atmosphere = 99,
		FX5Brightness = 100,
		FX6Goblins = 101,
		FX7Echoes = 102,
		FX8SciFi = 103,
		Sitar = 104,
		Banjo = 105,
		Shamisen = 106,
		Koto = 107,
		Kalimba = 108,
		Bagpipe = 109,
		Fiddle = 110,
		Shanai = 111,
		TinkleBell = 112,
		Agogo = 113,
		SteelDrums = 114,
		Woodblock = 115,
		TaikoDrum = 116,
		MelodicTom = 117,
		SynthDrum = 118,
		ReverseCymbal = 119,
		GuitarFretNoise = 120,
		BreathNoise = 121,
		Seashore = 122,
		BirdTweet = 123,
		TelephoneRing = 124,
		Helicopter = 125,
		Applause = 126,
		Gunshot = 127
	}

	/// <summary>
	/// The natural notes, valued as semitones above C.
	/// </summary>
	public enum NoteEnum
	{
		C = 0,
		D = 2,
		E = 4,
		F = 5,
		G = 7,
		A = 9,
		B = 11
	}

	public enum AccidentalEnum
	{
		Flat = -1,
		Natural = 0,
		Sharp = 1
	}

	/// <summary>
	/// Octave numbers; octave 3 holds middle C (60). None counts as octave 3.
	/// </summary>
	public enum OctaveEnum
	{
		OctaveMinus2 = -2,
		OctaveMinus1 = -1,
		Octave0 = 0,
		Octave1 = 1,
		Octave2 = 2,
		Octave3 = 3,
		Octave4 = 4,
		Octave5 = 5,
		Octave6 = 6,
		Octave7 = 7,
		Octave8 = 8,
		None = 9
	}

	/// <summary>
	/// The controllers that the MIDI code names.
	/// </summary>
	public enum ControlEnum
	{
		None = 0,
		Sustain = 64,
		Sostenuto = 66,
		SoftPedal = 67,
		AllSoundOff = 120,
		ResetAllControllers = 121
	}
}
