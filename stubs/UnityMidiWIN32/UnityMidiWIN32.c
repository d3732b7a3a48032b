/*
 * Stand-in for the native Windows MIDI plugin UnityMidiWIN32: a plain device, not a MIDI driver.
 * It exports the functions that MidiInPlugin and MidiOutPlugin import, for these devices:
 *   input 0  "Stub MIDI In"    delivers the lines of hex bytes ("90 3C 64") of the file named by
 *                              UNITYMIDI_IN (default midi-in.txt in the working folder), lines
 *                              appended while it is open included;
 *   output 0 "Stub MIDI Out"   writes each message it is sent to standard output as hex bytes;
 *   input 1, output 1 "Unity Loopback": what is sent to output 1 arrives at input 1.
 * One input and one output are open at a time. Messages are packed status | data1 << 8 | data2 << 16.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DEVICE_COUNT 2
#define LOOPBACK_PORT 1
#define LOOPBACK_SIZE 4096

static const char *s_InNames[DEVICE_COUNT] = { "Stub MIDI In", "Unity Loopback" };
static const char *s_OutNames[DEVICE_COUNT] = { "Stub MIDI Out", "Unity Loopback" };

static pthread_mutex_t s_Lock = PTHREAD_MUTEX_INITIALIZER;
static int s_InPort = -1;
static int s_OutPort = -1;
static long s_InOffset = 0;

static unsigned int s_Loopback[LOOPBACK_SIZE];
static int s_LoopbackHead = 0;
static int s_LoopbackCount = 0;

static char *CopyName(const char **aNames, int anIndex)
{
	const char *name = (anIndex >= 0 && anIndex < DEVICE_COUNT) ? aNames[anIndex] : "";
	char *copy = malloc(strlen(name) + 1);
	strcpy(copy, name);
	return copy;
}

/* Reads the next complete line of the input file from s_InOffset; returns 1 with a message. */
static int PopFileMessage(unsigned int *aMessage)
{
	const char *path = getenv("UNITYMIDI_IN");
	FILE *file = fopen(path ? path : "midi-in.txt", "r");
	char line[256];
	int found = 0;

	if (!file)
		return 0;
	fseek(file, s_InOffset, SEEK_SET);
	while (!found && fgets(line, sizeof(line), file) && strchr(line, '\n'))
	{
		char *next = line;
		char *end;
		int count = 0;
		unsigned int message = 0;
		long value;

		s_InOffset = ftell(file);
		while (count < 3 && (value = strtol(next, &end, 16), end != next))
		{
			message |= (unsigned int)(value & 0xFF) << (8 * count++);
			next = end;
		}
		if (count > 0)
		{
			*aMessage = message;
			found = 1;
		}
	}
	fclose(file);
	return found;
}

int MidiInOpen(int aPort)
{
	if (aPort < 0 || aPort >= DEVICE_COUNT)
		return 0;
	pthread_mutex_lock(&s_Lock);
	s_InPort = aPort;
	s_InOffset = 0;
	s_LoopbackCount = 0;
	pthread_mutex_unlock(&s_Lock);
	return 1;
}

void MidiInClose(void)
{
	pthread_mutex_lock(&s_Lock);
	s_InPort = -1;
	pthread_mutex_unlock(&s_Lock);
}

int MidiInDeviceCount(void)
{
	return DEVICE_COUNT;
}

char *MidiInDeviceName(int anIndex)
{
	return CopyName(s_InNames, anIndex);
}

int MidiInPopMessage(unsigned int *aMessage)
{
	int found = 0;

	pthread_mutex_lock(&s_Lock);
	if (s_InPort == 0)
	{
		found = PopFileMessage(aMessage);
	}
	else if (s_InPort == LOOPBACK_PORT && s_LoopbackCount > 0)
	{
		*aMessage = s_Loopback[s_LoopbackHead];
		s_LoopbackHead = (s_LoopbackHead + 1) % LOOPBACK_SIZE;
		s_LoopbackCount--;
		found = 1;
	}
	pthread_mutex_unlock(&s_Lock);
	return found;
}

int MidiOutOpen(int aPort)
{
	if (aPort < 0 || aPort >= DEVICE_COUNT)
		return 0;
	pthread_mutex_lock(&s_Lock);
	s_OutPort = aPort;
	pthread_mutex_unlock(&s_Lock);
	return 1;
}

void MidiOutClose(void)
{
	pthread_mutex_lock(&s_Lock);
	s_OutPort = -1;
	pthread_mutex_unlock(&s_Lock);
}

int MidiOutDeviceCount(void)
{
	return DEVICE_COUNT;
}

char *MidiOutDeviceName(int anIndex)
{
	return CopyName(s_OutNames, anIndex);
}

void MidiOutShortMessage(int aCommand, int aData1, int aData2)
{
	pthread_mutex_lock(&s_Lock);
	if (s_OutPort == 0)
	{
		printf("%02X %02X %02X\n", aCommand & 0xFF, aData1 & 0xFF, aData2 & 0xFF);
		fflush(stdout);
	}
	else if (s_OutPort == LOOPBACK_PORT && s_InPort == LOOPBACK_PORT && s_LoopbackCount < LOOPBACK_SIZE)
	{
		s_Loopback[(s_LoopbackHead + s_LoopbackCount) % LOOPBACK_SIZE] =
			(unsigned int)(aCommand & 0xFF) | (unsigned int)(aData1 & 0xFF) << 8 | (unsigned int)(aData2 & 0xFF) << 16;
		s_LoopbackCount++;
	}
	pthread_mutex_unlock(&s_Lock);
}
