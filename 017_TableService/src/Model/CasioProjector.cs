/*
 * Drives a projector over a serial link by writing short bracketed text commands. Each public
 * action opens COM1 at 19200 baud, 8 data bits, no parity and one stop bit, sends one command,
 * then closes the port, so the port is held only for the length of a call. InitializeSerialPort
 * must run before the command methods, because it creates the port and also fills the table that
 * maps each command enum value to its three-letter code. If opening fails, the port field is
 * nulled and the command methods quietly do nothing.
 */
using System;

namespace Table_Service.Model
{
    public class CasioProjector : IProjector
    {
        #region member variables
        System.IO.Ports.SerialPort m_SerialPort;
        String[] m_RawCasioCommands;
        #endregion member variables

        #region serial port methods
        public void InitializeSerialPort()
        {
            m_SerialPort = new System.IO.Ports.SerialPort("COM1", // port
                19200, // baudrate
                System.IO.Ports.Parity.None,  // parity
                8, // data bits
                System.IO.Ports.StopBits.One); // stop bits
            try
            {
                m_SerialPort.Open();
                m_SerialPort.ReadTimeout = 500;

                // The array is sized so RUN_TIME is the last slot, so any command whose enum value
                // exceeds RUN_TIME would index past the end.
                m_RawCasioCommands = new String[(int)CasioProjectorCommands.RUN_TIME + 1];
                m_RawCasioCommands[(int)CasioProjectorCommands.Power] = "PWR";
                m_RawCasioCommands[(int)CasioProjectorCommands.Source] = "SRC";
                m_RawCasioCommands[(int)CasioProjectorCommands.Blank] = "BLK";
                m_RawCasioCommands[(int)CasioProjectorCommands.Volume] = "VOL";
                m_RawCasioCommands[(int)CasioProjectorCommands.PowerSaving] = "PST";
                m_RawCasioCommands[(int)CasioProjectorCommands.AspectRatio] = "ARZ";
                m_RawCasioCommands[(int)CasioProjectorCommands.OverScan] = "OZM"; 
                m_RawCasioCommands[(int)CasioProjectorCommands.OnOffTimer] = "OFC";
                m_RawCasioCommands[(int)CasioProjectorCommands.LampMode] = "LMP";
                m_RawCasioCommands[(int)CasioProjectorCommands.RUN_TIME] = "LRT";
            }
            catch (Exception)
            {
                // A null port is what SetProjectorSetting and GetProjectorSetting test for when
                // deciding to skip all I/O.
                m_SerialPort = null;
            }
        }
        public void CloseSerialPort()
        {
            // Guards the case where opening failed in InitializeSerialPort. Pending unsent and
            // unread bytes are dropped before the port closes.
            if (m_SerialPort != null)
            {
                m_SerialPort.DiscardInBuffer();
                m_SerialPort.DiscardOutBuffer();
                m_SerialPort.Close();
            }
        }
        #endregion

        #region raw commands to casio serial port
        /// <param name="cmd"></param>
        /// <param name="setting"></param>
        public void SetProjectorSetting(CasioProjectorCommands cmd, int setting)
        {
            if (m_SerialPort == null || m_SerialPort.IsOpen == false)
            {
                return;
            }

            // Frames the command as an opening bracket, the code, the decimal value and a closing
            // bracket, e.g. Power with 1 becomes "(PWR1)".
            String tempString = "(" + m_RawCasioCommands[(int)cmd] + setting.ToString() + ")";
            m_SerialPort.Write(tempString);
        }
        /// <param name="cmd"></param>
        /// <returns></returns>
        private int GetProjectorSetting(CasioProjectorCommands cmd)
        {
            if (m_SerialPort == null || m_SerialPort.IsOpen == false)
            {
                return -1;
            }

            String tempString = ""; 
            // Re-sends the query until a read returns text holding an opening bracket, a closing
            // bracket and a comma. With the 500 ms read timeout, a device that never answers makes
            // Read throw a TimeoutException to the caller.
            while (tempString.IndexOf("(") == -1 || tempString.IndexOf(")") == -1 || tempString.IndexOf(",") == -1)
            {
                tempString = "(" + m_RawCasioCommands[(int)cmd] + "?)";
                m_SerialPort.Write(tempString);
                char[] buff = new char[20];
                m_SerialPort.Read(buff, 0, 20);
                // All 20 slots become part of the string, including any left as '\0' when fewer
                // characters arrived.
                tempString = new String(buff, 0, 20);
            }
            
            int iStringComma = tempString.IndexOf(',');
            int iClosingParen = tempString.IndexOf(")");
            // Takes the text between the first comma and the first closing bracket; for a reply
            // such as "(X,12)" this gives "12", which int.Parse turns into 12.
            tempString = tempString.Substring(iStringComma + 1, iClosingParen - (iStringComma + 1));
            return int.Parse(tempString);
        }
        #endregion
        
        #region pulic methods
        public void TurnOnProjector()
        {
            this.InitializeSerialPort();
            this.SetProjectorSetting(CasioProjectorCommands.Power, 1);
            this.CloseSerialPort();
        }

        public void TurnOffProjector()
        {
            this.InitializeSerialPort();
            this.SetProjectorSetting(CasioProjectorCommands.Power, 0);
            this.CloseSerialPort();
        }

        public bool IsProjecting()
        {
            return true;
        }

        #endregion
    }
}
