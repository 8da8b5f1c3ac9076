/*
 * Routed event data that carries the TouchContact an event is about. The one-argument constructor
 * leaves RoutedEvent unset, so callers must assign it before raising, as InputFrameworkWPF does.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace mivaVel.Input
{
    public class TouchContactEventArgs : RoutedEventArgs
    {
        private TouchContact m_touchContact;

        public TouchContactEventArgs(TouchContact touchContact) 
        {
            m_touchContact = touchContact;
        }

        public TouchContactEventArgs(RoutedEvent routedEvent, TouchContact touchContact)
        {
            this.RoutedEvent = routedEvent;
            m_touchContact = touchContact;
        }

        public TouchContact TouchContact
        {
            get
            {
                return m_touchContact;
            }
        }
    }
}
