using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using BelbeVo.Entities;
using RTP;
using SIP;
using SIP.Filters;
using Xunit;

namespace BelbeVo.Tests
{
	public class AudioTests
	{
		[Fact]
		public void CaptureFileReachesTheStreamThroughTheGainFilter()
		{
			short[] samples = new short[4000];
			byte[] pcm = new byte[samples.Length * 2];
			for (int i = 0; i < samples.Length; i++)
			{
				// Values run from -1000 to 999 and repeat every 2000 samples, so after the 2.0
				// gain they span -2000 to 1998 with no clipping: sample 0 is -1000 and must come
				// out as -2000.
				samples[i] = (short)(i % 2000 - 1000);
				BitConverter.GetBytes(samples[i]).CopyTo(pcm, i * 2);
			}
			File.WriteAllBytes("capture.pcm", pcm);
			Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE", Path.GetFullPath("capture.pcm"));
			try
			{
				AudioDevice audio = new AudioDevice(null);
				AudioDeviceInfo output = (AudioDeviceInfo)Assert.Single(audio.GetPlaybackDevices());
				AudioDeviceInfo input = (AudioDeviceInfo)Assert.Single(audio.GetCaptureDevices());
				Assert.NotEqual(output.GUID, input.GUID);
				Assert.True(audio.SetDevice(output.GUID, input.GUID, false));
				audio.AddCaptureFilter(new Gain(2.0));
				MemoryStream captured = new MemoryStream();
				audio.Start(captured);
				Thread.Sleep(1000);
				audio.Stop();
				byte[] got = captured.ToArray();
				// More bytes than the file holds means capture went on after the file ran out; the
				// loop expects each of those extra samples to be 0.
				Assert.True(got.Length > pcm.Length);
				for (int i = 0; i < got.Length / 2; i++)
				{
					Assert.Equal(i < samples.Length ? samples[i] * 2 : 0, BitConverter.ToInt16(got, i * 2));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE", null);
			}
		}

		[Fact]
		public void FullScaleNegativeSamplesAreCaptured()
		{
			// 600 ms from a file of full-scale negative samples
			byte[] pcm = new byte[32000];
			for (int i = 0; i < pcm.Length; i += 2)
			{
				BitConverter.GetBytes(short.MinValue).CopyTo(pcm, i);
			}
			File.WriteAllBytes("constant.pcm", pcm);
			Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE", Path.GetFullPath("constant.pcm"));
			try
			{
				AudioDevice audio = new AudioDevice(null);
				Assert.True(audio.SetDevice(Guid.Empty, Guid.Empty, false));
				MemoryStream captured = new MemoryStream();
				audio.Start(captured);
				Thread.Sleep(600);
				audio.Stop();
				short[] got = new short[captured.Length / 2];
				Buffer.BlockCopy(captured.ToArray(), 0, got, 0, got.Length * 2);
				Assert.True(got.Length > 3200);
				// The file holds 16000 samples of short.MinValue, which has no positive
				// counterpart in a short; every sample captured must come through nonzero.
				Assert.DoesNotContain((short)0, got);
			}
			finally
			{
				Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE", null);
			}
		}

		[Fact]
		public void PlayedFramesComeOutInOrderWithSilenceAround()
		{
			File.Delete("playback.pcm");
			Environment.SetEnvironmentVariable("DIRECTSOUND_PLAYBACK_FILE", Path.GetFullPath("playback.pcm"));
			try
			{
				AudioDevice audio = new AudioDevice(null);
				Assert.True(audio.SetDevice(Guid.Empty, Guid.Empty, false));
				long nominal = 0;
				// Two frames with the stream's own silence between them.
				PlayoutFrame[] frames = { Frame(1000), new PlayoutFrame(0, 160, 8000), Frame(2000) };
				foreach (PlayoutFrame frame in frames)
				{
					audio.Playback.DataDelivery(frame, ref nominal);
				}
				// After the three deliveries, playback must already be running, before any sleep.
				Assert.True(audio.Playback.Playing());
				Thread.Sleep(500);
				audio.Stop();
				byte[] played = File.ReadAllBytes("playback.pcm");
				Assert.True(played.Length > 4000);
				// 1920 bytes of delay, less the first frame, are silence; then the frames.
				for (int i = 0; i < played.Length / 2; i++)
				{
					// With the 800-sample offset, samples 800 to 959 map to frame 0 (1000), 960 to
					// 1119 to the silent frame (whose Data[0] must read 0), and 1120 to 1279 to
					// frame 2 (2000); from 1280 on the frame index is 3 and 0 is expected.
					int frame = (i - 800) / 160;
					short expected = (short)(i >= 800 && frame < 3 ? frames[frame].Data[0] : 0);
					Assert.Equal(expected, BitConverter.ToInt16(played, i * 2));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("DIRECTSOUND_PLAYBACK_FILE", null);
			}
		}

		private static PlayoutFrame Frame(short value)
		{
			short[] data = new short[160];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = value;
			}
			return new PlayoutFrame(data, 0);
		}

		[Fact]
		public void EchoCancellationFallsBackAndUnknownDevicesFail()
		{
			AudioDevice audio = new AudioDevice(null);
			// The device has no echo canceller: it opens on the retry without one.
			Assert.True(audio.SetDevice(Guid.Empty, Guid.Empty, true));
			// The attempt with an echo canceller fails with the code the stub's SoundException
			// calls EffectsUnavailable; the device keeps that code and reports echo cancellation
			// as off.
			Assert.False(audio.EchoCancellation);
			Assert.Equal(unchecked((int)0x887800B0), audio.LastSoundErrorCode);
			// A GUID that matches no playback device, or on the next line no capture device, makes
			// SetDevice return false.
			Assert.False(audio.SetDevice(Guid.NewGuid(), Guid.Empty, true));
			Assert.False(audio.SetDevice(Guid.Empty, Guid.NewGuid(), false));
		}

		[Fact]
		public void DXLoaderListsDevicesAndMapsDescriptionsToGuids()
		{
			DXLoader loader = new DXLoader();
			ArrayList outs = loader.getSoundOutDevs();
			ArrayList ins = loader.getSoundCaptureDevs();
			Assert.Single(outs);
			Assert.Single(ins);
			Device output = (Device)outs[0];
			Device capture = (Device)ins[0];
			Assert.NotEqual(output.Guid, capture.Guid);
			Assert.Equal(new Guid[] { output.Guid, capture.Guid }, loader.getSoundDevGuids(output.Description, capture.Description));
			// A description that names no device gives DirectSound's default device.
			Assert.Equal(new Guid[] { Guid.Empty, capture.Guid }, loader.getSoundDevGuids("", capture.Description));
		}

		[Fact]
		public void AutoStartWritesAndRemovesTheRunEntry()
		{
			// The parameters must follow the quoted executable path in the Run value named
			// EltaRex; turning autostart off must delete the value.
			AutoStart.Current.CommandlineParameters = "-autologin -minimized";
			AutoStart.Current.EnabledThroughStartupMenu = true;
			RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
			Assert.Equal("\"" + Application.ExecutablePath + "\" -autologin -minimized", run.GetValue("EltaRex"));
			AutoStart.Current.EnabledThroughStartupMenu = false;
			run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
			Assert.Null(run.GetValue("EltaRex"));
		}
	}
}
