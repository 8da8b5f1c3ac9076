/*
 * Drives a projector over a serial line using short text commands. The constructor builds the port
 * (19200 baud, 8 data bits, no parity, one stop bit), fills two string tables indexed by the enum
 * values, and opens the port straight away. Each command goes out as its table text plus a
 * carriage return after a half-second pause. A query sends "get " plus the name, waits, reads
 * whatever has arrived and keeps the text after the last "=". TurnOnProjector repeats
 * query-then-command until the power state reads on or powering, and IsProjecting treats any
 * non-empty resolution reply as projecting.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.IO;

namespace Table_Service.Model
{
    public class CosmoProjector : IProjector
    {
        /// <summary>
        /// Allows up to 300 attempts. Each attempt pauses half a second inside the query send, half
        /// a second after it, half a second before the on command, plus this one-second delay, so
        /// about 2.5 seconds. A projector that never reports on is therefore retried for roughly
        /// 12.5 minutes.
        /// </summary>
        private const int TURN_ON_ATTEMPTS      = 300;
        private const int TURN_ON_ATTEMPT_DELAY = 1000;

        /// <summary>
        /// Each value's ordinal is the index into rawCosmoCmds, so the values must stay in the same
        /// order as that array.
        /// </summary>
        public enum CosmoProjectorCmds
        {
            on,
            off_now,
        }
        /// <summary>
        /// Each ordinal indexes rawCosmoQueryCmds, which holds the text actually sent and need not
        /// match the enum name, so a new value must be added at the same position in both.
        /// </summary>
        public enum CosmoProjectorQueryCmds
        {
            input,
            powerstate,
            brightness,
            contrast,
            hposition,
            vposition,
            saturation,
            sharpness,
            lampreminder,
            highbrightness,
            autopoweroff,
            zoom,
            keystone,
            aspectratio,
            lamphrs,
            syshrs,
            displayhour,
            resolution,
            firmwarever,
            modelnum,
            serialnum
        }

        public string[] rawCosmoCmds;
        public string[] rawCosmoQueryCmds;

       
        public const int baudRate = 19200;
        public const Parity parity = System.IO.Ports.Parity.None;
        public const int dataBits = 8;
        public const StopBits stopBits = System.IO.Ports.StopBits.One;
        /// <summary>
        /// The constructor reads this when it creates the SerialPort; changing the field afterwards
        /// does not affect the port already created.
        /// </summary>
        public string portName = "COM1";         
        private SerialPort comPort;
        private Thread connector;
     
        public CosmoProjector()
        {
            // The port object is created even if no device is present. If opening fails, the
            // instance still exists with a closed port: SendCmd then throws IOException and
            // GetProjectorSetting returns null.
            comPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            rawCosmoCmds = new string[2] { "on", "off now" };
            rawCosmoQueryCmds = new string[21] {
                                                        "input",
                                                        "powerstate",
                                                        "brightness",
                                                        "contrast",
                                                        "hposition",
                                                        "vposition",
                                                        "saturation",
                                                        "sharpness",
                                                        "lampreminder",
                                                        "highbrightness",
                                                        "autopoweroff",
                                                        "zoom",
                                                        "keystone",
                                                        "aspectratio",
                                                        "lamphrs",
                                                        "syshrs",
                                                        "displayhour",
                                                        "resolution",
                                                        "fwverddp",
                                                        "modelnum", 
                                                        "serialnum"
                                                        
                                                     };

            // Opening happens during construction, so creating the object is what connects to the
            // projector.
            Run();
        }

        void Run()
        {
            OpenComPort();
        }

        private bool OpenComPort()
        {
            try
            {
                // Reopening an already open port first drops any buffered bytes in both
                // directions, so stale replies cannot be read as answers to later queries.
                if (comPort.IsOpen)
                {
                    comPort.DiscardInBuffer();
                    comPort.DiscardOutBuffer();
                    comPort.Close();
                }

                comPort.Open();

                return true;
            }
            catch (Exception e)
            {
                // Any open failure is logged and reported as false rather than thrown.
                LogModel.Instance.Entry("CosmoProjector", "OpenComPort", "failed");
                Console.WriteLine("CosmoProjectorAPI->OpenComPort(): " + e.StackTrace);

                return false;
            }
        }

        public void Receive()
        {
            try
            {
                // ReadExisting returns at once with whatever bytes are buffered, which may be a
                // partial reply or nothing.
                string line = comPort.ReadExisting();
                line = line.Replace("\r", "");
                line = line.Replace(">", "");
                line = line.Replace("?", "");
            }
            catch (Exception e)
            {
                Console.WriteLine("CosmoProjectorAPI->Receive(): " + e.StackTrace);
            }
        }

        public void SendCmd(CosmoProjectorCmds cmd)
        {
            if (comPort.IsOpen)
            {
                try
                {
                    // Each command waits half a second before writing, which spaces consecutive
                    // commands. Example: off_now has ordinal 1, so the text written is "off now"
                    // plus a carriage return.
                    Thread.Sleep(500);
                    comPort.Write(this.rawCosmoCmds[(int)cmd] + "\r");
                }
                catch (Exception e)
                {
                    // Write errors on an open port are printed and not rethrown; only a closed
                    // port reaches the caller, as IOException.
                    Console.WriteLine("CosmoProjectorAPI->SendCmd():" + e.StackTrace);
                }
            }
            else
            {
                LogModel.Instance.Entry("CosmoProjector", "SendCmd", "failed: comPort is not opened");
                throw new IOException("CosmoProjectorAPI->SendCmd(): COM port is not opened");
            }
        }

        /// <summary>
        /// Uses the same write path as SendCmd, but with caller-supplied text and no log entry when
        /// the port is closed. GetProjectorSetting sends its queries through it.
        /// </summary>
        public void SendCmdString(string cmd)
        {
            if (comPort.IsOpen)
            {
                try
                {
                    Thread.Sleep(500);
                    comPort.Write(cmd + "\r");
                }
                catch (Exception e)
                {
                    Console.WriteLine("CosmoProjectorAPI->SendCmd():" + e.StackTrace);
                }
            }
            else
            {
                throw new IOException("CosmoProjectorAPI->SendCmd(): COM port is not opened");
            }
        }

        public void Disconnect()
        {
            // Setting comPort to null makes later GetProjectorSetting calls return null through
            // their null check; nothing here reopens the port.
            if(comPort != null && comPort.IsOpen)
            {
                Thread.Sleep(50);
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                comPort.Close();
                comPort = null;                 
            }

            if (connector != null)
            {
                connector.Abort();
                connector = null;
            }
        }

        public string GetProjectorSetting(CosmoProjectorQueryCmds cmd)
        {
            // If there is no open comPort, there is nothing we can do
            // so we may as well return a null right away.
            if (comPort == null || !comPort.IsOpen)
            {
                return null;
            }

            string result = "";

            try
            {
                // The request is "get " plus the table entry and a carriage return, and
                // SendCmdString appends another carriage return before writing.
                SendCmdString("get " + rawCosmoQueryCmds[(int)cmd] + "\r");

                // No line-based read is done. The code waits half a second and takes whatever has
                // arrived, so any part of a reply that arrives later is not read here.
                Thread.Sleep(500);

                result = comPort.ReadExisting();

                // Line breaks and prompt characters are removed so the reply becomes a single line
                // of text.
                result = result.Replace("\n", "");
                result = result.Replace("\r", "");
                result = result.Replace(">", "");

                // Rejects replies containing "invalid" and replies ending in "=". Empty text is
                // rejected too: LastIndexOf gives -1, plus 1 is 0, which equals the length 0.
                if (!result.Contains("invalid") && result.LastIndexOf("=") + 1 != result.Length)
                {
                    if (result.Contains(rawCosmoQueryCmds[(int)cmd])
                        && result.Contains("=")) // Make sure its the response from projector in correct format
                    {
                        // Example: for "brightness=50" the last "=" is at index 10, so
                        // Substring(11) returns "50".
                        int position = result.LastIndexOf("=");
                        result = result.Substring(position + 1);

                        return result;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("CosmoProjectorControl->GetProjectorSetting()\n" + e.StackTrace);
                return null;
            }
        }

        public void TurnOnProjector()
        {
            try
            {
                // The power state is checked before each send, so a projector that is already on
                // gets no on command and the method returns on the first attempt.
                for (int i = 0; i < TURN_ON_ATTEMPTS; i++)
                {
                    LogModel.Instance.Entry("CosmoProjector", "TurnOnProjector", "Attempt:" + (i + 1));

                    string powerState = GetProjectorSetting(CosmoProjectorQueryCmds.powerstate);
                    LogModel.Instance.Entry("CosmoProjector", "TurnOnProjector", "Powerstate = " + powerState);
                    // Only "on" and "powering" end the loop. Null, from a closed port or an
                    // unreadable reply, falls through and another on command is sent.
                    switch (powerState)
                    {
                        case "on":
                        case "powering":
                            LogModel.Instance.Entry("CosmoProjector", "TurnOnProjector", "Succeeded");
                            return;
                    }
                    // With a closed port the query above returns null and this call throws
                    // IOException. The catch below handles it, so the loop ends after one attempt.
                    SendCmd(CosmoProjectorCmds.on);
                    LogModel.Instance.Entry("CosmoProjector", "TurnOnProjector", "Sent ON Command");

                    Thread.Sleep(TURN_ON_ATTEMPT_DELAY);		// 1 second
                }

                // If we got here, all methods of turning on failed, so throw an exception.
                throw new Exception("Failed to turn on projector/did not receive turned on message.");
            }
            catch (Exception e)
            {
                // Both running out of attempts and any send failure end here. The failure is
                // logged and printed but not rethrown, so callers learn of it only through the
                // log.
                LogModel.Instance.Entry("CosmoProjector", "TurnOnProjector", "Failed");
                Console.WriteLine("CosmoProjectorAPI->TurnOnProjector(): " + e.StackTrace);
            }
        }

        public void TurnOffProjector()
        {
            LogModel.Instance.Entry("CosmoProjector", "TurnOffProjector", "Starting");
            try
            {
                LogModel.Instance.Entry("CosmoProjector", "TurnOffProjector", "Sending off_now command");
                // The IOException from a closed port is swallowed, so turning off never fails
                // visibly to the caller.
                SendCmd(CosmoProjectorCmds.off_now);
                LogModel.Instance.Entry("CosmoProjector", "TurnOffProjector", "Sent off_now command");
            }
            catch (Exception)
            {
            }
        }

        public bool IsProjecting()
        {
            try
            {
                // Null (closed port, invalid or unparsable reply) and an empty value both count as
                // not projecting.
                if (string.IsNullOrEmpty(GetProjectorSetting(CosmoProjectorQueryCmds.resolution)))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogModel.Instance.Entry("CosmoProjector", "GetProjectorResolution", "Failed");
                Console.WriteLine("CosmoProjectorAPI->GetProjectorResolution(): " + e.StackTrace);
                return false;
            }
        }
    }
}
