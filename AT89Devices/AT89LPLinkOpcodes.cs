/*
 * Gathers the byte codes of the link protocol: client kinds, link variants and versions, handshake
 * bytes, on-chip debug commands, programming commands for each memory region, and link management
 * commands. It also holds the clock source selectors and two default values. AT89LP51 reads these
 * when building packet headers, choosing the ResetLink type, and setting its baud defaults.
 */
namespace AT89Devices
{
	/// <summary>
	/// Declared without an access modifier, so it is internal and visible only inside this
	/// assembly.
	/// </summary>
	class AT89LPLinkOpcodes
	{
		/// <summary>
		/// ResetLink compares only against CLIENT_OCD; CLIENT_ISP is never tested directly.
		/// </summary>
		public const byte CLIENT_OCD = 0x01;
		public const byte CLIENT_ISP = 0x00;

		public const byte LINK_IS_RED = 0x00;
		public const byte LINK_IS_BLUE = 0x01;

		public const byte LINK_VERSION1 = 0x01;				// old AT89S51,AT89S52
		public const byte LINK_VERSION2 = 0x02;				// only AT89LP51,AT89LP52

		/// <summary>
		/// Codes are reused across groups, for example 0x80 here and in RESUME_EXECUTION. A byte
		/// alone does not tell which constant was meant, and a switch listing all of them would not
		/// compile because of duplicate case labels.
		/// </summary>
		public const byte LINK_RESET = 0x80;
		public const byte LINK_HANDSHAKE = 0x55;
		public const byte LINK_HANDSHAKE_OCD = 0x5A;
		public const byte LINK_HANDSHAKE_ISP = 0xA5;
		public const byte LINK_HANDSHAKE_VERSION2 = 0xAA;	// echoed back by a link without version 2

		public const byte TEST_BREAK = 0xC0;

		public const byte RESET_TARGET_AND_RESUME = 0x20;
		public const byte FORCE_BREAK = 0xE0;
		public const byte RESUME_EXECUTION = 0x80;
		public const byte RESUME_AND_EXECUTE_SINGLE_STEP = 0xA0;
		public const byte RESUME_AND_RUN_BY_STEPS = 0xA8;
		public const byte READ_RAM_LOCATION_0 = 0x40;
		public const byte WRITE_RAM_LOCATION_0 = 0x61;
		public const byte READ_RAM_LOCATION = 0x00;
		public const byte WRITE_RAM_LOCATION = 0x01;
		public const byte READ_ACCUMULATOR = 0x1E;
		public const byte READ_SFR_LOCATION = 0x10;
		public const byte WRITE_SFR_LOCATION = 0x11;
		public const byte READ_XRAM_LOCATION = 0x02;
		public const byte WRITE_XRAM_LOCATION = 0x03;
		public const byte READ_CODE_LOCATION = 0x04;
		public const byte AND_SFR_LOCATION = 0x13;
		public const byte OR_SFR_LOCATION = 0x15;
		public const byte WRITE_CODE_FDATA_LOCATION = 0x05;

		public const byte ENTER_PROGRAMMING = 0x21;
		public const byte EXIT_PROGRAMMING = 0x23;
		public const byte TEST_ON = 0xA3;
		public const byte PROGRAMMING_ENABLE = 0xAC;
		public const byte READ_STATUS = 0x60;
		public const byte CHIP_ERASE = 0x8A;

		public const byte LOAD_PAGE_BUFFER = 0x51;
		/// <summary>
		/// Sent as byte 0 of the header by WriteCodePage; its erase-and-write and read counterparts
		/// follow, and the data, fuse, lock-bit and signature groups mirror this pattern.
		/// </summary>
		public const byte WRITE_CODE_PAGE = 0x50;
		public const byte ERASE_AND_WRITE_CODE_PAGE = 0x70;
		public const byte READ_CODE_PAGE = 0x30;
		public const byte WRITE_CODE_BYTE = 0x40;
		public const byte READ_CODE_BYTE = 0x20;

		public const byte WRITE_DATA_PAGE = 0xD0;
		public const byte ERASE_AND_WRITE_DATA_PAGE = 0xD2;
		public const byte READ_DATA_PAGE = 0xB0;
		public const byte WRITE_DATA_BYTE = 0xC0;
		public const byte READ_DATA_BYTE = 0xA0;

		public const byte WRITE_USER_FUSES = 0xE1;
		public const byte ERASE_AND_WRITE_USER_FUSES = 0xF1;
		public const byte READ_USER_FUSES = 0x61;

		public const byte WRITE_HIDDEN_FUSES = 0xE8;
		public const byte ERASE_AND_WRITE_HIDDEN_FUSES = 0xF8;
		public const byte READ_HIDDEN_FUSES = 0x68;

		public const byte WRITE_LOCK_BITS = 0xE4;
		public const byte READ_LOCK_BITS = 0x64;
		public const byte WRITE_LOCK_BITS_BYTE = 0xCE;
		public const byte READ_LOCK_BITS_BYTE = 0x24;

		public const byte WRITE_USER_SIGNATURE = 0x52;
		public const byte ERASE_AND_WRITE_USER_SIGNATURE = 0x72;
		public const byte READ_USER_SIGNATURE = 0x32;
		public const byte WRITE_USER_SIGNATURE_BYTE = 0x42;
		public const byte READ_USER_SIGNATURE_BYTE = 0x22;

		public const byte WRITE_ATMEL_SIGNATURE = 0x58;
		public const byte ERASE_AND_WRITE_ATMEL_SIGNATURE = 0x78;
		public const byte READ_ATMEL_SIGNATURE = 0x38;
		public const byte READ_ATMEL_SIGNATURE_BYTE = 0x28;

		public const byte WRITE_MROW = 0x53;
		public const byte ERASE_AND_WRITE_MROW = 0x73;
		public const byte READ_MROW = 0x33;

		/// <summary>
		/// 0x70 also names ERASE_AND_WRITE_CODE_PAGE; the same overlap holds for 0x72, 0x73 and
		/// 0x78 in this group.
		/// </summary>
		public const byte WRITE_SFR_MAP_TABLE = 0x70;
		public const byte WRITE_LINK_BREAKPOINT = 0x71;
		public const byte SET_BAUD_RATE = 0x72;
		public const byte SET_TARGET_WR_TYPE = 0x73;
		public const byte SFR_BURST_READ = 0x74;
		public const byte RAM_BURST_READ = 0x75;
		public const byte READ_FIRMWARE_VERSION = 0x76;
		public const byte RD_FSTT = 0x77;			// blue version 2 link support read/write fast
		public const byte CLEAR_SFR_MAP_TABLE = 0x78;
		public const byte EXECUTE_TARGET_OSC_COUNTER_APPLICATION = 0x78;
		public const byte EXECUTE_TARGET_OSC_CALIBRATION_APPLICATION = 0x79;
		/// <summary>
		/// Shares 0x79 with EXECUTE_TARGET_OSC_CALIBRATION_APPLICATION, as 0x78 is shared above.
		/// </summary>
		public const byte CLEAR_ALL_LINK_BREAKPOINTS = 0x79;


		// Clock sources of EnableTargetOCD, named by the clock-select user fuse bytes 0 and 1
		// that the parts write for them.
		public const int CLOCK_SOURCE_FUSES_00_00 = 0;
		public const int CLOCK_SOURCE_FUSES_FF_00 = 1;
		public const int CLOCK_SOURCE_FUSES_00_FF = 2;
		public const int CLOCK_SOURCE_FUSES_FF_FF = 3;

		// these are not part of the official Atmel Protocol
		public const uint DEFAULT_TARGET_CLOCK_DIVISOR = 0x00000001;
		/// <summary>
		/// Unlike DEFAULT_TARGET_CLOCK_DIVISOR, which the AT89LP51 constructor and ResetBaud use,
		/// this value is not used by the code shown.
		/// </summary>
		public const double LINK_FREQUENCY = 11.059;
	}
}
