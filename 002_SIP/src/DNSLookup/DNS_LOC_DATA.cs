namespace DNSLookup
{
	/// <summary>
	/// Location values are stored as raw integers with no unit conversion.
	/// </summary>
	public struct DNS_LOC_DATA
	{
		public ushort wVersion;

		public ushort wSize;

		public ushort wHorPrec;

		public uint dwLatitude;

		public uint dwLongitude;

		public uint dwAltitude;
	}
}
