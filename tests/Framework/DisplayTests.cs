/*
 * Checks how ScalingHelper maps a 1024x768 design onto a 1920x1080 screen. The per-axis factors
 * are 1920/1024 = 1.875 and 1080/768 = 1.40625.
 */
using System.Windows;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using Xunit;

namespace Tests.Framework
{
    /// <summary>
    /// The layout scaling maths (Table.Utilities.ScalingHelper). Display's own recovery and clip
    /// maths sit in a class that holds a WPF ScaleTransform, which Mono cannot load.
    /// </summary>
    public class DisplayTests
    {
        private static readonly Point Design = new Point(1024, 768);
        private static readonly Point Screen = new Point(1920, 1080);

        [Fact]
        public void ScaleKeepsTheAspectAndCentresTheContent()
        {
            // Scale uses the smaller factor on both axes. The content is then 1440 wide, leaving
            // (1920 - 1440) / 2 = 240 on each side, so the centre 512,384 lands on 960,540.
            ScalingHelper helper = new ScalingHelper(Design, Screen, TableManager.DisplayType.Scale);

            Assert.Equal(new Point(1.40625, 1.40625), helper.Scaling);
            Assert.Equal(new Point(1, 1), helper.Recovery);
            Assert.Equal(new Point(240, 0), helper.Offset);
            Assert.Equal(new Point(960, 540), helper.MapPoint(new Point(512, 384)));
            Assert.Equal(new Point(512, 384), helper.InverseMapPoint(new Point(960, 540)));
        }

        [Fact]
        public void StretchFillsTheScreenAndRecoversTheWiderAxis()
        {
            ScalingHelper helper = new ScalingHelper(Design, Screen, TableManager.DisplayType.Stretch);

            Assert.Equal(new Point(1.875, 1.40625), helper.Scaling);
            // Stretch keeps each axis's own factor. The Recovery of 0.75 on the wider x axis is
            // 1.40625 / 1.875.
            Assert.Equal(new Point(0.75, 1), helper.Recovery);
            Assert.Equal(new Point(0, 0), helper.Offset);
        }
    }
}
