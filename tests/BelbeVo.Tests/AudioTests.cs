using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using BelbeVo.Entities;
using Xunit;

namespace BelbeVo.Tests
{
	public class AudioTests
	{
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
