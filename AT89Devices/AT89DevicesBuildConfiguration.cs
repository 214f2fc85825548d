/*
 * Holds compile-time constants that label a build: two build switches, one client build string,
 * and one build string per supported part. Each build string ends in the same colour label.
 * AT89LP51 copies DeviceClientBuild and DeviceBuildLP51 into fields that its GetDeviceClientBuild
 * and GetDeviceBuild methods return.
 */
namespace AT89Devices
{
	//-------------------
	// Class
	//-------------------
	class AT89DevicesBuildConfiguration
	{
		public const bool SetAsPublicBuild = true;

		public const bool SetAsOCDBuild = true;

		/// <summary>
		/// These are const, so code that reads them gets the value fixed when it is compiled.
		/// Changing a string means rebuilding every reader.
		/// </summary>
		public const string DeviceClientBuild = "AT89Devices: AT89LP Developer Studio. Blue.";

		public const string DeviceBuildS51 = "S51. Blue.";

		public const string DeviceBuildS52 = "S52. Blue.";

		/// <summary>
		/// AT89LP51 stores this in _DeviceBuild, and GetDeviceBuild returns it unchanged.
		/// </summary>
		public const string DeviceBuildLP51 = "LP51. Blue.";

		public const string DeviceBuildLP52 = "LP52. Blue.";

		public const string DeviceBuildLP213 = "LP213. Blue.";

		public const string DeviceBuildLP214 = "LP214. Blue.";

		public const string DeviceBuildLP216 = "LP216. Blue.";

		public const string DeviceBuildLP428 = "LP428. Blue.";

		public const string DeviceBuildLP828 = "LP828. Blue.";

		public const string DeviceBuildLP2052 = "LP2052. Blue.";

		public const string DeviceBuildLP4052 = "LP4052. Blue.";

		public const string DeviceBuildLP3240 = "LP3240. Blue.";

		public const string DeviceBuildLP6440 = "LP6440. Blue.";

		public const string DeviceBuildLP51ED2 = "LP51ED2. Blue.";

		public const string DeviceBuildLP51ID2 = "LP51ID2. Blue.";

		public const string DeviceBuildLP51RD2 = "LP51RD2. Blue.";

		public const string DeviceBuildLP51IC2 = "LP51IC2. Blue.";

		public const string DeviceBuildLP51RB2 = "LP51RB2. Blue.";

		public const string DeviceBuildLP51RC2 = "LP51RC2. Blue.";

		public const string DeviceBuildLP51CC01 = "LP51CC01. Blue.";

		public const string DeviceBuildLP51CC03 = "LP51CC03. Blue.";
	}
}
