/*
 * Checks the CM2000 configuration model. Values written by GetFile or GetBytes must come back
 * through LoadFile or LoadBytes, and damaged data must be refused with a set message. Setters
 * clamp or change values outside each device's limits, and settings encode into fixed config
 * words. Every test starts from SetDefaults for one device, and asserted defaults such as trip
 * points 200 and 1200 or pitch gain 50 come from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CM2KComms;
using Xunit;

namespace CM2KProgrammer.Tests
{
    public class CM2000Tests
    {
        /// <summary>
        /// Sets Device first and only then calls SetDefaults, the order the tests rely on for each
        /// device's own defaults.
        /// </summary>
        static CM2000 Defaults(Device device)
        {
            var config = new CM2000 { Device = device };
            config.SetDefaults();
            return config;
        }

        [Fact]
        public void SavedKraFileOpensWithItsValues()
        {
            var config = Defaults(Device.KRA405B);
            config.KRA_ZeroFeetOffset = 17;
            config.KRA_TripPoint2 = 750;

            var file = config.GetFile();
            var lines = file.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(256, lines.Length);
            Assert.Equal("1 5241", lines[1]);
            Assert.Equal("129 5241", lines[129]);

            var opened = new CM2000();
            opened.LoadFile(file);
            Assert.Equal(Device.KRA405B, opened.Device);
            Assert.Equal(17, opened.KRA_ZeroFeetOffset);
            // Trip point 1 was not changed, so 200 is its default surviving the round trip.
            Assert.Equal(200, opened.KRA_TripPoint1);
            Assert.Equal(750, opened.KRA_TripPoint2);
            Assert.Equal(1200, opened.KRA_TripPoint3);
        }

        [Theory]
        [InlineData(Device.RDR2000)]
        [InlineData(Device.RDR2100)]
        public void SavedRadarFileOpensWithItsValues(Device device)
        {
            var config = Defaults(device);
            config.RDR_GyroSource = GyroSource.ARINC_429;
            config.RDR_AnalogGyroType = AnalogGyroType.Equal115V;
            config.RDR_ConnectorPosition = ConnectorPosition.Top;
            config.RDR_StrutSwitchOverride = true;
            config.RDR_RefGain = 75;
            config.RDR_AnalogRollOffset = -2.5;
            config.RDR_DigitalPitchOffset = 31.75;
            config.RDR_RollNull = -1.0;
            config.RDR_PitchNull = 0.5;
            config.RDR_AntennaSweep = RDR_AntennaSweep.Degrees90;
            config.RDR_SectorScan = true;

            var opened = new CM2000();
            opened.LoadFile(config.GetFile());

            Assert.Equal(device, opened.Device);
            Assert.Equal(GyroSource.ARINC_429, opened.RDR_GyroSource);
            Assert.Equal(AnalogGyroType.Equal115V, opened.RDR_AnalogGyroType);
            // Gyro compensation, map gain, target alert and pitch gain were never set, so these
            // asserts check that defaults survive the file too.
            Assert.True(opened.RDR_GyroCompensation);
            Assert.Equal(ConnectorPosition.Top, opened.RDR_ConnectorPosition);
            Assert.True(opened.RDR_StrutSwitchOverride);
            Assert.True(opened.RDR_MapGain);
            Assert.True(opened.RDR_TargetAlert);
            Assert.Equal(75, opened.RDR_RefGain);
            Assert.Equal(50, opened.RDR_PitchGain);
            Assert.Equal(-2.5, opened.RDR_AnalogRollOffset);
            Assert.Equal(31.75, opened.RDR_DigitalPitchOffset);
            Assert.Equal(-1.0, opened.RDR_RollNull);
            Assert.Equal(0.5, opened.RDR_PitchNull);
            Assert.Equal(RDR_AntennaSweep.Degrees90, opened.RDR_AntennaSweep);
            // The RDR2100-only settings are written and read for that device alone.
            var only2100 = device == Device.RDR2100;
            Assert.Equal(only2100, opened.RDR_SectorScan);
            Assert.Equal(only2100, opened.RDR_AutoTilt);
            Assert.Equal(only2100 ? AltitudeSource.Gilham : AltitudeSource.None, opened.RDR_AltitudeSource);
            Assert.Equal(only2100 ? MechanicalScanLimit.Degrees120 : MechanicalScanLimit.Degrees100, opened.RDR_MechanicalScanLimit);
        }

        [Fact]
        public void ModuleBytesLoadBackAndOtherLengthsAreRefused()
        {
            var config = Defaults(Device.RDR2100);
            config.RDR_RollGain = 12.5;
            var bytes = config.GetBytes();
            Assert.Equal(512, bytes.Length);
            // A module image is 512 bytes, and its second half repeats the first: one 256-byte
            // copy per chip.
            Assert.Equal(new byte[] { 0x4B, 0x52 }, bytes.Skip(2).Take(2));
            Assert.Equal(bytes.Take(256), bytes.Skip(256));

            var loaded = new CM2000();
            loaded.LoadBytes(bytes);
            Assert.Equal(Device.RDR2100, loaded.Device);
            Assert.Equal(12.5, loaded.RDR_RollGain);
            // GetBytes on the loaded configuration must rebuild exactly the bytes it was given.
            Assert.Equal(bytes, loaded.GetBytes());

            var error = Assert.Throws<Exception>(() => new CM2000().LoadBytes(bytes.Take(510).ToArray()));
            Assert.Equal("Invalid module data given", error.Message);
        }

        [Fact]
        public void FilesThatFailTheChecksAreRefused()
        {
            var file = Defaults(Device.KRA405B).GetFile();
            var lines = file.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // The checks run as length, then chip 1 against chip 2, then checksum; each damaged
            // file below is built to pass the checks before the one it targets.
            Assert.Equal("Chip 1 or Chip 2 has an invalid length",
                Assert.Throws<Exception>(() => new CM2000().LoadFile("")).Message);

            var differ = (string[])lines.Clone();
            differ[130] = "130 1";
            // The damaged files are joined with a bare \n, so LoadFile must accept line breaks
            // without \r.
            Assert.Equal("Chip 1 and Chip 2 do not match",
                Assert.Throws<Exception>(() => new CM2000().LoadFile(string.Join("\n", differ))).Message);

            var badSum = (string[])lines.Clone();
            // Changing word 4 in both chips keeps the chips equal, so only the stored checksum can
            // catch it.
            badSum[4] = "4 1";
            badSum[132] = "132 1";
            Assert.Equal("Checksum for Chip 1 does not match",
                Assert.Throws<Exception>(() => new CM2000().LoadFile(string.Join("\n", badSum))).Message);
        }

        [Fact]
        public void ChecksumStartsAt55AndAddsTheBytesOfWords1To19()
        {
            // Only words 1 and 20 are set in this 128-word chip, and the test fixes the byte
            // calcChecksum returns for that content at 0xCA.
            var words = new List<ushort>(new ushort[128]);
            words[1] = 0x5241;
            words[20] = 0xFFFF;
            Assert.Equal(0xCA, new CM2000().calcChecksum(words));
        }

        [Fact]
        public void Rdr2000HasNo120DegreeSweep()
        {
            var rdr2000 = Defaults(Device.RDR2000);
            rdr2000.RDR_AntennaSweep = RDR_AntennaSweep.Degrees120;
            // Assigning 120 degrees on an RDR2000 is turned into 100 degrees rather than refused.
            Assert.Equal(RDR_AntennaSweep.Degrees100, rdr2000.RDR_AntennaSweep);

            var rdr2100 = Defaults(Device.RDR2100);
            Assert.Equal(RDR_AntennaSweep.Degrees120, rdr2100.RDR_AntennaSweep);
        }

        [Fact]
        public void LimitsClampOutOfRangeValues()
        {
            var kra = Defaults(Device.KRA405B);
            kra.KRA_ZeroFeetOffset = 5000;
            kra.KRA_TripPoint3 = 2501;
            // Each value is clamped to the nearest end of its range: 5000 becomes 1023, 2501
            // becomes 2500, -1 becomes 0, offset 40 becomes 32 and null 32 becomes 31.75.
            Assert.Equal(1023, kra.KRA_ZeroFeetOffset);
            Assert.Equal(2500, kra.KRA_TripPoint3);

            var rdr = Defaults(Device.RDR2100);
            rdr.RDR_PitchGain = 2000;
            rdr.RDR_RollGain = -1;
            rdr.RDR_AnalogPitchOffset = 40;
            rdr.RDR_PitchNull = 32;
            Assert.Equal(100, rdr.RDR_PitchGain);
            Assert.Equal(0, rdr.RDR_RollGain);
            Assert.Equal(32, rdr.RDR_AnalogPitchOffset);
            Assert.Equal(31.75, rdr.RDR_PitchNull);
        }

        [Fact]
        public void OffsetsGainsAndNullsEncodeAsDocumented()
        {
            var config = Defaults(Device.RDR2000);
            config.RDR_AnalogPitchOffset = 32;
            config.RDR_AnalogRollOffset = -31.75;
            config.RDR_RollNull = -1.0;
            config.RDR_PitchNull = 0.5;
            var words = config.getConfigWords();

            Assert.Equal(512, words[2]);
            Assert.Equal(0, words[5]);
            Assert.Equal(255, words[6]);
            Assert.Equal(128, words[7]);
            // Both nulls share word 19 as signed bytes in quarter steps. The high byte 0xFC is -4,
            // a roll null of -1.0, and the low byte 0x02 is 2, a pitch null of 0.5.
            Assert.Equal(0xFC02, words[19]);
            // Word 0 holds the checksum that calcChecksum computes over the words.
            Assert.Equal(config.calcChecksum(words), words[0]);
        }
    }
}
