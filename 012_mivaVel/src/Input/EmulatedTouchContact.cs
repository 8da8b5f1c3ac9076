using System;
using System.Windows;

namespace mivaVel.Input
{
    /// <summary>
    /// Subclass of TouchContact used to represent the contact created by emulation
    /// on a non-touch enabled system. Class is different as it provides special closeness
    /// metric used to determin if two contacts should be binned together.
    /// </summary>
    class EmulatedTouchContact : TouchContact
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="touchDevice">Touch Device</param>
        /// <param name="ID">ID of the contact</param>
        public EmulatedTouchContact(TouchDeviceBase touchDevice, int ID)
            : base(touchDevice, ID)
        {
        }

        /// <summary>
        /// The limit is measured in table coordinates.
        /// </summary>
        private const double kCloseEpsilon = 20;

        /// <summary>
        /// Determines whether this contact is close in contact position to a proposed point
        /// </summary>
        /// <param name="p">proposed point that we need to determine if contact is close for</param>
        /// <returns>true if the point is close to the contact position</returns>
        public bool IsCloseTo(Point p)
        {
            // City-block distance: a point 15 to the right and 10 down is 25 away, which is not
            // close.
            double distance = Math.Abs(p.X - this.Position.X) + Math.Abs(p.Y - this.Position.Y);
            return distance < kCloseEpsilon;
        }
    }
}
