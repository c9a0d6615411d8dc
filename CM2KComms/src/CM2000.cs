/*
 * Holds the configuration of a KRA405B, RDR2000 or RDR2100 and converts it to and from a 128-word
 * image that is always stored twice, either as 256 numbered hex text lines or as 512
 * high-byte-first bytes. Property setters keep every value in its encodable range by rerunning
 * KRALimits or RDRLimits after each store. LoadBytes turns raw bytes into the text form and hands
 * it to LoadFile, which rebuilds both copies, requires them to match and carry a valid checksum,
 * chooses Device from word 1 and the option bits, and only then decodes, because the RDR decoders
 * read Device. Encoding goes through getConfigWords, which dispatches on Device, and calcChecksum
 * fills word 0 after every other word is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CM2KComms
{
	public class CM2000
	{
		private Device device = 0;
		/// <summary>
		/// Decides which layout getConfigWords builds and which option bits the RDR decoders and
		/// encoders honour; its setter runs no clamping, so an RDR2000 keeps a Degrees120 sweep
		/// until the next RDR setter call or getRDRConfig.
		/// </summary>
		public Device Device {
			get{ return device; }
			set{ device = value;}
		}

		/// <summary>
		/// Kept at or below the caps in KRALimits, 1023 for the offset and 2500 for each trip
		/// point, and copied unchanged into words 3 to 6 of the KRA image.
		/// </summary>
		private ushort kRA_ZeroFeetOffset = 0;
		private ushort kRA_TripPoint1 = 0;
		private ushort kRA_TripPoint2 = 0;
		private ushort kRA_TripPoint3 = 0;

		/// <summary>
		/// Gains stay in 0 to 100, offsets in -31.75 to 32 and the two nulls in -32 to 31.75, the
		/// ranges the quarter-step byte encodings in getRDRConfig can hold.
		/// </summary>
		private double rDR_RefGain = 0;
		private double rDR_PitchGain = 0;
		private double rDR_RollGain = 0;
		private double rDR_AnalogPitchOffset = 0;
		private double rDR_AnalogRollOffset = 0;
		private double rDR_DigitalPitchOffset = 0;
		private double rDR_DigitalRollOffset = 0;
		private double rDR_RollNull = 0;
		private double rDR_PitchNull = 0;
		private GyroSource rDR_GyroSource = 0;
		private AnalogGyroType rDR_AnalogGyroType = 0;
		private Boolean rDR_GyroCompensation = false;
		private MechanicalScanLimit rDR_MechanicalScanLimit = 0;
		private ConnectorPosition rDR_ConnectorPosition = 0;
		private AltitudeSource rDR_AltitudeSource = 0;
		private RDR_AntennaSweep rDR_AntennaSweep = 0;
		private Boolean rDR_WxGain = false;
		private Boolean rDR_MapGain = false;
		private Boolean rDR_StrutSwitchOverride = false;
		private Boolean rDR_AutomaticRangeLimiting = false;
		private Boolean rDR_AutoStepScan = false;
		private Boolean rDR_SectorScan = false;
		private Boolean rDR_AutoTilt = false;
		private Boolean rDR_TargetAlert = false;

		public ushort KRA_ZeroFeetOffset
		{
			get { return kRA_ZeroFeetOffset; }
			// Each KRA setter stores first and then clamps; a clamp assigns through the property
			// again, which reruns KRALimits, finds the value at its bound and stops, so the
			// recursion is one level deep. Example: setting 3000 stores 3000, KRALimits writes
			// 2500, and the nested pass leaves it.
			set { 
				kRA_ZeroFeetOffset = value;
				KRALimits();
			}
		}
		public ushort KRA_TripPoint1
		{
			get { return kRA_TripPoint1; }
			set { 
				kRA_TripPoint1 = value;
				KRALimits ();
			}
		}
		public ushort KRA_TripPoint2
		{
			get { return kRA_TripPoint2; }
			set { 
				kRA_TripPoint2 = value;
				KRALimits ();
			}
		}
		public ushort KRA_TripPoint3
		{
			get { return kRA_TripPoint3; }
			set { 
				kRA_TripPoint3 = value;
				KRALimits ();
			}
		}

		public double RDR_RefGain
		{
			get { return rDR_RefGain; }
			// Every RDR setter reruns the whole RDRLimits pass, so an out-of-range value reads
			// back clamped at once and any setter can also reset the antenna sweep.
			set { 
				rDR_RefGain = value;
				RDRLimits ();
			}
		}
		public double RDR_PitchGain
		{
			get { return rDR_PitchGain; }
			set { 
				rDR_PitchGain = value;
				RDRLimits ();
			}
		}
		public double RDR_RollGain
		{
			get { return rDR_RollGain; }
			set { 
				rDR_RollGain = value;
				RDRLimits ();
			}
		}
		public double RDR_AnalogPitchOffset
		{
			get { return rDR_AnalogPitchOffset; }
			set { 
				rDR_AnalogPitchOffset = value;
				RDRLimits ();
			}
		}
		public double RDR_AnalogRollOffset
		{
			get { return rDR_AnalogRollOffset; }
			set { 
				rDR_AnalogRollOffset = value;
				RDRLimits ();
			}
		}
		public double RDR_DigitalPitchOffset
		{
			get { return rDR_DigitalPitchOffset; }
			set { 
				rDR_DigitalPitchOffset = value;
				RDRLimits ();
			}
		}
		public double RDR_DigitalRollOffset
		{
			get { return rDR_DigitalRollOffset; }
			set { 
				rDR_DigitalRollOffset = value;
				RDRLimits ();
			}
		}
		public double RDR_RollNull
		{
			get { return rDR_RollNull; }
			set { 
				rDR_RollNull = value;
				RDRLimits ();
			}
		}
		public double RDR_PitchNull
		{
			get { return rDR_PitchNull; }
			set { 
				rDR_PitchNull = value;
				RDRLimits ();
			}
		}
		public GyroSource RDR_GyroSource
		{
			get { return rDR_GyroSource; }
			set { 
				rDR_GyroSource = value;
				RDRLimits ();
			}
		}
		public AnalogGyroType RDR_AnalogGyroType
		{
			get { return rDR_AnalogGyroType; }
			set { 
				rDR_AnalogGyroType = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_GyroCompensation
		{
			get { return rDR_GyroCompensation; }
			set { 
				rDR_GyroCompensation = value;
				RDRLimits ();
			}
		}
		public MechanicalScanLimit RDR_MechanicalScanLimit
		{
			get { return rDR_MechanicalScanLimit; }
			set { 
				rDR_MechanicalScanLimit = value;
				RDRLimits ();
			}
		}
		public ConnectorPosition RDR_ConnectorPosition
		{
			get { return rDR_ConnectorPosition; }
			set { 
				rDR_ConnectorPosition = value;
				RDRLimits ();
			}
		}
		public AltitudeSource RDR_AltitudeSource
		{
			get { return rDR_AltitudeSource; }
			set { 
				rDR_AltitudeSource = value;
				RDRLimits ();
			}
		}
		public RDR_AntennaSweep RDR_AntennaSweep
		{
			get { return rDR_AntennaSweep; }
			set { 
				// With Device at RDR2000, assigning Degrees120 here is turned into Degrees100 by
				// RDRLimits, so Device must be set to RDR2100 first.
				rDR_AntennaSweep = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_WxGain
		{
			get { return rDR_WxGain; }
			set { 
				rDR_WxGain = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_MapGain
		{
			get { return rDR_MapGain; }
			set { 
				rDR_MapGain = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_StrutSwitchOverride
		{
			get { return rDR_StrutSwitchOverride; }
			set { 
				rDR_StrutSwitchOverride = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_AutomaticRangeLimiting
		{
			get { return rDR_AutomaticRangeLimiting; }
			set { 
				rDR_AutomaticRangeLimiting = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_AutoStepScan
		{
			get { return rDR_AutoStepScan; }
			set { 
				rDR_AutoStepScan = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_SectorScan
		{
			get { return rDR_SectorScan; }
			set { 
				rDR_SectorScan = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_AutoTilt
		{
			get { return rDR_AutoTilt; }
			set { 
				rDR_AutoTilt = value;
				RDRLimits ();
			}
		}
		public Boolean RDR_TargetAlert
		{
			get { return rDR_TargetAlert; }
			set { 
				rDR_TargetAlert = value;
				RDRLimits ();
			}
		}

		/// <summary>
		/// Only upper caps are checked, as the fields are unsigned.
		/// </summary>
		private void KRALimits()
		{
			if (KRA_ZeroFeetOffset > 1023)
			{
				KRA_ZeroFeetOffset = 1023;
			}
			if (KRA_TripPoint1 > 2500)
			{
				KRA_TripPoint1 = 2500;
			}
			if (KRA_TripPoint2 > 2500)
			{
				KRA_TripPoint2 = 2500;
			}
			if (KRA_TripPoint3 > 2500)
			{
				KRA_TripPoint3 = 2500;
			}
		}

		/// <summary>
		/// The bounds mirror the decode maths in setRDRConfig: an offset byte of 0 decodes to 32
		/// and 255 to -31.75, a null byte of -128 to -32 and 127 to 31.75.
		/// </summary>
		private void RDRLimits()
		{
			if (RDR_RefGain > 100)
			{
				RDR_RefGain = 100;
			}
			if (RDR_RefGain < 0)
			{
				RDR_RefGain = 0;
			}
			if (RDR_PitchGain > 100)
			{
				RDR_PitchGain = 100;
			}
			if (RDR_PitchGain < 0)
			{
				RDR_PitchGain = 0;
			}
			if (RDR_RollGain > 100)
			{
				RDR_RollGain = 100;
			}
			if (RDR_RollGain < 0)
			{
				RDR_RollGain = 0;
			}
			if (RDR_AnalogPitchOffset > 32)
			{
				RDR_AnalogPitchOffset = 32;
			}
			if (RDR_AnalogPitchOffset < -31.75)
			{
				RDR_AnalogPitchOffset = -31.75;
			}
			if (RDR_AnalogRollOffset > 32)
			{
				RDR_AnalogRollOffset = 32;
			}
			if (RDR_AnalogRollOffset < -31.75)
			{
				RDR_AnalogRollOffset = -31.75;
			}
			if (RDR_DigitalPitchOffset > 32)
			{
				RDR_DigitalPitchOffset = 32;
			}
			if (RDR_DigitalPitchOffset < -31.75)
			{
				RDR_DigitalPitchOffset = -31.75;
			}
			if (RDR_DigitalRollOffset > 32)
			{
				RDR_DigitalRollOffset = 32;
			}
			if (RDR_DigitalRollOffset < -31.75)
			{
				RDR_DigitalRollOffset = -31.75;
			}
			if (RDR_RollNull > 31.75)
			{
				RDR_RollNull = 31.75;
			}
			if (RDR_RollNull < -32)
			{
				RDR_RollNull = -32;
			}
			if (RDR_PitchNull > 31.75)
			{
				RDR_PitchNull = 31.75;
			}
			if (RDR_PitchNull < -32)
			{
				RDR_PitchNull = -32;
			}
			if (Device == Device.RDR2000)
			{
				// Set default if RDR2100 options are chosen
				if (RDR_AntennaSweep == RDR_AntennaSweep.Degrees120)
				{
					// Written to the field, not the property, so this step does not call RDRLimits
					// again.
					rDR_AntennaSweep = RDR_AntennaSweep.Degrees100;
				}
			}
		}

		public CM2000()
		{

		}

		public string GetFile()
		{
			StringBuilder sb = new StringBuilder();
			List<ushort> configWords = getConfigWords();
			int ctr = 0;
			foreach (ushort word in configWords)
			{
				string line = String.Format("{0} {1}\r\n", ctr, word.ToString("x"));
				sb.Append(line);
				ctr++;
			}
			foreach (ushort word in configWords)
			{
				string line = String.Format("{0} {1}\r\n", ctr, word.ToString("x"));
				sb.Append(line);
				ctr++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes every word high byte first, twice over, giving the 512 bytes LoadBytes requires;
		/// 0x07AA becomes 0x07 then 0xAA.
		/// </summary>
		public byte[] GetBytes()
		{
			List<byte> bytes = new List<byte>();
			List<ushort> configWords = getConfigWords();
			foreach (ushort word in configWords)
			{
				bytes.Add((byte) ((word & 0xFF00) >> 8));
				bytes.Add((byte) word);
			}
			foreach (ushort word in configWords)
			{
				bytes.Add((byte) ((word & 0xFF00) >> 8));
				bytes.Add((byte) word);
			}
			return bytes.ToArray();
		}

		/// <summary>
		/// Applies factory values for the current Device, so Device must be set first; for any
		/// other Device value nothing changes. The RDR2000 branch leaves the RDR2100-only options
		/// as they were, which does not reach the image because GetWord9 and GetWord10 encode them
		/// only for RDR2100.
		/// </summary>
		public void SetDefaults()
		{
			switch (Device)
			{
				case Device.KRA405B:
					KRA_ZeroFeetOffset = 0;
					KRA_TripPoint1 = 200;
					KRA_TripPoint2 = 500;
					KRA_TripPoint3 = 1200;
					break;
				case Device.RDR2000:
					RDR_GyroSource = GyroSource.Analog;
					RDR_AnalogGyroType = AnalogGyroType.Equal26V;
					RDR_GyroCompensation = true;
					RDR_ConnectorPosition = ConnectorPosition.Bottom;
					RDR_AntennaSweep = RDR_AntennaSweep.Degrees100;
					RDR_MapGain = true;
					RDR_StrutSwitchOverride = false;
					RDR_TargetAlert = true;
					RDR_RefGain = 50.0;
					RDR_PitchGain = 50.0;
					RDR_RollGain = 50.0;
					RDR_AnalogPitchOffset = 0.0;
					RDR_AnalogRollOffset = 0.0;
					RDR_DigitalPitchOffset = 0.0;
					RDR_DigitalRollOffset = 0.0;
					RDR_PitchNull = 0.0;
					RDR_RollNull = 0.0;
					break;
				case Device.RDR2100:
					RDR_GyroSource = GyroSource.Analog;
					RDR_AnalogGyroType = AnalogGyroType.Equal26V;
					RDR_GyroCompensation = true;
					RDR_MechanicalScanLimit = MechanicalScanLimit.Degrees120;
					RDR_ConnectorPosition = ConnectorPosition.Bottom;
					RDR_AltitudeSource = AltitudeSource.Gilham;
					RDR_AntennaSweep = RDR_AntennaSweep.Degrees120;
					RDR_WxGain = true;
					RDR_MapGain = true;
					RDR_StrutSwitchOverride = false;
					RDR_AutomaticRangeLimiting = true;
					RDR_AutoStepScan = true;
					RDR_SectorScan = false;
					RDR_AutoTilt = true;
					RDR_TargetAlert = true;
					RDR_RefGain = 50.0;
					RDR_PitchGain = 50.0;
					RDR_RollGain = 50.0;
					RDR_AnalogPitchOffset = 0.0;
					RDR_AnalogRollOffset = 0.0;
					RDR_DigitalPitchOffset = 0.0;
					RDR_DigitalRollOffset = 0.0;
					RDR_PitchNull = 0.0;
					RDR_RollNull = 0.0;
					break;
			}
		}
		/// <summary>
		/// Rebuilds the GetFile text layout from raw bytes, pairing bytes 2i and 2i+1 as word i
		/// with the first byte high, and leaves every check and the decoding to LoadFile. Example:
		/// bytes 0x07 and 0xAA at offsets 18 and 19 become the line '9 07aa'.
		/// </summary>
		public void LoadBytes(Byte[] input)
		{
			if (input.Length != 512)
			{
				throw new Exception("Invalid module data given");
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < input.Length / 2; i++)
			{
				sb.Append(i.ToString());
				sb.Append(" ");
				sb.Append(BitConverter.ToString(input, i * 2, 2).Replace("-", string.Empty).ToLower());
				sb.Append("\r\n");
			}
			LoadFile(sb.ToString());
		}

		/// <summary>
		/// Fills chip 1 with words 0 to 127 and chip 2 with the rest, validates both, then decodes
		/// chip 1 only; chip 2 serves just for the checks. Any failed check throws before Device or
		/// a field changes.
		/// </summary>
		public void LoadFile(string input)
		{
			List<ushort> chip1 = new List<ushort>();
			List<ushort> chip2 = new List<ushort>();

			string[] lines = input.Split(new string []{"\r\n","\r","\n"}, StringSplitOptions.None);
			int ctr = 0;

			// Both groups may be empty, so a line holding a single space matches and then fails in
			// int.Parse, which the catch below absorbs.
			Regex regex = new Regex("^(\\d*)\\s([A-Fa-f0-9]*)");
			foreach (string line in lines)
			{
				try
				{
					MatchCollection matches = regex.Matches(line);
					if (matches.Count > 0)
					{
						// Get word number and value
						int wordNumber = int.Parse(matches[0].Groups[1].ToString());
						// A value wider than 16 bits throws OverflowException here and the line is
						// skipped like any other parse failure.
						ushort value = ushort.Parse(matches[0].Groups[2].ToString(), System.Globalization.NumberStyles.HexNumber);
						// Skip any duplicated words
						if (ctr == wordNumber)
						{
							// A word is kept only when its number equals the next expected index,
							// so repeated or out-of-order lines are ignored, and one missing word
							// blocks every later word, which then fails the count check.
							if (ctr < 128)
							{
								chip1.Add(value);
							}
							else 
							{
								chip2.Add(value);
							}
							ctr++;
						}
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
			}

			// Lines numbered past 255 are still appended to chip 2, pushing its count above 128
			// and throwing here.
			if (chip1.Count != 128 || chip2.Count != 128)
			{
				throw new Exception("Chip 1 or Chip 2 has an invalid length");
			}
			if (chip1.Count != chip2.Count)
			{
				throw new Exception("Chip 1 and Chip 2 do not have the same length");
			}
			for (int i = 0; i < chip1.Count; i++)
			{
				if (chip1[i] != chip2[i])
				{
					throw new Exception("Chip 1 and Chip 2 do not match");
				}
			}

			byte chip1Checksum = calcChecksum(chip1);
			byte chip2Checksum = calcChecksum(chip2);
			// The checksum is a byte, so word 0 must also have a zero high byte to match.
			if (chip1[0] != chip1Checksum)
			{
				throw new Exception("Checksum for Chip 1 does not match");
			}
			if (chip2[0] != chip2Checksum)
			{
				throw new Exception("Checksum for Chip2 does not match");
			}
			// Word 1 holds the marker written by getKRAConfig or getRDRConfig; any other marker
			// passes the checks above but leaves Device and every field unchanged.
			if (chip1[1] == 0x5241)
			{
				Device = Device.KRA405B;
				setKRAConfig(chip1);
			}
			else 
			if (chip1[1] == 0x4B52)
			{
				// Tells the RDR models apart by bits 0-2 and 4-5 of word 9 and bits 0 and 10 of
				// word 10, of which the encoders set any only for RDR2100. Example: the RDR2000
				// defaults encode words 9 and 10 as 0x0788 and 0x001A, all four values are zero
				// and RDR2000 is chosen; the RDR2100 defaults give word 9 0x07AA, so antenna is 2
				// and RDR2100 is chosen.
				byte antenna = (byte) (chip1[9] & 0x0007);
				byte srs = (byte) (chip1[9] & 0x0030);
				byte asvc = (byte) (chip1[10] & 0x0001);
				int beacon = chip1[10] & 0x0400;

				// An antenna value of 5 with the other three tests zero counts as no RDR2100
				// marker.
				if (srs == 0 && asvc == 0 && beacon == 0 && antenna == 5)
				{
					antenna = 0;
				}

				if (antenna > 0 || srs > 0 || asvc > 0 || beacon > 0)
				{
					Device = Device.RDR2100;
				}
				else
				{
					device = Device.RDR2000;
				}
				// Must follow the Device choice, because SetWord9, SetWord10 and RDRLimits read
				// Device to decide which bits and sweeps to accept.
				setRDRConfig(chip1);
			}
		}

		/// <summary>
		/// Zeroes, in place, each 0x6666 word whose index is strictly greater than usefulLength,
		/// and returns the same list object; the word at usefulLength itself is kept.
		/// </summary>
		private List<ushort> clear6666(List<ushort> input, int usefulLength)
		{
			for (int idx = 0; idx < input.Count; idx++)
			{
				if (idx > usefulLength && input[idx] == 0x6666)
				{
					input[idx] = 0;
				}
			}
			return input;
		}

		/// <summary>
		/// Builds a fresh 128-word image for the current Device; any other Device value yields
		/// null, and GetFile and GetBytes then throw when they enumerate it.
		/// </summary>
		public List<ushort> getConfigWords()
		{
			switch (Device)
			{
				case Device.RDR2000:
					return getRDRConfig();
				case Device.RDR2100:
					return getRDRConfig();
				case Device.KRA405B:
					return getKRAConfig();
			}
			return null;
		}

		/// <summary>
		/// Example with the defaults 0, 200, 500 and 1200: the checksum is 55 + 0x52 + 0x41 + 200 +
		/// (1 + 244) + (4 + 176) = 827, whose low byte 59 (0x3B) lands in word 0.
		/// </summary>
		private List<ushort> getKRAConfig()
		{
			List<ushort> result = getEmptyList(128);
			result[1] = 0x5241;
			result[2] = 0;
			result[3] = KRA_ZeroFeetOffset;
			result[4] = KRA_TripPoint1;
			result[5] = KRA_TripPoint2;
			result[6] = KRA_TripPoint3;

			// Computed last because calcChecksum reads words 1 to 19 and word 0 is the slot it
			// fills.
			result[0] = calcChecksum(result);
			return result;
		}

		/// <summary>
		/// Goes through the setters, so a stored trip point of 3000 loads as 2500.
		/// </summary>
		private void setKRAConfig(List<ushort> input)
		{
			KRA_ZeroFeetOffset = input[3];
			KRA_TripPoint1 = input[4];
			KRA_TripPoint2 = input[5];
			KRA_TripPoint3 = input[6];
		}

		/// <summary>
		/// Inverts getRDRConfig: gains map 0 to 1024 onto 0 to 100 rounded to two decimals, so 512
		/// gives 50 and 341 gives 33.3; offsets are sign-flipped quarter steps around 128, so 124
		/// gives 1.0 and 255 gives -31.75.
		/// </summary>
		private void setRDRConfig(List<ushort> input)
		{
			RDR_RefGain = Math.Round(input[2] * 100 / 1024.0, 2);
			RDR_PitchGain = Math.Round(input[3] * 100 / 1024.0, 2);
			RDR_RollGain = Math.Round(input[4] * 100 / 1024.0, 2);

			RDR_AnalogPitchOffset = (input[5] - 128) / -4.0;
			RDR_AnalogRollOffset = (input[6] - 128) / -4.0;
			RDR_DigitalPitchOffset = (input[7] - 128) / -4.0;
			RDR_DigitalRollOffset = (input[8] - 128) / -4.0;

			SetWord9(input[9]);
			SetWord10(input[10]);

			// Word 19 holds roll null in the high byte and pitch null in the low byte as signed
			// quarter steps; the sbyte casts restore the sign, so 0xFF04 gives roll -0.25 and
			// pitch 1.0.
			RDR_RollNull = ((sbyte) (input[19] >> 8)) / 4.0;
			RDR_PitchNull = ((sbyte) (input[19])) / 4.0;
		}

		private List<ushort> getRDRConfig()
		{
			List<ushort> result = getEmptyList(128);
			// Clamps first so the encodings below never see out-of-range values, including a
			// Degrees120 sweep left over after Device became RDR2000.
			RDRLimits();

			result[1] = 0x4B52;
			// Words 11 to 18 are fixed constants independent of any property, and words 20 to 127
			// stay zero.
			result[11] = 0x3CA1;
			result[12] = 0x3CA1;
			result[13] = 0x3CA1;
			result[14] = 0x0437;
			result[15] = 0x0437;
			result[16] = 0x0437;
			result[17] = 0;
			result[18] = 0;

			// Inverse of the gain decode: 50 becomes 512 and 100 becomes 1024; Math.Round rounds
			// midpoints to even.
			result[2] = (ushort) Math.Round(RDR_RefGain / 100.0 * 1024, 0);
			result[3] = (ushort) Math.Round(RDR_PitchGain / 100.0 * 1024, 0);
			result[4] = (ushort) Math.Round(RDR_RollGain / 100.0 * 1024, 0);

			// Inside the clamp range the value lies between 0 and 255, so it fits a byte as it is.
			byte analogPitch = (byte) Math.Round(RDR_AnalogPitchOffset * -4.0 + 128, 0);
			byte analogRoll = (byte) Math.Round(RDR_AnalogRollOffset * -4.0 + 128, 0);
			byte digitalPitch = (byte) Math.Round(RDR_DigitalPitchOffset * -4.0 + 128, 0);
			byte digitalRoll = (byte) Math.Round(RDR_DigitalRollOffset * -4.0 + 128, 0);
			result[5] = analogPitch;
			result[6] = analogRoll;
			result[7] = digitalPitch;
			result[8] = digitalRoll;

			result[9] = GetWord9();
			result[10] = GetWord10();

			// A negative roll count such as -1 shifts to -256, which the ushort cast turns into
			// 0xFF00.
			result[19] = (ushort) ((sbyte) Math.Round(RDR_RollNull * 4.0, 0) << 8);
			// Casting through byte keeps only the low 8 bits, so a pitch of -4 becomes 0xFC rather
			// than sign-extending over the roll byte.
			byte pb = (byte) (sbyte) Math.Round(RDR_PitchNull * 4.0, 0);
			result[19] |= pb;

			result[0] = calcChecksum(result);
			return result;
		}

		/// <summary>
		/// Resets each word-9 option first, so options with no bits set stay None, Unknown, false,
		/// Top, Degrees100 and None. Gyro source reads bits 6-7 (01 ARINC_429, 10 Analog, otherwise
		/// None) and gyro type bits 9-10 (01 Less26V, 10 Equal115V, 11 Equal26V).
		/// </summary>
		private void SetWord9(ushort value)
		{
			RDR_GyroSource = GyroSource.None;
			RDR_AnalogGyroType = AnalogGyroType.Unknown;
			RDR_GyroCompensation = false;
			RDR_ConnectorPosition = ConnectorPosition.Top;
			RDR_MechanicalScanLimit = MechanicalScanLimit.Degrees100;
			RDR_AltitudeSource = AltitudeSource.None;
			if ((value & 0x00C0) == (1 << 6))
			{
				RDR_GyroSource = GyroSource.ARINC_429;
			}
			else if ((value & 0x00C0) == (1 << 7))
			{
				RDR_GyroSource = GyroSource.Analog;
			}
			if ((value & 0x0600) == (1 << 9))
			{
				RDR_AnalogGyroType = AnalogGyroType.Less26V;
			}
			if ((value & 0x0600) == (1 << 10))
			{
				RDR_AnalogGyroType = AnalogGyroType.Equal115V;
			}
			if ((value & 0x0600) == ((1 << 9) | (1 << 10)))
			{
				RDR_AnalogGyroType = AnalogGyroType.Equal26V;
			}

			if ((value & 0x0100) == (1 << 8))
			{
				RDR_GyroCompensation = true;
			}
			if ((value & 1 << 3) == (1 << 3))
			{
				RDR_ConnectorPosition = ConnectorPosition.Bottom;
			}
			// Scan limit and altitude source are read only for RDR2100; 0x07AA decodes to Analog,
			// Equal26V, compensation on, Bottom, Degrees120 and Gilham.
			if (Device == Device.RDR2100)
			{
				if ((value & 0x0003) == 1)
				{
					RDR_MechanicalScanLimit = MechanicalScanLimit.Degrees100;
				}
				if ((value & 0x0003) == 2)
				{
					RDR_MechanicalScanLimit = MechanicalScanLimit.Degrees120;
				}
				if ((value & 0x0030) == (1 << 4))
				{
					RDR_AltitudeSource = AltitudeSource.ARINC_429;
				}
				if ((value & 0x0030) == (1 << 5))
				{
					RDR_AltitudeSource = AltitudeSource.Gilham;
				}
			}
		}
		/// <summary>
		/// Defaults first, then the sweep from bits 4-5: 01 gives Degrees100, 10 gives Degrees120
		/// only on RDR2100, anything else Degrees90.
		/// </summary>
		private void SetWord10(ushort value)
		{
			RDR_AntennaSweep = RDR_AntennaSweep.Degrees90;
			RDR_MapGain = false;
			RDR_StrutSwitchOverride = false;
			RDR_TargetAlert = false;
			RDR_WxGain = false;
			RDR_AutomaticRangeLimiting = false;
			RDR_AutoStepScan = false;
			RDR_SectorScan = false;
			RDR_AutoTilt = false;

			if ((value & 0x0030) == (1 << 4))
			{
				RDR_AntennaSweep = RDR_AntennaSweep.Degrees100;
			}
			if (Device == Device.RDR2100)
			{
				if ((value & 0x0030) == (1 << 5))
				{
					RDR_AntennaSweep = RDR_AntennaSweep.Degrees120;
				}
			}
			if ((value & (1 << 1)) == (1 << 1))
			{
				RDR_MapGain = true;
			}
			if ((value & (1 << 2)) == (1 << 2))
			{
				RDR_StrutSwitchOverride = true;
			}
			if ((value & (1 << 3)) == (1 << 3))
			{
				RDR_TargetAlert = true;
			}
			// Bits 0, 7, 8, 9 and 10 count only for RDR2100; 0x03AB decodes to the RDR2100
			// defaults with sector scan off.
			if (Device == Device.RDR2100)
			{
				if ((value & (1 << 0)) == (1 << 0))
				{
					RDR_WxGain = true;
				}
				if ((value & (1 << 8)) == (1 << 8))
				{
					RDR_AutomaticRangeLimiting = true;
				}
				if ((value & (1 << 9)) == (1 << 9))
				{
					RDR_AutoStepScan = true;
				}
				if ((value & (1 << 10)) == (1 << 10))
				{
					RDR_SectorScan = true;
				}
				if ((value & (1 << 7)) == (1 << 7))
				{
					RDR_AutoTilt = true;
				}
			}
		}

		/// <summary>
		/// Packs the positions SetWord9 reads, so encode then decode round-trips; the RDR2000
		/// defaults give 0x80 | 0x600 | 0x100 | 0x08 = 0x0788.
		/// </summary>
		private ushort GetWord9()
		{
			ushort result = 0;
			switch (RDR_GyroSource)
			{
				case GyroSource.ARINC_429:
					result |= (1 << 6);
					break;
				case GyroSource.Analog:
					result |= (1 << 7);
					break;
				case GyroSource.None:
					/* This must be 0, dont change this */
					break;
			}
			switch (RDR_AnalogGyroType)
			{
				case AnalogGyroType.Less26V:
					result |= (1 << 9);
					break;
				case AnalogGyroType.Equal26V:
					result |= (1 << 9) | (1 << 10);
					break;
				case AnalogGyroType.Equal115V:
					result |= (1 << 10);
					break;
				case AnalogGyroType.Unknown:
					/* This must be 0, dont change this */
					break;
			}
			if (RDR_GyroCompensation)
			{
				result |= (1 << 8);
			}
			if (RDR_ConnectorPosition == ConnectorPosition.Bottom)
			{
				result |= (1 << 3);
			}
			if (Device == Device.RDR2100)
			{
				switch (RDR_MechanicalScanLimit)
				{
					case MechanicalScanLimit.Degrees100:
						result |= (1 << 0);
						break;
					case MechanicalScanLimit.Degrees120:
						result |= (1 << 1);
						break;
				}
				switch (RDR_AltitudeSource)
				{
					case AltitudeSource.None:
						/* This must be 0, dont change this */
						break;
					case AltitudeSource.ARINC_429:
						result |= (1 << 4);
						break;
					case AltitudeSource.Gilham:
						result |= (1 << 5);
						break;
				}
			}

			return result;
		}
		/// <summary>
		/// Mirror of SetWord10; the RDR2000 defaults give 0x10 | 0x02 | 0x08 = 0x001A and the
		/// RDR2100 defaults 0x03AB.
		/// </summary>
		private ushort GetWord10()
		{
			ushort result = 0;
			switch (RDR_AntennaSweep)
			{
				case RDR_AntennaSweep.Degrees100:
					result |= (1 << 4);
					break;
				case RDR_AntennaSweep.Degrees120:
					result |= (1 << 5);
					break;
				case RDR_AntennaSweep.Degrees90:
					/* This must be 0, dont change this */
					break;
			}

			if (RDR_MapGain)
			{
				result |= (1 << 1);
			}
			if (RDR_StrutSwitchOverride)
			{
				result |= (1 << 2);
			}
			if (RDR_TargetAlert)
			{
				result |= (1 << 3);
			}
			if (Device == Device.RDR2100)
			{
				if (RDR_WxGain)
				{
					result |= (1 << 0);
				}
				if (RDR_AutomaticRangeLimiting)
				{
					result |= (1 << 8);
				}
				if (RDR_AutoStepScan)
				{
					result |= (1 << 9);
				}
				if (RDR_SectorScan)
				{
					result |= (1 << 10);
				}
				if (RDR_AutoTilt)
				{
					result |= (1 << 7);
				}
			}
			return result;
		}

		/// <summary>
		/// Pre-sizes the image with zeros so the builders can assign by index.
		/// </summary>
		private List<ushort> getEmptyList(int length)
		{
			List<ushort> result = new List<ushort>();
			for (int i = 0; i < length; i++)
			{
				result.Add(0);
			}
			return result;
		}

		/// <summary>
		/// Adds both bytes of words 1 to 19 to a start of 55 and keeps the low 8 bits; word 0 and
		/// words past 19 are not covered, and a list shorter than 20 words makes the indexer throw.
		/// </summary>
		public byte calcChecksum(List<ushort> configWords)
		{
			int checksum = 55;
			for (int idx = 1; idx <= 19; idx++)
			{
				ushort val = configWords[idx];
				checksum += val & 0x00FF;
				checksum += (val & 0xFF00) >> 8;
			}
			checksum &= 0xFF;
			return (byte) checksum;
		}

		/// <summary>
		/// Exchanges the two bytes, so 0x12AB becomes 0xAB12.
		/// </summary>
		private ushort SwapBytes(ushort x) {
			return (ushort)((((x) & 0xff) << 8) | (((x) >> 8) & 0xff));
		}
	}
}
