/*
 * Turns binary JSF message payloads into readable text reports and a hex view. Each Dump method
 * reads flag bytes or words from the payload and appends one line per set bit to a StringBuilder
 * supplied by the caller. For the DVL, situation and composite situation payloads, the flag offset
 * is the marshalled size of DEVData plus the field's offset in the payload struct. The cable
 * counter and bathy status offsets are taken directly from their own structs. The window methods
 * keep at most one log window in errorLogWin, and its Closed handler clears the field so the next
 * open builds a new window.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;

namespace JSFFileViewer
{
	public partial class MainViewModel : ViewModelBase
	{
		/// <summary>
		/// Dump System Status Flags (binary status data)
		/// </summary>
		private void DumpSonarMessageSystemStatusFlags(byte[] aData, StringBuilder stbr)
		{
			// AppendLine adds its own line break after the embedded \r\n, so a blank line follows
			// the heading.
			stbr.AppendLine("Sonar Message System Status Flags and Information:\r\n");

			// These are single-byte reads at fixed offsets 36, 39, 40 and 41. Later reads reach
			// byte 79, so aData must hold at least 80 bytes or an out-of-range exception is
			// thrown.
			byte serviceNeed = aData[36];
			byte storage = aData[39];
			byte temperatureStatus = aData[40];
			byte timeStatus = aData[41];

			// Ten 16-bit values are read from byte offsets 8 through 27.
			short[] lastError = new short[10];

			stbr.Append("Last Error Value:\t");
			for (int i = 0; i < lastError.Length; i++)
			{
				// BitConverter uses the host's byte order, so on little-endian machines this reads
				// little-endian words at offsets 8, 10, … 26.
				lastError[i] = BitConverter.ToInt16(aData, 8 + i * 2);
				stbr.Append(lastError[i].ToString() + " ");
			}

			stbr.Append("\r\n\r\n");

			// The raw integer is scaled by 1/1000 for the second line, so 23500 prints as 23.5.
			int ambientTemperature = BitConverter.ToInt32(aData, 48);
			stbr.Append("Ambient Temperature:\t" + ambientTemperature.ToString() + "\r\n");
			stbr.Append("Ambient Temperature in Standard Units:\t" + (ambientTemperature / 1000.0).ToString() + "\r\n\r\n");

			// The value is read as millivolts and multiplied by 0.001, so 48120 prints as 48.12
			// volts.
			int power48Volts = BitConverter.ToInt32(aData, 52);
			stbr.Append("Power48Volts (in millivolts):\t" + power48Volts.ToString() + "\r\n");
			stbr.Append("Power 48Volts in Standard Units (in volts):\t" + (0.001 * power48Volts).ToString() + "\r\n\r\n");

			stbr.AppendLine("Service Needed:\t" + serviceNeed.ToString());
			stbr.Append("Service Needed Information: \r\n");

			// Each bit is tested on its own, so several lines can print: 0x11 prints the bit 0 and
			// bit 4 lines. "None." appears only when the whole byte is zero.
			if ((serviceNeed & 0x01) != 0) stbr.Append("Bit 0 : SB Power Amp feedback on \r\n channel 0 test failed. \r\n");
			if ((serviceNeed & 0x02) != 0) stbr.Append("Bit 1 : SB Power Amp feedback on secondary channel (1) test failed. \r\n");
			if ((serviceNeed & 0x04) != 0) stbr.Append("Bit 2 : Interface Card diagnostic failed.   \r\n");
			if ((serviceNeed & 0x08) != 0) stbr.Append("Bit 3 : Health Monitor Sensors (formerly the 48 Volt Power Check)\r\n");
			if ((serviceNeed & 0x10) != 0) stbr.Append("Bit 4 : Ambient Temperature Sensor Check Failed \r\n");
			if ((serviceNeed & 0x20) != 0) stbr.Append("Bit 5 : Internal Configuration Error (Missing Pulse File, etc) \r\n");
			if ((serviceNeed & 0x40) != 0) stbr.Append("Bit 6 : Reserved \r\n");
			if ((serviceNeed & 0x80) != 0) stbr.Append("Bit 7 : Temperature sensor failure suspected  \r\n");
			if ((serviceNeed & 0xFF) == 0) stbr.Append("None. \r\n");

			stbr.Append("\r\n");

			stbr.AppendLine("Storage Flags:\t" + storage.ToString());
			stbr.Append("Storage Flags Information: \r\n");

			// Only bits 0, 1, 2 and 7 are decoded. The 0x87 mask on the "None." test covers the
			// same bits, so a value such as 0x08 prints just "None." under the raw number.
			if ((storage & 0x01) != 0) stbr.Append("Bit 0: Disk storage is enabled (should be set when on). \r\n");
			if ((storage & 0x02) != 0) stbr.Append("Bit 1: Disk primary drive error detected.\r\n Operator needs to reset.\r\n");
			if ((storage & 0x04) != 0) stbr.Append("Bit 2: Disk write error on drive - \r\nall storage disabled.\r\n");
			if ((storage & 0x80) != 0) stbr.Append("Bit 7: Disk playback is enabled. \r\n");
			if ((storage & 0x87) == 0) stbr.Append("None. \r\n");

			stbr.Append("\r\n");

			stbr.AppendLine("Temperature Status:\t" + temperatureStatus.ToString());
			stbr.Append("Temperature Status Information:  \r\n");
			// Bits 0 to 5 are decoded, and the 0x3F mask matches them, so bits 6 and 7 are
			// ignored.
			if ((temperatureStatus & 0x01) != 0) stbr.Append("0 : Temperature is OK.  \r\n");
			if ((temperatureStatus & 0x02) != 0) stbr.Append("1 : Temperature is in error - below minimum possible value.  \r\n");
			if ((temperatureStatus & 0x04) != 0) stbr.Append("2 : Temperature is below recommended value.   \r\n");
			if ((temperatureStatus & 0x08) != 0) stbr.Append("3 : Temperature is above recommended value.   \r\n");
			if ((temperatureStatus & 0x10) != 0) stbr.Append("4 : Temperature is too high - PINGING IS DISABLED. \r\n");
			if ((temperatureStatus & 0x20) != 0) stbr.Append("5 : Temperature is in error - above maximum possible value.     \r\n");
			if ((temperatureStatus & 0x3F) == 0) stbr.Append("None. \r\n");

			stbr.Append("\r\n");

			stbr.AppendLine("Time Status:\t" + timeStatus.ToString());
			stbr.Append("Time Status Information: \r\n");
			// The low nibble is an enumerated source code, not a set of flags, so a switch picks
			// exactly one line; codes 8 to 15 fall to the default.
			byte flag = (byte)(timeStatus & 0x0F);
			switch (flag)
			{
				case 0: stbr.Append("0 : No time sync active.  \r\n"); break;
				case 1: stbr.Append(" 1 : CPU (CPUS RTC - (assumes an NTP server is active)).   \r\n"); break;
				case 2: stbr.Append(" 2 : Network time sync active. \r\n"); break;
				case 3: stbr.Append(" 3 : ZDA time sync active.    \r\n"); break;
				case 4: stbr.Append(" 4 : RMC time sync active.    \r\n"); break;
				case 5: stbr.Append(" 5 : GGA time sync active.      \r\n"); break;
				case 6: stbr.Append(" 6 : GLL time sync active.     \r\n"); break;
				case 7: stbr.Append("  7 : ETC time sync active.      \r\n"); break;
				default: stbr.Append("No Time status information for bits 0-3.    \r\n"); break;
			}

			// Bits 4 to 6 hold a quality code. For 0x23 the low nibble 3 prints ZDA and (0x20 >>
			// 4) = 2 prints marginal sync; codes 3 to 6 fall to the default.
			flag = (byte)((timeStatus & 0x70) >> 4);

			switch (flag)
			{
				case 0: stbr.Append("  0 : Good sync (within 50 ms) \r\n"); break;
				case 1: stbr.Append("  1 : Fair sync (within 300 ms) \r\n"); break;
				case 2: stbr.Append("  2 : Marginal sync (within 1 second)   \r\n"); break;
				case 7: stbr.Append("  7 : Failed time sync (no source or large erros)    \r\n"); break;
				default: stbr.Append("No Time status information for bits 4-6.    \r\n"); break;
			}

			// Bit 7 is tested separately from the two codes above, so every time status produces
			// three lines.
			byte pulse = (byte)((timeStatus & 0x80) >> 7);

			if (pulse == 1)
			{
				stbr.Append(" A PPS is enabled but either not active or not at the expected pulse per second rate. \r\n");
			}
			else
			{
				stbr.Append("No time status information for bit 7 \r\n");
			}
			stbr.Append("\r\n");

			stbr.Append("Serial Port State:\t" + "\r\n");

			// The raw port bytes come from offsets 68 through 75 and are printed before any
			// decoding.
			var serialPortStates = new byte[8];
			for (int i = 0; i < serialPortStates.Length; ++i)
			{
				serialPortStates[i] = aData[68 + i];
				stbr.Append(serialPortStates[i].ToString() + " ");
			}

			stbr.Append("\r\n\r\nSerial Port Status Information  \r\n");

			// k numbers ports across both nibbles: byte i gives port 2i+1 from its low nibble and
			// port 2i+2 from its high nibble, so 16 ports are numbered 1 to 16. A first byte of
			// 0x41 shows port 1 active (1) and port 2 inactive (4).
			int k = 0;

			for (int i = 0; i < serialPortStates.Length; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					if (j == 0)
					{
						flag = (byte)(serialPortStates[i] & 0x0F);
						k = k + 1;
					}
					else
					{
						flag = (byte)((serialPortStates[i] & 0xF0) >> 4);
						k = k + 1;
					}
					stbr.Append("Port: " + k.ToString() + "\tserial status: " + flag.ToString() + "\r\n");

					// Nibble values 7 to 15 have no meaning here and print "None.".
					switch (flag)
					{
						case 0: stbr.Append("0 : Port is not configured for I/O (inactive).   \r\n\r\n"); break;
						case 1: stbr.Append("1 : Active and normal operation.    \r\n\r\n"); break;
						case 2: stbr.Append("2 : Authorization failure.    \r\n\r\n"); break;
						case 3: stbr.Append("3 : Port error (eg open failed - physical port does not exist).  \r\n\r\n"); break;
						case 4: stbr.Append("4 : Port inactive (eg no connected device or wrong baud rate).   \r\n\r\n"); break;
						case 5: stbr.Append("5 : No valid data - bytes are being received buy does not parse.  \r\n\r\n"); break;
						case 6: stbr.Append("6 : Too much data - perhaps the port has been configurated for too low of a baud rate (does not meet MinIdlePercent keyword value.  \r\n\r\n"); break;
						default:
							stbr.Append("None.\r\n\r\n"); break;
					}
				}
			}

			// A 32-bit word at offsets 76 to 79. Bits 0 to 13 are decoded and the 0x3FFF mask
			// matches them, so higher bits alone lead to "None.".
			int alert = BitConverter.ToInt32(aData, 76);

			stbr.Append("\r\nRuntime Alerts:\t" + alert.ToString() + "\r\n");
			stbr.Append("Runtime Alert Information:  \r\n");
			if ((alert & 0x1) != 0) stbr.Append("0 : Cannot find sonar acquisition device.  \r\n");
			if ((alert & 0x2) != 0) stbr.Append("1 : No network connection.   \r\n");
			if ((alert & 0x4) != 0) stbr.Append("2 : Password expired.   \r\n");
			if ((alert & 0x8) != 0) stbr.Append("3 : Data recording file error.  \r\n");
			if ((alert & 0x10) != 0) stbr.Append("4 : Serial port error.  \r\n");
			if ((alert & 0x20) != 0) stbr.Append("5 : Time sync not active.   \r\n");
			if ((alert & 0x40) != 0) stbr.Append("6 : System is out of the water, ping rate limits being applied. \r\n");
			if ((alert & 0x80) != 0) stbr.Append("7 : One PPS Trigger In Event not active or at wrong rate.  \r\n");
			if ((alert & 0x100) != 0) stbr.Append("8 : Container Message received with non-recent time stamp.  \r\n");
			if ((alert & 0x200) != 0) stbr.Append("9 : Power Amp Fault Detected (eg overcurrent or other event).   \r\n");
			if ((alert & 0x400) != 0) stbr.Append("10 : CRC Fault   \r\n");
			if ((alert & 0x800) != 0) stbr.Append("11 : Eletronics Hot.  When hot the amp enables will be disabled to minimize overheating - so not useful data will be received.     \r\n");
			if ((alert & 0x1000) != 0) stbr.Append("12: SSL preamp sense error. Preamp sense indicates a wiring error, amp enables will be disabled to prevent damage - no useful data will be received. \r\n");
			// Unlike the earlier lines, this text and the "None." below end without a line break,
			// so anything the caller appends next continues on the same line.
			if ((alert & 0x2000) != 0) stbr.Append("13: SSH. Preamp sense indicates a wiring error, amp enables will be disabled to prevent damage - no useful data will be received.");
			if ((alert & 0x3FFF) == 0) stbr.Append("None.");

		}

		/// <summary>
		/// Dump Doppler Log (DVL) Flags (binary status data)
		/// </summary>
		private void DumpDopplerLogFlags(byte[] aData, StringBuilder stbr)
		{
			// The DVL payload follows a DEVData header, so the flag offset is the marshalled
			// header size plus the field offset inside DEVDVL. Marshal.OffsetOf throws
			// ArgumentException if "Flags" is not a field of that type, so renaming the field
			// breaks this at run time.
			int messageHeaderOffset = Marshal.SizeOf(typeof(DEVData));

			IntPtr ptr = Marshal.OffsetOf(typeof(DEVDVL), "Flags");
			int nOffset2Flags = ptr.ToInt32() + messageHeaderOffset;
			int flags = BitConverter.ToInt32(aData, nOffset2Flags);

			// Convert.ToString with base 16 prints lowercase two's-complement hex, so a word with
			// bit 31 set shows as eight digits, such as 80000001.
			stbr.AppendLine("Flags : 0x" + Convert.ToString(flags, 16));

			if ((flags & 0x01) == 0x01) stbr.AppendLine("\tX, Y Velocity present");
			// Bit 1 chooses the coordinate frame, so unlike the other bits it prints a line
			// whether it is set or clear.
			if ((flags & 0x02) == 0x02) stbr.AppendLine("\tVelocity in ship coords");
			else                        stbr.AppendLine("\tVelocity in earth coords");
			if ((flags & 0x04) == 0x04) stbr.AppendLine("\tZ Velocity present");
			if ((flags & 0x08) == 0x08) stbr.AppendLine("\tX, Y Water Velocity present");
			if ((flags & 0x10) == 0x10) stbr.AppendLine("\tZ Water Velocity present");
			if ((flags & 0x20) == 0x20) stbr.AppendLine("\tAltitude presentt");
			if ((flags & 0x40) == 0x40) stbr.AppendLine("\tHeading present");
			if ((flags & 0x80) == 0x80) stbr.AppendLine("\tPitch present");
			if ((flags & 0x100) == 0x100) stbr.AppendLine("\tRoll present");
			if ((flags & 0x200) == 0x200) stbr.AppendLine("\tTemperature present");
			if ((flags & 0x400) == 0x400) stbr.AppendLine("\tDepth present");
			if ((flags & 0x800) == 0x800) stbr.AppendLine("\tSalinity present");
			if ((flags & 0x1000) == 0x1000) stbr.AppendLine("\tSound velocity present");
			// int & uint widens both operands to long. Sign extension keeps bit 31, so this
			// matches exactly when flags is negative.
			if ((flags & 0x80000000) == 0x80000000) stbr.AppendLine("\tNError detected");
		}


		/// <summary>
		/// Dump ValdeNex DVL Flags and Status (binary status data)
		/// </summary>
		private void DumpValdeNexDVLFlagsAndStatus(byte[] aData, StringBuilder stbr)
		{
			int messageHeaderOffset = Marshal.SizeOf(typeof(DEVData));

			// The offset is found the same way as in the DVL method, here from DEVETDVLType's
			// validityFlags field; only bits 0 to 7 are decoded.
			IntPtr ptr = Marshal.OffsetOf(typeof(DEVETDVLType), "validityFlags");
			int nOffset2Flags = ptr.ToInt32() + messageHeaderOffset;
			int flags = BitConverter.ToInt32(aData, nOffset2Flags);

			stbr.AppendLine("Valid Flags : 0x" + Convert.ToString(flags, 16));

			if ((flags & 0x01) == 0x01) stbr.AppendLine("\tBottom velocities and quality valid");
			if ((flags & 0x02) == 0x02) stbr.AppendLine("\tBeam distances and status valid");
			if ((flags & 0x04) == 0x04) stbr.AppendLine("\tWater velocities and quality valid");
			if ((flags & 0x08) == 0x08) stbr.AppendLine("\tWater sound velocity valid");
			if ((flags & 0x10) == 0x10) stbr.AppendLine("\tAltitude valid " );
			if ((flags & 0x20) == 0x20) stbr.AppendLine("\tDepth valid " );
			if ((flags & 0x40) == 0x40) stbr.AppendLine("\tMounting angle valid " );
			if ((flags & 0x80) == 0x80) stbr.AppendLine("\tFrequency valid " );

			// The offset scheme is reused for a single status byte, so only its eight bits can be
			// reported.
			ptr = Marshal.OffsetOf(typeof(DEVETDVLType), "bottomDistanceStatus");
			int nOffset2Status = ptr.ToInt32() + messageHeaderOffset;
			byte status = aData[nOffset2Status];

			stbr.AppendLine();
			stbr.AppendLine("Status of bottom distance : 0x" + Convert.ToString(status, 16));

			if ((status & 0x01) == 0x01) stbr.AppendLine("\tDepth is less than the minimum range setting or greater than the maximum range setting");
			if ((status & 0x02) == 0x02) stbr.AppendLine("\tGating inconsistency detected");
			if ((status & 0x04) == 0x04) stbr.AppendLine("\tLength of reflected transmit pulse does not match pulse used");
			if ((status & 0x08) == 0x08) stbr.AppendLine("\tStart of first reflection of transmit pulse not detected");
			if ((status & 0x10) == 0x10) stbr.AppendLine("\tEnd of first reflection of transmit pulse not detected");
			if ((status & 0x20) == 0x20) stbr.AppendLine("\tDepth too shallow for pulse sample");
			if ((status & 0x40) == 0x40) stbr.AppendLine("\tdata sample length too short for successful bottom detection");
			if ((status & 0x080) == 0x80) stbr.AppendLine("\tSNR below acceptable threshold");

		}

		/// <summary>
		/// Dump Situation Message Flags
		/// </summary>
		private void DumpSituationMessageFlags(byte[] aData, StringBuilder stbr)
		{
			// The offset is computed the same way from DEVSituation's ValidityFlags field. Bits 0
			// to 27 are each reported, and higher bits are not.
			int messageHeaderOffset = Marshal.SizeOf(typeof(DEVData));

			IntPtr ptr = Marshal.OffsetOf(typeof(DEVSituation), "ValidityFlags");
			int nOffset2Flags = ptr.ToInt32() + messageHeaderOffset;
			int flags = BitConverter.ToInt32(aData, nOffset2Flags);

			stbr.AppendLine("Valid Flags : 0x" + Convert.ToString(flags, 16));

			if ((flags & 0x01) == 0x01) stbr.AppendLine("\tMicrosecond Timestamp Valid");
			if ((flags & 0x02) == 0x02) stbr.AppendLine("\tLat Valid");
			if ((flags & 0x04) == 0x04) stbr.AppendLine("\tLon Valid");
			if ((flags & 0x08) == 0x08) stbr.AppendLine("\tDepth Valid");
			if ((flags & 0x10) == 0x10) stbr.AppendLine("\tHeading Valid");
			if ((flags & 0x20) == 0x20) stbr.AppendLine("\tPitch Valid");
			if ((flags & 0x40) == 0x40) stbr.AppendLine("\tRoll Valid");
			if ((flags & 0x80) == 0x80) stbr.AppendLine("\tX Relative Position Valid");
			if ((flags & 0x100) == 0x100) stbr.AppendLine("\tY Relative Position Valid");
			if ((flags & 0x200) == 0x200) stbr.AppendLine("\tZ Relative Position Valid");
			if ((flags & 0x400) == 0x400) stbr.AppendLine("\tX Velocity Valid");
			if ((flags & 0x800) == 0x800) stbr.AppendLine("\tY Velocity Valid");
			if ((flags & 0x1000) == 0x1000) stbr.AppendLine("\tZ Velocity Valid");
			if ((flags & 0x2000) == 0x2000) stbr.AppendLine("\tNorth Velocity Valid");
			if ((flags & 0x4000) == 0x4000) stbr.AppendLine("\tEast Velocity Valid");
			if ((flags & 0x8000) == 0x8000) stbr.AppendLine("\tDown Velocity Valid");
			if ((flags & 0x10000) == 0x10000) stbr.AppendLine("\tX Angular Rate Valid");
			if ((flags & 0x20000) == 0x20000) stbr.AppendLine("\tY Angular Rate Valid");
			if ((flags & 0x40000) == 0x40000) stbr.AppendLine("\tZ Angular Rate Valid");
			if ((flags & 0x80000) == 0x80000) stbr.AppendLine("\tX Acceleration Valid");
			if ((flags & 0x100000) == 0x100000) stbr.AppendLine("\tY Acceleration Valid");
			if ((flags & 0x200000) == 0x200000) stbr.AppendLine("\tZ Acceleration Valid");
			if ((flags & 0x400000) == 0x400000) stbr.AppendLine("\tLat Standard Deviation Valid");
			if ((flags & 0x800000) == 0x800000) stbr.AppendLine("\tLon Standard Deviation Valid");
			if ((flags & 0x1000000) == 0x1000000) stbr.AppendLine("\tDepth Standard Deviation Valid");
			if ((flags & 0x2000000) == 0x2000000) stbr.AppendLine("\tHeading Standard Deviation Valid");
			if ((flags & 0x4000000) == 0x4000000) stbr.AppendLine("\tPitch Standard Deviation Valid");
			if ((flags & 0x8000000) == 0x8000000) stbr.AppendLine("\tRoll Standard Deviation Valid");
		}


		/// <summary>
		/// Dump Composite Situation Message Flags
		/// </summary>
		private void DumpCompositeSituationMessageFlags(byte[] aData, StringBuilder stbr)
		{
			int messageHeaderOffset = Marshal.SizeOf(typeof(DEVData));

			// The offset is computed as in the other header-relative dumps; bits 0 to 12 are
			// decoded.
			IntPtr ptr = Marshal.OffsetOf(typeof(DEVCompositeSituationType), "validityFlags");
			int nOffset2Flags = ptr.ToInt32() + messageHeaderOffset;
			int flags = BitConverter.ToInt32(aData, nOffset2Flags);

			stbr.AppendLine("Valid Flags : 0x" + Convert.ToString(flags, 16));

			if ((flags & 0x01) == 0x01)		stbr.AppendLine("\tTimestamp Valid");
			if ((flags & 0x02) == 0x02)		stbr.AppendLine("\tLon Valid");
			if ((flags & 0x04) == 0x04)		stbr.AppendLine("\tLat Valid");
			if ((flags & 0x08) == 0x08)		stbr.AppendLine("\tDepth Valid");
			if ((flags & 0x10) == 0x10)		stbr.AppendLine("\tAltitude Valid");
			if ((flags & 0x20) == 0x20)		stbr.AppendLine("\tHeave Valid");
			if ((flags & 0x40) == 0x40)		stbr.AppendLine("\tVelocity 1 and 2 Valid");
			if ((flags & 0x80) == 0x80)		stbr.AppendLine("\tVelocity Down Valid");
			if ((flags & 0x100) == 0x100)	stbr.AppendLine("\tPitch Valid");
			if ((flags & 0x200) == 0x200)	stbr.AppendLine("\tRoll Valid");
			if ((flags & 0x400) == 0x400)	stbr.AppendLine("\tHeading Valid");
			if ((flags & 0x800) == 0x800)	stbr.AppendLine("\tSound Speed Valid");
			if ((flags & 0x1000) == 0x1000) stbr.AppendLine("\tWater Temperature Valid");
		}


		/// <summary>
		/// Dump Sonar Cable Counter Flags
		/// </summary>
		private void DumpSonarCableCounterFlags(byte[] aData, StringBuilder stbr)
		{
			// No DEVData size is added here, so aData must begin at the SonarMessageCableCounter
			// layout itself.
			IntPtr ptr = Marshal.OffsetOf(typeof(SonarMessageCableCounter), "LengthFlag");
			int nOffset = ptr.ToInt32();
			Int16 lengthFlag = BitConverter.ToInt16(aData, nOffset);
			// The next three flags are assumed to follow LengthFlag back to back at 2-byte steps,
			// rather than being looked up by field name. Any nonzero value counts as set.
			nOffset += 2; //Int16
			Int16 speedFlag = BitConverter.ToInt16(aData, nOffset);
			nOffset += 2; //Int16
			Int16 errFlag = BitConverter.ToInt16(aData, nOffset);
			nOffset += 2; //Int16
			Int16 tensionFlag = BitConverter.ToInt16(aData, nOffset);

			stbr.AppendLine("Flags:");
			if (lengthFlag != 0) stbr.AppendLine("\tCable Length Valid");
			if (speedFlag != 0) stbr.AppendLine("\tCable Speed Valid");
			if (errFlag != 0) stbr.AppendLine("\tError");
			if (tensionFlag != 0) stbr.AppendLine("\tTension Valid");
		}

		/// <summary>
		/// Dump Bathy Status Flags
		/// </summary>
		private void DumpBathyStatusFlags(byte[] aData, StringBuilder stbr)
		{
			// This offset is also taken from the start of aData, using StatusMessageType's layout.
			IntPtr ptr = Marshal.OffsetOf(typeof(StatusMessageType), "flags");
			int nOffset = ptr.ToInt32();
			UInt16 flags = BitConverter.ToUInt16(aData, nOffset);

			// "X" formats uppercase hex with no padding, so flags of 5 prints 0x5.
			stbr.AppendLine("Valid Flags: 0x" + flags.ToString("X"));
			if ((flags & 0x01) == 0x01) stbr.AppendLine("\tGGAStatus Valid");
			if ((flags & 0x02) == 0x02) stbr.AppendLine("\tGGKStatus Valid");
			if ((flags & 0x04) == 0x04) stbr.AppendLine("\tNumber of Satellites Valid");
			if ((flags & 0x08) == 0x08) stbr.AppendLine("\tDilution of precision");
		}

		
		/// <summary>
		/// Displays binary content of a message (Header+Data) in Hexadecimal format
		/// </summary>
		private void DisplayBinaryMessageData(byte[] aHeader, byte[] aData)
		{
			// Each header byte is written as a space and two hex digits, then " |" separates the
			// header from the data bytes.
			StringBuilder stbr = new StringBuilder();

			foreach (byte b in aHeader)
			{
				stbr.Append(' ');
				stbr.Append(b.ToString("X2"));
			}

			stbr.Append(" |");

			// With null data, the view holds only the header bytes and the separator.
			if (aData != null)
			{
				for (int i = 0; i < aData.Length; ++i)
				{
					// At most 240 data bytes are shown, so a 300-byte payload displays only its
					// first 240 bytes.
					if (i>=240)
					{
						break;
					}

					stbr.Append(' ');
					stbr.Append(aData[i].ToString("X2"));
				}
			}

			// The finished text is published through the MessageBinaryContent property.
			MessageBinaryContent = stbr.ToString();
		}		


		/// <summary>
		/// Called when window is closed - closes the error log window if it is open
		/// </summary>
		public void OnWindowClose()
		{
			// errorLogWin is non-null only while a log window exists, because the Closed handler
			// set in OpenLogWindow resets it.
			if (errorLogWin != null)
			{
				errorLogWin.Close();
			}
		}

		/// <summary>
		/// Open the Log window
		/// </summary>
		public void OpenLogWindow()
		{
			// The window is created lazily. Nulling the field on Closed matters because a closed
			// WPF Window cannot be shown again, so a later call builds a fresh one.
			if (errorLogWin == null)
			{
				errorLogWin = new LogWindow(ErrorLogger);
				errorLogWin.Title = "Errors Log";
				errorLogWin.Closed += (s, ce) => { errorLogWin = null; };
			}

			// A minimized window is restored first so that Show and Activate actually bring it
			// into view.
			if (errorLogWin.WindowState == WindowState.Minimized)
			{
				errorLogWin.WindowState = WindowState.Normal;
			}

			// Show the window
			errorLogWin.Show();
			// Activate brings an already open window to the front.
			errorLogWin.Activate();
		}

		/// <summary>
		/// Open the log window and Append the error messages if any occurred.
		/// </summary>
		public void OnDisplayErrorMessages()
		{
			// AddErrorMessage runs before the window opens, so whatever it adds is in place when
			// the window is shown or brought forward.
			AddErrorMessage();
			OpenLogWindow();
		}

		/// <summary>
		/// Skips the Kongsberg features if any and return the data that follows.
		/// </summary>
		/// <param name="header">JSF message header</param>
		/// <param name="data">JSF message data</param>
		static byte[] SkipKongsbergHeader(ref SonarMessageHeader header, byte[] data)
		{
			// When the header's ByteCount exceeds the marshalled size of SonarMessageStatus, the
			// method returns a new array holding the last bytes of data. With a struct size of 80
			// and 100 bytes of data, it copies bytes 20 to 99. Otherwise it returns the same array
			// it was given.
			if (header.ByteCount > Marshal.SizeOf<SonarMessageStatus>())
			{
				var temp = new byte[Marshal.SizeOf<SonarMessageStatus>()];
				var start = data.Length - temp.Length;
				Array.Copy(data, start, temp, 0, temp.Length);
				return temp;
			}

			return data;
		}
	}
}
