/**************************************************************
 *
 *                       LINK UPD
 *
 *
 *
 *  This dll must be used by all applications, that should  *
 *  comunicate with a device by LINK UPD.                       *
 *  There are special code that should be included in the       *
 *  application by implementing the interface ILinkUpd          *
 *                                                              *
 ***************************************************************/
using System;
using System.Threading;
using IxbeTo;

namespace PeltaTix
{
	// Indicates the error codes the method FlowInitialize can return.
	public enum FlowInitializeErrors
	{
		FLOW_INIT_OK = 0,
		FLOW_INIT_ERROR_PORT_PTR,
		FLOW_INIT_ERROR_LINK_RESET_WR,
		FLOW_INIT_ERROR_LINK_AUTOBAUD_WR,
		FLOW_INIT_ERROR_LINK_AUTOBAUD_RD,
		FLOW_INIT_ERROR_LINK_AUTOBAUD_RD_NO_MATCH,
		FLOW_INIT_ERROR_LINK_TEST_MODE_WR,
		FLOW_INIT_ERROR_LINK_MODE_RD,
		FLOW_INIT_ERROR_LINK_CLIENT_OCD_UPD_WR,
		FLOW_INIT_ERROR_LINK_RESET_UPD_WR,
		FLOW_INIT_ERROR_LINK_AUTOBAUD_UPD_WR,
		FLOW_INIT_ERROR_LINK_AUTOBAUD_UPD_RD,
		FLOW_INIT_ERROR_LINK_AUTOBAUD_RD_UPD_NO_MATCH,
		FLOW_INIT_ERROR_LINK_TEST_MODE_UPD_WR,
		FLOW_INIT_ERROR_LINK_MODE_UPD_RD,
		FLOW_INIT_ERROR_UNKNOW_LINK_MODE
	}

	// Indicates the error codes the method FlowExit can return.
	public enum FlowExitErrors
	{
		FLOW_EXIT_OK = 0,
		FLOW_EXIT_ERROR_PORT_PTR,
		FLOW_EXIT_ERROR_LINK_WR_BOOT_WR,
		FLOW_EXIT_ERROR_LINK_WR_BOOT_VALUE_WR,
		FLOW_EXIT_ERROR_LINK_WR_BOOT_VALUE_RESP,
		FLOW_EXIT_ERROR_LINK_WR_BOOT_VALUE_RESP_NO_MATCH,
		FLOW_EXIT_ERROR_LINK_RESET_WR
	}
	
	public interface ILinkUpd
	{

		
		// Get Driver Signature.
		string getDriverSignature();
		
		// Sets the port used to talk to the device.
		bool initialize(IPortTalk portTalk);
		
		// Get Version of Link.
		byte getLinkVersion();
		
		// Flow Wanted for Update. This function will open the new FW Version.
		int updFlowInitialize();
		
		// Write Flag in Boot Version.
		bool writeFirmwareBootStatusFlag(byte value);
				
		// Write Flag in Version and Revision.
		bool writeFirmwareVersionAndRevision(byte version, byte revision);
		
		// Read Flag in Boot Version.
		bool readFirmwareBootStatusFlag(out byte status);
		
		// Read Date from Firmware.
		bool readLinkFirmwareDate(out byte[] buffer);		
		
		// Read version from Firmware.
		bool readLinkFirmwareVersion(out byte version);
		
		// Read Flag in Firmware Status.
		bool readLinkFirmwareStatus(out byte status);
		
		// This function will write the firmware on the device.
		bool writeLinkFirmware(ref byte[] buffer);

		// This function will read the firmware from the device.
		bool readLinkFirmware(out byte[] buffer);
		
		// This function close the Flow for Update.
		int updFlowExit();
		
	}

	/// <summary>
	/// Implements the contract over one stored port. Link-level opcodes are written raw, one byte
	/// each, while system commands and firmware frames go through the nibble encoders below.
	/// Replies are read back after waiting for the expected byte count.
	/// </summary>
	public class LinkUpd : ILinkUpd
	{
		/// <summary>
		/// Stays null until initialize is called; only getLinkVersion, updFlowInitialize and
		/// updFlowExit check it for null before use.
		/// </summary>
		private IPortTalk interfacePortTalk;
		private string signature = "Signature: LinkUpd";

		public LinkUpd()
		{
		}

		public string getDriverSignature()
		{
			return signature;
		}

		public bool initialize(IPortTalk portTalk)
		{
			// The port is stored as given, null included, and true is returned in every case.
			interfacePortTalk = portTalk;
			return true;
		}

		public byte getLinkVersion()
		{
			// The values 32 to 37 each mark a failed step, in the same order as the checks below;
			// 2, 18 and 1 come from the mode reply.
			if (interfacePortTalk == null)
				return 32;

			if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_RESET }, 0, 1))
				return 33;

			Thread.Sleep(1000);

			if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_AUTOBAUD }, 0, 1))
				return 34;

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return 35;

			byte response = interfacePortTalk.Read();
			if (response != LinkOpcodes.LINK_AUTOBAUD)
				return 36;

			if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_TEST_MODE }, 0, 1))
				return 37;

			// The byte after LINK_TEST_MODE is compared with the two mode values: LINK_MODE_NORMAL
			// gives 2, LINK_MODE_UPD gives 18, and any other byte gives 1.
			response = interfacePortTalk.Read();
			if (response == LinkOpcodes.LINK_MODE_NORMAL)
				return 2;
			if (response == LinkOpcodes.LINK_MODE_UPD)
				return 18;
			return 1;
		}

		/// <summary>
		/// Brings the device into update mode with a reset, a one-second pause, an autobaud echo
		/// check, then a test-mode query whose reply gives the current mode.
		/// </summary>
		public int updFlowInitialize()
		{
			if (interfacePortTalk == null)
				return (int)FlowInitializeErrors.FLOW_INIT_ERROR_PORT_PTR;

			if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_RESET }, 0, 1))
				return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_RESET_WR;

			Thread.Sleep(1000);

			if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_AUTOBAUD }, 0, 1))
				return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_AUTOBAUD_WR;

			// Exactly one reply byte must be waiting, so zero or several both fail, and that byte
			// must echo LINK_AUTOBAUD.
			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_AUTOBAUD_RD;

			if (interfacePortTalk.Read() != LinkOpcodes.LINK_AUTOBAUD)
				return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_AUTOBAUD_RD_NO_MATCH;

			if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_TEST_MODE }, 0, 1))
				return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_TEST_MODE_WR;

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_MODE_RD;

			byte mode = interfacePortTalk.Read();
			// A device already in update mode succeeds here without any switch.
			if (mode == LinkOpcodes.LINK_MODE_UPD)
				return (int)FlowInitializeErrors.FLOW_INIT_OK;

			if (mode == LinkOpcodes.LINK_MODE_NORMAL)
			{
				// From normal mode, LINK_CLIENT_OCD followed by LINK_RESET_UPD restarts the
				// device, and the same autobaud and test-mode exchange is repeated with the _UPD
				// error codes.
				if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_CLIENT_OCD }, 0, 1))
					return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_CLIENT_OCD_UPD_WR;

				if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_RESET_UPD }, 0, 1))
					return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_RESET_UPD_WR;

				Thread.Sleep(1000);

				if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_AUTOBAUD }, 0, 1))
					return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_AUTOBAUD_UPD_WR;

				if (interfacePortTalk.WaitOnByteInBuffer() != 1)
					return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_AUTOBAUD_UPD_RD;

				if (interfacePortTalk.Read() != LinkOpcodes.LINK_AUTOBAUD)
					return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_AUTOBAUD_RD_UPD_NO_MATCH;

				if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_TEST_MODE }, 0, 1))
					return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_TEST_MODE_UPD_WR;

				if (interfacePortTalk.WaitOnByteInBuffer() != 1)
					return (int)FlowInitializeErrors.FLOW_INIT_ERROR_LINK_MODE_UPD_RD;

				mode = interfacePortTalk.Read();
				if (mode == LinkOpcodes.LINK_MODE_UPD)
					return (int)FlowInitializeErrors.FLOW_INIT_OK;
			}

			// Reached when the first mode reply is neither known value, or when the reply after
			// the switch is still not LINK_MODE_UPD.
			return (int)FlowInitializeErrors.FLOW_INIT_ERROR_UNKNOW_LINK_MODE;
		}

		/// <summary>
		/// Returns false if the port write fails, if not exactly one reply byte waits, or if the
		/// reply is not 80. No null check on the port is made.
		/// </summary>
		public bool writeFirmwareBootStatusFlag(byte value)
		{
			// The opcode goes out as two control nibbles and the value as two data nibbles, so
			// four bytes reach the port before the reply is awaited.
			if (!writePortLinkControl(new byte[] { LinkOpcodes.WR_BOOT }, 0, 1))
				return false;

			if (!writePortData(new byte[] { value }, 0, 1))
				return false;

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return false;

			// 80 acknowledges the write, as updFlowExit requires.
			if (interfacePortTalk.Read() != 80)
				return false;

			return true;
		}

		public bool writeFirmwareVersionAndRevision(byte version, byte revision)
		{
			// WR_REV is sent as control nibbles, then version and revision as two separate data
			// writes, and exactly one reply byte is expected.
			if (!writePortLinkControl(new byte[] { LinkOpcodes.WR_REV }, 0, 1))
				return false;

			if (!writePortData(new byte[] { version }, 0, 1))
				return false;

			if (!writePortData(new byte[] { revision }, 0, 1))
				return false;

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return false;

			if (interfacePortTalk.Read() == 80)
				return false;

			return true;
		}

		public bool readFirmwareBootStatusFlag(out byte status)
		{
			// status is zeroed first so the out value is defined on every failure path; the reply
			// byte is returned without any check on its value.
			status = 0;

			if (!writePortLinkControl(new byte[] { LinkOpcodes.RD_BOOT }, 0, 1))
				return false;

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return false;

			status = interfacePortTalk.Read();
			return true;
		}

		public bool readLinkFirmwareDate(out byte[] buffer)
		{
			// The array is created before anything is sent, so a failed request still hands back
			// four zero bytes; success needs exactly four waiting bytes.
			buffer = new byte[4];

			if (!writePortLinkControl(new byte[] { LinkOpcodes.RD_DATE }, 0, 1))
				return false;

			if (interfacePortTalk.WaitOnByteInBuffer() != 4)
				return false;

			readInBuffer(buffer);
			return true;
		}

		public bool readLinkFirmwareVersion(out byte version)
		{
			version = 0;

			if (!writePortLinkControl(new byte[] { LinkOpcodes.RD_FVER }, 0, 1))
				return false;

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return false;

			version = interfacePortTalk.Read();
			return true;
		}

		public bool readLinkFirmwareStatus(out byte status)
		{
			// Same exchange as readLinkFirmwareVersion but with RD_FSTT: one control-encoded
			// opcode, then exactly one reply byte.
			status = 0;

			if (!writePortLinkControl(new byte[] { LinkOpcodes.RD_FSTT }, 0, 1))
				return false;

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return false;

			status = interfacePortTalk.Read();
			return true;
		}

		public bool writeLinkFirmware(ref byte[] buffer)
		{
			// Only whole 64-byte pages are sent: for a 100-byte buffer pageCount is 1, and the
			// last 36 bytes are left out.
			int pageCount = buffer.GetLength(0) / 64;
			for (int page = 0; page < pageCount; page++)
			{
				byte addressHigh = getAddressHigh(page);
				byte addressLow = getAddressLo(page, 0);
				// Pages below address 0x0800 are skipped. Page 31 gives 31 << 6 = 0x7C0, high byte
				// 7, while page 32 gives 0x800, high byte 8, so pages 0 to 31 are not sent.
				if (addressHigh < 8)
					continue;

				// Frame layout is opcode, address high, address low, then 64 image bytes;
				// writePortData turns these 67 bytes into 134 port bytes.
				byte[] frame = new byte[67];
				frame[0] = LinkOpcodes.WRITE_FIRMWARE;
				frame[1] = addressHigh;
				frame[2] = addressLow;
				Buffer.BlockCopy(buffer, page * 64, frame, 3, 64);

				writePortData(frame, 0, 67);
				// Each page waits 1.5 seconds before its reply is polled, so 96 pages take at
				// least 144 seconds.
				Thread.Sleep(1500);

				int received = 0;
				// WaitOnByteInBuffer is called up to four times and stops at the first non-zero
				// count; the page fails unless that count is exactly one.
				for (int retry = 0; retry < 4; retry++)
				{
					received = (int)interfacePortTalk.WaitOnByteInBuffer();
					if (received != 0)
						break;
				}
				if (received != 1)
					return false;

				byte response = interfacePortTalk.Read();
				// Only the reply values 65 and 68 abort the write; any other single byte counts as
				// success for the page.
				if (response == 65 || response == 68)
					return false;
			}
			return true;
		}

		public bool readLinkFirmware(out byte[] buffer)
		{
			// The image is pre-filled with 0xFF, so the skipped first 2048 bytes come back as
			// 0xFF. 8192 / 64 gives 128 pages, of which pages 32 to 127, 96 in all, are requested.
			buffer = new byte[LinkOpcodes.LINK_LP828_CODE_SIZE];
			for (int index = 0; index < buffer.Length; index++)
				buffer[index] = 0xFF;

			int pageCount = buffer.GetLength(0) / 64;
			for (int page = 0; page < pageCount; page++)
			{
				byte addressHigh = getAddressHigh(page);
				byte addressLow = getAddressLo(page, 0);
				if (addressHigh < 8)
					continue;

				// The request is data-encoded like the write frames, so 3 bytes become 6 port
				// bytes.
				byte[] request = new byte[] { LinkOpcodes.READ_FIRMWARE, addressHigh, addressLow };
				if (!writePortData(request, 0, request.GetLength(0)))
					return false;

				byte[] pageData = new byte[64];
				// The page is copied into the image only once the read took all 64 bytes: with no
				// reply, or a short one left on the port, the read fails.
				if (interfacePortTalk.WaitOnByteInBuffer() == 0)
					return false;
				readInBuffer(pageData);
				if (interfacePortTalk.GetBytesInBuffer() != 0)
					return false;
				Buffer.BlockCopy(pageData, 0, buffer, page * 64, 64);
			}
			return true;
		}

		public int updFlowExit()
		{
			if (interfacePortTalk == null)
				return (int)FlowExitErrors.FLOW_EXIT_ERROR_PORT_PTR;

			// Writes 0xFF as the boot status flag, the same exchange as
			// writeFirmwareBootStatusFlag but with a one-second pause before the reply is awaited.
			// The raw LINK_RESET is sent only after the 80 acknowledgement.
			if (!writePortLinkControl(new byte[] { LinkOpcodes.WR_BOOT }, 0, 1))
				return (int)FlowExitErrors.FLOW_EXIT_ERROR_LINK_WR_BOOT_WR;

			if (!writePortData(new byte[] { 0xFF }, 0, 1))
				return (int)FlowExitErrors.FLOW_EXIT_ERROR_LINK_WR_BOOT_VALUE_WR;

			Thread.Sleep(1000);

			if (interfacePortTalk.WaitOnByteInBuffer() != 1)
				return (int)FlowExitErrors.FLOW_EXIT_ERROR_LINK_WR_BOOT_VALUE_RESP;

			if (interfacePortTalk.Read() != 80)
				return (int)FlowExitErrors.FLOW_EXIT_ERROR_LINK_WR_BOOT_VALUE_RESP_NO_MATCH;

			if (!interfacePortTalk.Write(new byte[] { LinkOpcodes.LINK_RESET }, 0, 1))
				return (int)FlowExitErrors.FLOW_EXIT_ERROR_LINK_RESET_WR;

			return (int)FlowExitErrors.FLOW_EXIT_OK;
		}

		// Sends each byte as two nibbles with the control flag set.
		private bool writePortLinkControl(byte[] buffer, int offset, int numberOfBytes)
		{
			// Bit 0x20 marks a control byte and bit 0x10 marks the low nibble; for WR_BOOT 0x70
			// the port receives 0x27 then 0x30.
			byte highPrefix = 0x20;
			byte lowPrefix = 0x10 | 0x20;
			byte[] encoded = new byte[numberOfBytes * 2];
			for (int index = 0; index < numberOfBytes; index++)
			{
				encoded[index * 2] = (byte)(highPrefix | (buffer[index] >> 4));
				encoded[index * 2 + 1] = (byte)(lowPrefix | (buffer[index] & 0x0F));
			}
			return writePort(encoded, offset, numberOfBytes * 2);
		}

		// Sends each byte as two nibbles as data.
		private bool writePortData(byte[] buffer, int offset, int numberOfBytes)
		{
			// Data bytes keep bit 0x20 clear, which tells them apart from control bytes; 0xAB
			// becomes 0x0A then 0x1B.
			byte highPrefix = 0x00;
			byte lowPrefix = 0x10;
			byte[] encoded = new byte[numberOfBytes * 2];
			for (int index = 0; index < numberOfBytes; index++)
			{
				encoded[index * 2] = (byte)(highPrefix | (buffer[index] >> 4));
				encoded[index * 2 + 1] = (byte)(lowPrefix | (buffer[index] & 0x0F));
			}
			return writePort(encoded, offset, numberOfBytes * 2);
		}

		private bool writePort(byte[] buffer, int offset, int numberOfBytes)
		{
			return interfacePortTalk.Write(buffer, offset, numberOfBytes);
		}

		private void readInBuffer(byte[] buffer)
		{
			// Fills the whole array from the port; callers size it to the reply they expect, 4
			// bytes for the date and 64 for a page.
			interfacePortTalk.Read(buffer);
		}

		private static byte getAddressHigh(int page)
		{
			// Pages are 64 bytes, so page << 6 is the page's byte address; page 33 gives 0x840,
			// high byte 0x08, and page 127 gives 0x1FC0, high byte 0x1F.
			uint address = (uint)(page << 6);
			return (byte)((address & 0xFF00u) >> 8);
		}

		private static byte getAddressLo(int page, int pageIndex)
		{
			uint address = (uint)(page << 6);
			// Low byte of the page address OR-ed with pageIndex; every caller passes 0, so page 33
			// gives 0x40.
			return (byte)((address & 0xFFu) | (byte)pageIndex);
		}
	}
	
	// Common Opcodes for Link.
	internal static class LinkOpcodes
	{
		// Link Constants.
		public const int LINK_LP828_CODE_SIZE			= 8192;			// 8k mega-AVR
	
		// LINK - Link Opcodes.
		public const byte LINK_RESET							= 0x80;
		/// <summary>
		/// The flow methods send these link opcodes raw, and the device must echo LINK_AUTOBAUD
		/// after a reset.
		/// </summary>
		public const byte LINK_AUTOBAUD						= 0x55;
		public const byte LINK_TEST_MODE					= 0xAA;
		/// <summary>
		/// These mode replies are read after LINK_TEST_MODE. They share values with LINK_AUTOBAUD
		/// and LINK_TEST_MODE, so a byte's meaning depends on the command just sent.
		/// </summary>
		public const byte LINK_MODE_NORMAL				= 0x55;
		public const byte LINK_MODE_UPD						= 0xAA;
		public const byte LINK_CLIENT_OCD					= 0x5A;
		public const byte LINK_RESET_UPD					= 0xC0;

		// LINK - Write Firmware Register Mode.
		public const byte WRITE_FIRMWARE					= 0x70;
		/// <summary>
		/// These page opcodes lead the data-encoded frames and are followed by the two address
		/// bytes.
		/// </summary>
		public const byte READ_FIRMWARE					= 0x30;

		// Link SystemOpcodes.
		public const byte WR_BOOT							= 0x70;
		/// <summary>
		/// These system opcodes are sent through writePortLinkControl as two control nibbles each.
		/// </summary>
		public const byte WR_REV							= 0x71;
		public const byte WR_BAUD							= 0x72;
		public const byte WR_TYPE							= 0x73;
		public const byte RD_BOOT							= 0x74;
		public const byte RD_DATE							= 0x75;
		public const byte RD_FVER							= 0x76;
		public const byte RD_FSTT							= 0x77;
	}
}
