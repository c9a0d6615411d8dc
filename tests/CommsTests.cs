/*
 * Exercises CM2KComms against a Python script that acts as the programmer cable, run by Cable on a
 * pseudo-terminal under a fixed port name and optionally holding a module image. The tests cover
 * autodetection, reading and writing module bytes, error replies, a lost cable and disposal. Each
 * test waits for the asynchronous detection state with WaitFor before it sends commands. The Cable
 * collection, together with the assembly-wide ban on parallel tests, means only one script claims
 * the port name at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CM2KComms;
using Xunit;

namespace CM2KProgrammer.Tests
{
    /// <summary>
    /// Runs the programmer cable stand-in (stubs/cm2k_programmer.py) on a pseudo-terminal.
    /// </summary>
    sealed class Cable : IDisposable
    {
        public const string PortName = "/dev/ttyUSB-CM2K-test";
        readonly Process process;
        /// <summary>
        /// A fresh temporary path per cable keeps the images of different tests apart; it is
        /// written only when a module is given.
        /// </summary>
        readonly string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

        public Cable(byte[] module = null, bool plugged = true)
        {
            if (module != null) File.WriteAllBytes(image, module);
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/cm2k_programmer.py");
            // --no-module starts the script with no module plugged in.
            var arguments = $"\"{script}\" --port {PortName} --image \"{image}\"" + (plugged ? "" : " --no-module");
            process = Process.Start(new ProcessStartInfo("python3", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // The stand-in says so once the port is linked.
            Assert.True(process.StandardOutput.ReadLineAsync().Wait(10000));
        }

        // The cable stops answering, though its port stays open.
        public void Pause() => Process.Start("kill", "-STOP " + process.Id).WaitForExit();

        public void Dispose()
        {
            // Dispose may run twice, once from a test and once from its using block. The HasExited
            // check and File.Delete's silence on missing files let the second call pass. Deleting
            // PortName removes the link the script made.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            File.Delete(image);
            File.Delete(PortName);
        }
    }

    [Collection("Cable")]
    public class CommsTests
    {
        static void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for up to 10 s, then asserts the condition once more so that a
            // timeout fails the test.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000) Thread.Sleep(50);
            Assert.True(condition());
        }

        static byte[] Bytes(Device device)
        {
            var config = new CM2000 { Device = device };
            config.SetDefaults();
            return config.GetBytes();
        }

        [Fact]
        public void AutodetectionFindsTheCableAndTheModuleThenReadsIt()
        {
            var config = new CM2000 { Device = Device.KRA405B };
            config.SetDefaults();
            config.KRA_TripPoint3 = 1500;
            using (new Cable(config.GetBytes()))
            using (var comms = new CM2KComms.CM2KComms())
            {
                string found = null;
                var module = false;
                comms.onFoundCable += (sender, port) => found = port;
                comms.onFoundModule += (sender, e) => module = true;
                comms.Autodetect = true;
                // Waits for the module event, then checks the port that the cable event reported.
                WaitFor(() => module);
                Assert.Equal(Cable.PortName, found);
                Assert.True(comms.CableOnline);

                var read = new CM2000();
                read.LoadBytes(comms.ReadModule());
                Assert.Equal(Device.KRA405B, read.Device);
                Assert.Equal(1500, read.KRA_TripPoint3);

                // Naming the port that autodetection opened probes it again.
                comms.Port = Cable.PortName;
                WaitFor(() => comms.ModuleConnected);
            }
        }

        [Fact]
        public void WrittenBytesReadBackAndTheTestErasesThem()
        {
            using (new Cable())
            using (var comms = new CM2KComms.CM2KComms())
            {
                comms.Port = Cable.PortName;
                WaitFor(() => comms.ModuleConnected);
                Assert.Equal(Cable.PortName, comms.Port);

                var bytes = Bytes(Device.RDR2100);
                // DownloadBuffer must come before WriteModule, because writing with no buffer is
                // answered "ER no buffer", as ErrorRepliesRaiseWithTheirText shows.
                comms.DownloadBuffer(bytes);
                comms.WriteModule();
                Assert.Equal(bytes, comms.ReadModule());

                comms.TestModule();
                // After TestModule the module no longer holds an image that passes the checks, so
                // loading it fails at the checksum.
                var error = Assert.Throws<Exception>(() => new CM2000().LoadBytes(comms.ReadModule()));
                Assert.Equal("Checksum for Chip 1 does not match", error.Message);
            }
        }

        [Fact]
        public void ErrorRepliesRaiseWithTheirText()
        {
            using (new Cable())
            using (var comms = new CM2KComms.CM2KComms())
            {
                comms.Port = Cable.PortName;
                WaitFor(() => comms.ModuleConnected);

                // Each failing reply is appended to the command's error text as received, trailing
                // CRLF included.
                Assert.Equal("Error writing: ER no buffer\r\n", Assert.Throws<Exception>(() => comms.WriteModule()).Message);
                Assert.Equal("Error transferring buffer: ER payload is not 512 bytes\r\n",
                    Assert.Throws<Exception>(() => comms.DownloadBuffer(new byte[10])).Message);
            }
        }

        [Fact]
        public void ACableThatGoesAwayIsReportedLost()
        {
            using (var cable = new Cable())
            using (var comms = new CM2KComms.CM2KComms())
            {
                var lost = false;
                comms.onLostCable += (sender, e) => lost = true;
                comms.Port = Cable.PortName;
                WaitFor(() => comms.ModuleConnected);

                // Disposing the cable kills the script and removes its port, so the next command
                // fails and the cable is reported lost.
                cable.Dispose();
                Assert.Throws<Exception>(() => comms.ReadModule());
                WaitFor(() => lost);
                Assert.False(comms.CableOnline);
            }
        }

        [Fact]
        public void DisposeEndsACommandStillWaitingAndStopsDetection()
        {
            using (var cable = new Cable())
            {
                var comms = new CM2KComms.CM2KComms();
                comms.Autodetect = true;
                WaitFor(() => comms.ModuleConnected);
                // SIGSTOP leaves the port open but silent, so the command below would wait out its
                // 1000 ms timeout. The 300 ms sleep lets the command start waiting before Dispose
                // ends it with an empty reply.
                cable.Pause();
                string reply = null;
                var waiting = new Thread(() => reply = comms.SendCommand("01", 1000)) { IsBackground = true };
                waiting.Start();
                Thread.Sleep(300);

                var probes = 0;
                // Probes are counted only from here, so any probe in the two seconds after Dispose
                // fails the test.
                comms.onTestPort += (sender, port) => probes++;
                comms.Dispose();
                Assert.True(waiting.Join(5000));
                Assert.Equal("", reply);
                Thread.Sleep(2000);
                Assert.Equal(0, probes);
            }
        }

        [Fact]
        public void WithNoModuleTheCableIsFoundAndTheModuleIsNot()
        {
            using (new Cable(plugged: false))
            using (var comms = new CM2KComms.CM2KComms())
            {
                comms.Port = Cable.PortName;
                // The cable answers but has no module, so ModuleConnected must still be false 1.5
                // s after the cable is found.
                WaitFor(() => comms.CableOnline);
                Thread.Sleep(1500);
                Assert.False(comms.ModuleConnected);
            }
        }
    }
}
