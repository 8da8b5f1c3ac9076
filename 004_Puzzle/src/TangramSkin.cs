/*
 * Holds the brushes that every tangram piece draws with, picked at random from two wood skins and
 * two image variations. The static constructor makes the first pick before any brush is read, and
 * RandomizeSkin can be called later to pick again.
 */
using System;
using mivaVel.Table;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Puzzle
{
    public static class TangramSkin
    {
        private const int TOTAL_SKINS = 2;
        private const int TOTAL_VARIATIONS = 2;

        private static ImageBrush m_Fill;
        public static ImageBrush Fill { get { return m_Fill; } }

        private static ImageBrush m_CompletedFill;
        public static ImageBrush CompletedFill { get { return m_CompletedFill; } }

        private static Brush m_Stroke;
        public static Brush Stroke { get { return m_Stroke; } }

        private static Brush m_CompletedStroke;
        public static Brush CompletedStroke { get { return m_CompletedStroke; } }

        /// <summary>
        /// Runs once, before the first access to any member, so the brushes are set before
        /// Tangram.Update reads them.
        /// </summary>
        static TangramSkin()
        {
            RandomizeSkin();
        }

        public static void RandomizeSkin()
        {            
            try
            {
                // firstValue is 0 or 1 and picks the skin; secondValue is 1 or 2 and picks the
                // image variation. For example, 1 and 2 give mahogany_2.png with a dark brown
                // stroke and green2.png for completed pieces.
                int firstValue = TableManager.Random.Next(TOTAL_SKINS);
                int secondValue = TableManager.Random.Next(TOTAL_VARIATIONS) + 1;
                switch (firstValue)
                {
                    case 0:
                        m_Fill = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Images/maple" + secondValue + ".png")));
                        m_Stroke = new SolidColorBrush(Color.FromRgb(185, 140, 50));

                        break;
                    case 1:
                        m_Fill = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Images/mahogany_" + secondValue + ".png")));
                        m_Stroke = new SolidColorBrush(Color.FromRgb(75, 25, 0));

                        break;
                }

                // The completed fill uses the same variation number as the wood fill.
                m_CompletedFill = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Images/green" + secondValue + ".png")));
                m_CompletedStroke = Brushes.Green;
            }
            catch (Exception)
            {
            }
        }
    }
}
