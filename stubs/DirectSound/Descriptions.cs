// Stands in for Managed DirectX DirectSound: the formats, descriptions, flags and errors its callers use.
using System;

namespace Microsoft.DirectX.DirectSound
{
	public enum WaveFormatTag
	{
		Pcm = 1
	}

	public enum LockFlag
	{
		None = 0,
		FromWriteCursor = 1,
		EntireBuffer = 2
	}

	/// <summary>
	/// Only Default and Looping are defined here; the library's BufferPlayFlags also has the
	/// LocateInHardware, LocateInSoftware and TerminateBy flags for voice management.
	/// </summary>
	public enum BufferPlayFlags
	{
		Default = 0,
		Looping = 1
	}

	public enum CooperativeLevel
	{
		Normal = 1,
		Priority = 2,
		WritePrimary = 3
	}

	public struct WaveFormat
	{
		public WaveFormatTag FormatTag;
		public short Channels;
		public int SamplesPerSecond;
		public int AverageBytesPerSecond;
		public short BlockAlign;
		public short BitsPerSample;
	}

	public class BufferDescription
	{
		public bool ControlVolume;
		public bool ControlPan;
		public bool ControlFrequency;
		public bool ControlPositionNotify;
		public bool GlobalFocus;
		public bool DeferLocation;
		public bool CanGetCurrentPosition;
		public bool ControlEffects;
		public bool LocateInSoftware;
		public int BufferBytes;
		public WaveFormat Format;
	}

	public struct CaptureEffectDescription
	{
		public bool LocateInSoftware;
		public bool LocateInHardware;
		public Guid GuidEffectsClass;
		public Guid GuidEffectsInstance;
	}

	public class CaptureBufferDescription
	{
		public int BufferBytes;
		public WaveFormat Format;
		public bool WaveMapped;
		public bool ControlEffects;
		public CaptureEffectDescription[] CaptureEffectDescription;
	}

	public struct BufferPositionNotify
	{
		public int Offset;
		public IntPtr EventNotifyHandle;
	}

	public class DSoundHelper
	{
		public static readonly Guid CaptureEffectsClassAcousticEchoCancellation = new Guid("BF963D80-C559-11D0-8A2B-00A0C9255AC1");
		public static readonly Guid CaptureEffectsMsAcousticEchoCancellation = new Guid("CDEBB919-379A-488A-8765-F53CFD36DE40");
	}

	public class SoundException : Exception
	{
		// DSERR_NODRIVER and DSERR_FXUNAVAILABLE
		internal const int NoDriver = unchecked((int)0x88780078);
		internal const int EffectsUnavailable = unchecked((int)0x887800B0);

		private int errorCode;

		internal SoundException(int errorCode, string message) : base(message)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode { get { return errorCode; } }

		public string ErrorString { get { return Message; } }
	}
}
