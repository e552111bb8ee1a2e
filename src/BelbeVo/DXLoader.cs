using System;
using System.Collections;
using Microsoft.DirectX.DirectSound;
using BelbeVo.Entities;

namespace BelbeVo
{
	/// <summary>
	/// DirectSound's output and capture devices, for the settings window.
	/// </summary>
	public class DXLoader
	{
		private ArrayList outDevs;
		private ArrayList captureDevs;

		public DXLoader()
		{
			outDevs = new ArrayList();
			foreach (DeviceInformation dev in new DevicesCollection())
			{
				outDevs.Add(new Device(dev.DriverGuid, dev.Description));
			}
			captureDevs = new ArrayList();
			foreach (DeviceInformation dev in new CaptureDevicesCollection())
			{
				captureDevs.Add(new Device(dev.DriverGuid, dev.Description));
			}
		}

		public ArrayList getSoundOutDevs()
		{
			return outDevs;
		}

		public ArrayList getSoundCaptureDevs()
		{
			return captureDevs;
		}

		/// <summary>
		/// The Guids of the output and capture devices so described; Guid.Empty, DirectSound's
		/// default device, for a description that names none.
		/// </summary>
		public Guid[] getSoundDevGuids(string outputDescription, string captureDescription)
		{
			return new Guid[] { findGuid(outDevs, outputDescription), findGuid(captureDevs, captureDescription) };
		}

		private static Guid findGuid(ArrayList devs, string description)
		{
			foreach (Device dev in devs)
			{
				if (dev.Description == description)
				{
					return dev.Guid;
				}
			}
			return Guid.Empty;
		}
	}
}
