// Stands in for Managed DirectX DirectSound's device lists: one output and one capture device.
using System;
using System.Collections;

namespace Microsoft.DirectX.DirectSound
{
	public struct DeviceInformation
	{
		public string Description;
		public string ModuleName;
		public Guid DriverGuid;

		internal DeviceInformation(string description, Guid guid)
		{
			Description = description;
			ModuleName = "";
			DriverGuid = guid;
		}
	}

	public class DevicesCollection : IEnumerable
	{
		internal static readonly DeviceInformation Output = new DeviceInformation("Speakers (file stand-in)", new Guid("6B3E1F0A-4C2D-4F5B-9A61-0D2C7E8B1A01"));

		public IEnumerator GetEnumerator()
		{
			// Yields one fixed device; the library's collection lists the devices the system's
			// drivers report.
			return new DeviceInformation[] { Output }.GetEnumerator();
		}
	}

	public class CaptureDevicesCollection : IEnumerable
	{
		internal static readonly DeviceInformation Input = new DeviceInformation("Microphone (file stand-in)", new Guid("6B3E1F0A-4C2D-4F5B-9A61-0D2C7E8B1A02"));

		public IEnumerator GetEnumerator()
		{
			return new DeviceInformation[] { Input }.GetEnumerator();
		}
	}
}
