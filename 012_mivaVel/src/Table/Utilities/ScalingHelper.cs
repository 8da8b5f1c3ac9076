using System;
using System.Windows;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// Helper class for converting points into the SD and HD spaces.
    /// </summary>
    public class ScalingHelper
    {
        #region Public Properties

        /// <summary>
        /// The scaling of the matrix when transforming.
        /// </summary>
        public Point Scaling { get; private set; }

        /// <summary>
        /// The recovery of the matrix when inverse-transforming.
        /// </summary>
        public Point Recovery { get; private set; }

        /// <summary>
        /// The offset of the point in the scaled matrix.
        /// </summary>
        public Point Offset { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Simple constructor that fills in the Members.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="scaleMode"></param>
        public ScalingHelper(Point source, Point target, TableManager.DisplayType scaleMode)
        {
            // calculate the scales of each axis
            this.Scaling = new Point(target.X / source.X, target.Y / source.Y);

            // scaling calculations
            if (scaleMode == TableManager.DisplayType.Scale)
            {
                // multiply by smaller of the two numbers to equalize in both directions AND when the target is smaller then the source...
                double scale = Math.Min(this.Scaling.X, this.Scaling.Y);
                // Scale mode uses one factor for both axes so the aspect ratio is kept, and it
                // fits the whole source inside the target. For example, a source of 1000x500 and a
                // target of 2000x1500 give axis scales 2 and 3; both become 2.
                this.Scaling = new Point(scale, scale);
            }

            // recovery calculations
            double recover = Math.Min(this.Scaling.X, this.Scaling.Y);
            // Recovery is 1 on the axis with the smaller scale and below 1 on the other. For
            // example, scales of 2 and 3 give recovery 1 and 2/3. In Scale mode both scales are
            // equal, so recovery is always (1,1).
            this.Recovery = new Point(recover / this.Scaling.X, recover / this.Scaling.Y);

            // calculate the positional offset required to center the point in the target area
            Point scaled = new Point(source.X * this.Scaling.X, source.Y * this.Scaling.Y);
            // The offset centres the scaled source in the target. For example, a 1000x500 source
            // scaled by 2 becomes 2000x1000 inside 2000x1500, so the offset is (0,250). When the
            // axes are stretched separately, the scaled size equals the target and the offset is
            // (0,0).
            this.Offset = new Point((target.X - scaled.X) / 2, (target.Y - scaled.Y) / 2);

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Maps the given source point to the target space.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public Point MapPoint(Point source)
        {
            // The point is scaled first and then shifted by the offset. InverseMapPoint undoes
            // these two steps in the reverse order.
            Point retVal = new Point();
            retVal.X = source.X * this.Scaling.X + this.Offset.X;
            retVal.Y = source.Y * this.Scaling.Y + this.Offset.Y;
            return retVal;
        }

        /// <summary>
        /// Maps the given source point back to the original space.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public Point InverseMapPoint(Point source)
        {
            // Subtract the offset before dividing by the scale. MapPoint(p) followed by
            // InverseMapPoint gives back p, up to floating point rounding.
            Point retVal = new Point();
            retVal.X = (source.X - this.Offset.X) / this.Scaling.X;
            retVal.Y = (source.Y - this.Offset.Y) / this.Scaling.Y;
            return retVal;
        }

        #endregion
    }

    /// <summary>
    /// Derived class responsible for scaling points from SD coordinate space to HD
    /// coordinate space.
    /// </summary>
    class SD2HD : ScalingHelper
    {
        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="scaleMode"></param>
        public SD2HD(TableManager.DisplayType scaleMode)
            : base(Display.SDDimension, Display.HDDimension, scaleMode)
        { }
    }

    /// <summary>
    /// Derived class responsible for scaling points from HD coordinate space to SD
    /// coordinate space.
    /// </summary>
    class HD2SD : ScalingHelper
    {
        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="scaleMode"></param>
        public HD2SD(TableManager.DisplayType scaleMode)
            : base(Display.HDDimension, Display.SDDimension, scaleMode)
        { }
    }
}
