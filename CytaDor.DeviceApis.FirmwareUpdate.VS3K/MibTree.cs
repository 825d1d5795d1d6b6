namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
	/// <summary>
	/// MIB byte values for VS3K USB JBCore library calls.
	/// Used when calling GetInfo/SetInfo from VS3K library (vcpFlasher.dll).
	/// </summary>
	public static class MibTree
	{
		// MIB Root: 0x00
		public const byte Root = 0x00;

		// MIB System: 0x01
		public static class System
		{
			public const byte Value = 0x01;

			// MIB Device (System.0)
			public static class Device
			{
				public const byte Value = 0x00;

				// MIB Serial Number (System.0.3)
				// Format: 4 bytes prefix (2 hex bytes + 2 ASCII chars) + 8 ASCII hex chars = 12 bytes total
				public static class SerialNumber
				{
					public const byte Value = 0x03;
					/// <summary>
					/// 4-byte prefix + 8 ASCII hex chars = 12 bytes.
					/// </summary>
					public const int DataSize = 12;
				}
			}

			// MIB Firmware (System.3)
			public static class Firmware
			{
				public const byte Value = 0x03;

				// MIB Version ID (System.3.0) - used to read firmware version
				// Format: 8 bytes - fw.major, fw.minor, fw.release, fw.build, 0, 0, 0, 0
				public static class VersionID
				{
					public const byte Value = 0x00;
					/// <summary>
					/// Request all 8 bytes even though only the first four hold fw.major, minor,
					/// release and build.
					/// </summary>
					public const int DataSize = 8; // Always request 8 bytes
				}

				// MIB Current Bank (System.3.9) - reads which bank is active (1-4)
				public static class CurrentBank
				{
					public const byte Value = 0x09;
					public const int DataSize = 1;
				}

				// MIB Current UPT Bank (System.3.10) - reads which UPT bank is active (1-2)
				public static class CurrentUPT
				{
					public const byte Value = 0x0A;
					/// <summary>
					/// Two bytes are read even though the active UPT bank is 1 or 2.
					/// </summary>
					public const int DataSize = 2;
				}
			}

			// MIB Image (System.4) - image bank operations
			public static class Image
			{
				public const byte Value = 0x04;

				// MIB Get Bank Info (System.4.3)
				public static class GetBankInfo
				{
					public const byte Value = 0x03;
					/// <summary>
					/// The maximum buffer size for a bank info reply.
					/// </summary>
					public const int DataSize = 255;
				}
			}

			// MIB Operation Mode (System.9) - used for DisableAutoLPPF and forceActiveMode
			public static class OpMode
			{
				/// <summary>
				/// Values are unique only within their parent, so a full path is needed. System.9
				/// here and System.3.9 (CurrentBank) share the byte 0x09.
				/// </summary>
				public const byte Value = 0x09;

				// MIB Auto-LPPF Enable (System.9.3) - disable after discovery
				public static class AutoLppfEnable
				{
					/// <summary>
					/// Operation mode and auto-LPPF are separate entries; disabling auto-LPPF is a
					/// one-byte write.
					/// </summary>
					public const byte Value = 0x03;
					public const int DataSize = 1;
				}

				// MIB Request Mode (System.9.1) - request device restart
				public static class RequestMode
				{
					public const byte Value = 0x01;
					public const int DataSize = 1;
				}
			}

			// MIB Host (System.6)
			public static class Host
			{
				public const byte Value = 0x06;

				// MIB Reset (System.6.4)
				public static class Reset
				{
					public const byte Value = 0x04;
					public const int DataSize = 1;
				}
			}
		}

		// MIB Port: 0x03
		public static class Port
		{
			/// <summary>
			/// The byte 0x03 also appears as System.3, which is why the root branch byte must
			/// always be sent with it.
			/// </summary>
			public const byte Value = 0x03;

			// MIB HDBT (Port.1)
			public static class HDBT
			{
				public const byte Value = 0x01;

				// MIB HDBT Link (Port.1.2)
				public static class Link
				{
					public const byte Value = 0x02;
					public const int DataSize = 1;
				}

				// MIB HDBT Operation Mode (Port.1.3)
				public static class OperationMode
				{
					public const byte Value = 0x03;
					public const int DataSize = 1;
				}
			}
		}

		// MIB Networking: 0x04
		public static class Networking
		{
			public const byte Value = 0x04;

			// MIB Sessions (Networking.1)
			public static class Sessions
			{
				public const byte Value = 0x01;

				// MIB MAC Chain Query (Networking.1.5) - 500-byte buffer for discovery
				public static class MACChainQuery
				{
					public const byte Value = 0x05;
					/// <summary>
					/// The discovery buffer is 500 bytes, the largest reply the chain query
					/// expects.
					/// </summary>
					public const int DataSize = 500;
				}
			}
		}

		// MIB Utilities: 0x05
		public static class Utilities
		{
			public const byte Value = 0x05;

			// MIB Customers (Utilities.1)
			public static class Customers
			{
				public const byte Value = 0x01;

				// MIB IT Eprom Version (Utilities.1.2)
				public static class IteFwVersion
				{
					public const byte Value = 0x02;
					public const int DataSize = 16;
				}

				// MIB IT Eprom Operation Enable (Utilities.1.1)
				public static class IteEpromOperationEnable
				{
					public const byte Value = 0x01;
					public const int DataSize = 1;
				}
			}
		}
	}
}
