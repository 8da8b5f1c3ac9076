/*
 * Full-screen overlay that fades in and out by playing the FadeIn and FadeOut storyboards from its
 * resources, and raises HideComplete after the fade-out ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using mivaVel.Table.Utilities;

namespace mivaVel.Controls
{
    public partial class LightBox : UserControl
    {
        public LightBox()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Sized to the screen once loaded rather than in the constructor.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Width = Display.GetScreenWidth();
            this.Height = Display.GetScreenHeight();
        }

        /// <summary>
        /// don't forget to attach/detach and handle the stupid event!
        /// </summary>
        public event EventHandler HideComplete;

        public void Hide()
        {
            Storyboard sb = this.Resources["FadeOut"] as Storyboard;
            EventHandler onCompleted = null;
            // The handler removes itself before raising HideComplete. Each Hide call therefore
            // raises the event once, and repeated calls do not stack handlers on the shared
            // storyboard.
            onCompleted = (s, e) =>
            {
                sb.Completed -= onCompleted;
                if (HideComplete != null) HideComplete(s, e);
            };
            sb.Completed += onCompleted;
            sb.Begin(this);
        }

        public void Show()
        {
            Storyboard sb = this.Resources["FadeIn"] as Storyboard;
            sb.Begin(this);
        }

    }
}
