/*
 * Talks to a programmer cable over a serial port at 115200 baud, 8 data bits, no parity and one
 * stop bit. A 500 ms detect timer walks a list of port names, opening each and sending the echo
 * command, and takes the first port whose reply contains the detection string; after that, each
 * tick sends the detect command until a module answers. A command is the two hex digits of a
 * Commands value plus CRLF. SendCommand empties the receive buffer, lets a 10 ms poll timer append
 * incoming bytes, and waits for a CRLF or enough empty polls. Failures seen off the detect thread
 * set a flag that the next tick turns into a full reset and an onLostCable event.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;
using System.Text;

namespace CM2KComms
{
    public class CM2KComms : IDisposable
    {
        private SerialPort serialPort;
        private Timer rxTimer;
        private List<byte> recvdata;
        /// <summary>
        /// Counts poll ticks that found no new bytes and is never reset by a busy one, so
        /// SendCommand's wait is a budget of silent 10 ms polls rather than wall time; volatile
        /// because the poll timer's thread writes it while SendCommand reads it.
        /// </summary>
        private volatile int emptyreads;
        /// <summary>
        /// Holds 0 or 1 and is claimed with Interlocked.Exchange, so only one module detect runs at
        /// a time.
        /// </summary>
        private int detecting;
        private Timer detectTimer;
        /// <summary>
        /// Set by a failed write or poll, and cleared by the detect tick after it runs the
        /// lost-cable reset.
        /// </summary>
        private bool portError;
        private bool foundPort = false;
        private bool foundModule = false;
        private string correctPort;
        /// <summary>
        /// Candidate port names probed in order and indexed by currentPort; null means the next
        /// detect tick rebuilds the list from the system, or stops probing when autodetect is off.
        /// </summary>
        private string[] ports;

        public event EventHandler onLostCable;
        public event EventHandler<string> onFoundCable;
        public event EventHandler onFoundModule;
        public event EventHandler<string> onTestPort;
        public event EventHandler<string> onLoggingMessage;

        public bool Autodetect { get; set; }
        public string Port
        {
            get
            {
                return correctPort;
            }
            set 
            {
                // Setting a port turns off autodetect and probes only that port, so a failed probe
                // resets ports to null and nothing retries it. A port already open, such as one
                // autodetect found, is closed and the cable and module are looked for again.
                this.Autodetect = false;
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }
                foundPort = false;
                foundModule = false;
                this.ports = new string[] { value };
                this.currentPort = -1;
                nextPort();
            }
        }

        public bool CableOnline => this.foundPort;
        public bool ModuleConnected => foundModule;
        /// <summary>
        /// Queries the system on each read and is independent of the list being probed.
        /// </summary>
        public string[] Ports => SerialPort.GetPortNames();

        public CM2KComms()
        {
            serialPort = new SerialPort();
            serialPort.BaudRate = 115200;
            serialPort.StopBits = StopBits.One;
            serialPort.DataBits = 8;
            serialPort.Parity = Parity.None;
            serialPort.ErrorReceived += SerialPort_ErrorReceived;

            detectTimer = new Timer();
            detectTimer.Interval = 500;
            detectTimer.Elapsed += DetectTimer_Elapsed;
            // Ticks start at construction, but nothing is probed until Autodetect is set or a port
            // is assigned, because ports starts null.
            detectTimer.Enabled = true;
            detectTimer.AutoReset = true;

            rxTimer = new Timer();
            rxTimer.Interval = 10;
            rxTimer.Elapsed += RxTimer_Elapsed;
            // One-shot: RxTimer_Elapsed restarts it after each poll, so polls never overlap.
            rxTimer.AutoReset = false;

            recvdata = new List<byte>();
        }

        /// <summary>
        /// Strips CR and LF from the reply, requires it to start with the read code, and decodes
        /// the rest as hex. For example, "02A1B2" plus CRLF becomes "A1B2" and then { 0xA1, 0xB2 }.
        /// An odd digit count returns null.
        /// </summary>
        public byte[] ReadModule()
        {
            onLoggingMessage?.Invoke(this, "Reading module");
            string command = GetCommand(Commands.CMD_Read);
            string result = SendCommand(command, 1000);

            result = result.Replace("\r", string.Empty).Replace("\n", string.Empty);
            if (result.Length > 2 && result.StartsWith(command))
            {
                return ConvertHex(result.Substring(2, result.Length - 2), result.Length - 2);
            }
            else
            {
                throw new Exception("Error reading module: " + result);
            }
        }

        public void DownloadBuffer(byte[] buffer)
        {
            onLoggingMessage?.Invoke(this, "Downloading buffer");
            StringBuilder builder = new StringBuilder();
            builder.Append(GetCommand(Commands.CMD_Download));
            // BitConverter gives uppercase pairs joined by dashes, so { 0x0A, 0xFF } becomes
            // "0A-FF", then "0AFF", and is sent as "030AFF" with CRLF.
            string hexString = BitConverter.ToString(buffer).Replace("-", string.Empty);
            builder.Append(hexString);
            string command = builder.ToString();

            string result = SendCommand(command, 5000);
            // Contains rather than StartsWith, so the code anywhere in the reply counts as
            // success; an empty reply from a failed write throws.
            if (!result.Contains(GetCommand(Commands.CMD_Download)))
            {
                onLoggingMessage?.Invoke(this, "Error transferring buffer: " + result);
                throw new Exception("Error transferring buffer: " + result);
            }
            onLoggingMessage?.Invoke(this, "Downloaded buffer");
        }

        public void WriteModule()
        {
            onLoggingMessage?.Invoke(this, "Writing and verifying module");
            string command = GetCommand(Commands.CMD_Write);
            string result = SendCommand(command, 5000);

            if (!result.Contains(GetCommand(Commands.CMD_Write)))
            {
                onLoggingMessage?.Invoke(this, "Error writing: " + result);
                throw new Exception("Error writing: " + result);
            }
            onLoggingMessage?.Invoke(this, "Module written and verified");
        }

        public void TestModule()
        {
            onLoggingMessage?.Invoke(this, "Testing module");
            string command = GetCommand(Commands.CMD_Test);
            string result = SendCommand(command, 5000);

            if (!result.Contains(GetCommand(Commands.CMD_Test)))
            {
                throw new Exception("Error testing module: " + result);
            }
            onLoggingMessage?.Invoke(this, "Module tested correctly");
        }

        public string GetCommand(Commands command)
        {
            // Two uppercase hex digits, so CMD_Test (5) becomes "05".
            return string.Format("{0:X2}", (int)command);
        }

        public string SendCommand(string command, int timeout)
        {
            this.emptyreads = 0;

            if (!command.EndsWith("\r\n"))
            {
                command = command + "\r\n";
            }

            Console.WriteLine("Send: " + command.Replace("\r", string.Empty).Replace("\n", string.Empty));

            try
            {
                // Drains bytes already waiting into recvdata so the Clear below discards them
                // instead of taking them as the reply; on a closed port this throws, and the catch
                // turns that into a flagged error and an empty reply.
                ReadData();
                lock (recvdata)
                {
                    recvdata.Clear();
                }
                rxTimer.Start();

                serialPort.Write(command);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // A failed drain or write is only flagged here; the next detect tick runs the
                // lost-cable reset on the timer thread.
                this.portError = true;
                rxTimer.Stop();
                return "";
            }

            // Waits for timeout/10 empty polls, so 500 ms gives 50. Polls that bring bytes don't
            // count, so a reply still streaming without CRLF extends the wait. The result may be
            // partial or empty.
            while (emptyreads < timeout/10)
            {
                if((this.recvdata.Count > 1) && Encoding.ASCII.GetString(Received()).Contains("\r\n"))
                {
                    break;
                }
                System.Threading.Thread.Sleep(10);
            }

            rxTimer.Stop();

            // The reply keeps its CRLF and any bytes after it; ReadModule strips the line breaks,
            // and the other callers only search it.
            return Encoding.ASCII.GetString(Received());
        }

        /// <summary>
        /// A copy of the bytes received so far. The poll timer's thread adds to them, so both sides
        /// hold the same lock.
        /// </summary>
        private byte[] Received()
        {
            lock (recvdata)
            {
                return recvdata.ToArray();
            }
        }

        private int currentPort = -1;
        /// <summary>
        /// Text that the echo reply must contain, and be longer than, for a port to count as the
        /// cable.
        /// </summary>
        private string detectionString = "00 CM-2000 Programmer v";
        /// <summary>
        /// When set, each chunk read is logged to the console after trimming; recvdata keeps the
        /// raw bytes.
        /// </summary>
        private bool echoXfers = true;

        /// <summary>
        /// Resets all port and module state. With autodetect on, the next tick rebuilds the port
        /// list and starts over; with it off, probing stops until Port is set. The detect tick also
        /// calls this with null arguments to handle portError.
        /// </summary>
        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            ports = null;
            currentPort = -1;
            correctPort = "";
            foundPort = false;
            foundModule = false;
            onLostCable?.Invoke(this, new EventArgs());
        }

        private void DetectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (portError)
            {
                SerialPort_ErrorReceived(null, null);
                portError = false;
            }

            // A port set by name leaves ports holding it until its probe fails.
            if ((Autodetect || ports != null) && !foundPort)
            {
                // This tick only builds the list; with the port closed, the next tick goes to
                // nextPort, which opens index 0.
                if (ports == null)
                {
                    try
                    {
                        ports = SerialPort.GetPortNames();
                        // On systems whose names start with /dev, only names containing "usb" in
                        // any case are kept, so /dev/ttyUSB0 stays and /dev/ttyS0 goes.
                        if (ports.Length > 0 && ports[0].Contains("/dev"))
                        {
                            List<string> filteredPorts = new List<string>();
                            foreach (string port in ports)
                            {
                                if (port.IndexOf("usb", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    filteredPorts.Add(port);
                                }
                            }
                            ports = filteredPorts.ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    // If GetPortNames threw, ports is still null and the next tick tries again.
                    currentPort = -1;
                }
                else if (serialPort.IsOpen)
                {
                    int bytesToRead = serialPort.BytesToRead;
                    // The echo was written when nextPort opened this port, one tick earlier. Bytes
                    // without the detection string leave the port open to be read again next tick;
                    // a tick with nothing waiting closes it and moves on.
                    if (bytesToRead > 0)
                    {
                        byte[] buffer = new byte[bytesToRead];
                        serialPort.Read(buffer, 0, bytesToRead);

                        if (bytesToRead > detectionString.Length && Encoding.ASCII.GetString(buffer).Contains(detectionString))
                        {
                            correctPort = ports[currentPort];
                            foundPort = true;

                            onFoundCable?.Invoke(this, correctPort);
                            onLoggingMessage?.Invoke(this, "Found cable on port:" + correctPort);
                        }
                    }
                    else
                    {
                        // Closed first because SerialPort rejects a PortName change while the port
                        // is open.
                        serialPort.Close();
                        nextPort();
                    }
                }
                else
                {
                    // Reached when the list was just built or nextPort failed to open the port.
                    nextPort();
                }
            }

            // Runs on every tick once the cable is found, until a module answers; each try can
            // block up to the 500 ms timeout, so a tick that comes while one still waits skips it.
            if (foundPort && !foundModule && System.Threading.Interlocked.Exchange(ref detecting, 1) == 0)
            {
                string detectCommand = GetCommand(Commands.CMD_Detect);
                string result = SendCommand(detectCommand, 500);
                // Released only after SendCommand returns, so the guard covers the whole wait.
                detecting = 0;

                // The module must echo the detect code at the start of its reply; otherwise the
                // next tick tries again.
                if (result.StartsWith(detectCommand))
                {
                    onLoggingMessage?.Invoke(this, "Found module");
                    foundModule = true;
                    onFoundModule?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Advances to the next name, opens it and writes the echo command, leaving the answer to
        /// the next detect tick. Past the end, ports becomes null so autodetect rebuilds the list.
        /// An open or write failure is only logged, and a later tick moves on.
        /// </summary>
        private void nextPort()
        {
            currentPort++;
            if (ports == null || currentPort >= ports.Length)
            {
                ports = null;
                currentPort = -1;
                return;
            }
            serialPort.PortName = ports[currentPort];
            // Raised before the open, so it reports every port tried, including ones that fail to
            // open.
            onTestPort?.Invoke(this, serialPort.PortName);
            try
            {
                serialPort.Open();
                serialPort.Write(GetCommand(Commands.CMD_Echo) + "\r\n");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Decodes the first length bytes as ASCII and parses that text as hex pairs with the
        /// string overload.
        /// </summary>
        private byte[] ConvertHex(byte[] hexDigits, int length)
        {
            string hexString = Encoding.ASCII.GetString(hexDigits, 0, length);
            return ConvertHex(hexString, length);
        }

        private byte[] ConvertHex(string hexDigits, int length)
        {
            // Two digits make one byte, so an odd count can't be decoded and gives null.
            if (length % 2 != 0)
            {
                return null;
            }
            // length >> 1 is half the digit count, so 6 digits give 3 bytes.
            byte[] hexBinary = new byte[length >> 1];

            for (int i = 0; i < length >> 1; ++i)
            {
                string hexValue = hexDigits.Substring(i * 2, 2);
                // HexNumber accepts upper or lower case; a non-hex pair throws FormatException.
                hexBinary[i] = byte.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);
            }
            return hexBinary;
        } 

        /// <summary>
        /// Moves whatever the port holds into recvdata under its lock and returns whether any bytes
        /// arrived.
        /// </summary>
        private bool ReadData()
        {
            int bytes = 0;
            try
            {
                bytes = serialPort.BytesToRead;
            }
            catch (InvalidOperationException)
            {
                // BytesToRead throws InvalidOperationException on a closed port; both callers
                // catch any Exception and turn this into the error flag.
                throw new Exception("Serial Connection lost");
            }
            if (bytes > 0)
            {
                byte[] tmpData = new byte[bytes];
                serialPort.Read(tmpData, 0, bytes);

                string dataReceived = Encoding.ASCII.GetString(tmpData).Trim();
                if (echoXfers)
                {
                    Console.WriteLine("Recv: " + dataReceived);
                }
                lock (recvdata)
                {
                    recvdata.AddRange(tmpData);
                }
                return true;
            }
            return false;
        }

        private void RxTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            rxTimer.Stop();
            try
            {
                if (!ReadData())
                {
                    this.emptyreads++;
                }
            }
            catch (Exception)
            {
                // A port that is closed or gone counts as an empty poll, so SendCommand still
                // times out, and is flagged like a failed write.
                this.portError = true;
                this.emptyreads++;
            }
            // Restarted even after a failure, so empty polls keep counting toward SendCommand's
            // limit until it stops the timer.
            rxTimer.Start();
        }

        public void Dispose()
        {
            // The detect timer goes first, so no tick reopens the port. The poll timer is left to
            // let a command that is still waiting time out.
            detectTimer.Dispose();
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
            serialPort.Dispose();
        }

        /// <summary>
        /// Each code goes over the wire as two hex digits, and a successful reply carries the same
        /// code back.
        /// </summary>
        public enum Commands
        {
            CMD_Echo = 0,
            CMD_Detect = 1,
            CMD_Read = 2,
            CMD_Download = 3,
            CMD_Write = 4,
            CMD_Test = 5
        }
    }


}
