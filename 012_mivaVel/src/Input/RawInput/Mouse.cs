using System;
using System.Windows;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace mivaVel.Input.RawInput
{
    /// <summary>
    /// One physical mouse of the multi-mouse device: its own pointer position, button state and
    /// cursor, and the contact size and intensity its touches get.
    /// </summary>
    public class Mouse
    {
        private const double TOUCH_SIZE = 10;
        private const double INTENSITY = 1;

        private readonly int m_id;
        private readonly DeviceInfo m_deviceInfo;
        private readonly Forms.Cursor m_cursor;
        private Drawing.Point m_position;
        private bool m_bLButtonDown;

        public Mouse(int id, DeviceInfo deviceInfo, Drawing.Point position, Forms.Cursor cursor)
        {
            m_id = id;
            m_deviceInfo = deviceInfo;
            m_position = position;
            m_cursor = cursor;
        }

        public int ID
        {
            get { return m_id; }
        }

        public DeviceInfo DeviceInfo
        {
            get { return m_deviceInfo; }
        }

        public Drawing.Point Position
        {
            get { return m_position; }
        }

        public double Intensity
        {
            get { return INTENSITY; }
        }

        public Size TouchSize
        {
            get { return new Size(TOUCH_SIZE, TOUCH_SIZE); }
        }

        public bool IsLButtonDown
        {
            get { return m_bLButtonDown; }
        }

        public void SetPosition(int x, int y)
        {
            m_position = new Drawing.Point(x, y);
        }

        /// <summary>
        /// Moves the pointer by a relative amount, kept inside the virtual screen.
        /// </summary>
        public void MoveBy(int dx, int dy)
        {
            Drawing.Rectangle screen = Forms.SystemInformation.VirtualScreen;
            m_position = new Drawing.Point(Math.Max(screen.Left, Math.Min(screen.Right - 1, m_position.X + dx)),
                                           Math.Max(screen.Top, Math.Min(screen.Bottom - 1, m_position.Y + dy)));
        }

        public void SetLButtonDown()
        {
            m_bLButtonDown = true;
        }

        public void SetLButtonUp()
        {
            m_bLButtonDown = false;
        }

        /// <summary>
        /// Draws this mouse's cursor at its position on the screen.
        /// </summary>
        public void Redraw()
        {
            if (m_cursor == null)
            {
                return;
            }
            using (Drawing.Graphics graphics = Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                m_cursor.Draw(graphics, new Drawing.Rectangle(m_position, m_cursor.Size));
            }
        }
    }
}
