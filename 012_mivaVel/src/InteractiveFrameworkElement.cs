using System;
using System.Windows;
using mivaVel.Input;
using System.Windows.Interactivity;
using System.Windows.Media.Media3D;
using System.Linq;
using System.Windows.Controls;

namespace mivaVel
{
    /// <summary>
    /// An InteractiveFrameworkElement is a wrapper for a FrameworkElement and provides a
    /// siutation where its z-value can be easily managed.
    /// In addition to the standard functions of InteractiveUIElement,
    /// it also provides mechanisms to set the z-index of an element to an "active" value
    /// (such as when its content is being viewed or actively engaged), and then to reset
    /// the z-index to a default/inactive/neutral value
    /// 
    /// @date 01/22/2012
    /// </summary>
    public class InteractiveFrameworkElement : InteractiveUIElement
    {
        #region Z-Indexing Properties and variables

        /// <summary>
        /// Gets the current z-index.  Usually this should only be set directly from the class.
        /// </summary>
        /// <value>The current ZIndex.</value>
        public static int CurrentZIndex
        {
            get { return m_iCurrentZIndex; }
            
        }

        /// <summary>
        /// Shared by every instance: each AssignNextZIndex call takes the next value upward from
        /// here, so the most recently activated element is on top.
        /// </summary>
        private const int StartingZIndex = 1000;

        private static int m_iCurrentZIndex = StartingZIndex;

        #region Used for setting the INACTIVE z-index

        /// <summary>
        /// The value used for the inactive state. It sits below StartingZIndex and below the
        /// default Canvas z-index of 0.
        /// </summary>
        private const int LOWEST_Z_INDEX = -1;
        #endregion

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveFrameworkElement"/> class for a FrameworkElement
        /// </summary>
        /// <param name="element">The <see cref="FrameworkElement"/> that this <see cref="InteractiveFrameworkElement"/> should track.</param>
        public InteractiveFrameworkElement(FrameworkElement element)
            : base(element)
        {
            // Kept as a FrameworkElement because Parent is needed for the Canvas checks below.
            m_element = element;
        }

        private FrameworkElement m_element;

        /// <summary>
        /// Gets the <see cref="FrameworkElement"/> wrapped by this <see cref="InteractiveFrameworkElement"/>.
        /// </summary>
        public FrameworkElement FrameworkElement { get { return m_element; } }

        /// <summary>
        /// Attaches behavior to the InteractiveFrameworkElement.
        /// </summary>
        /// <param name="behavior">The behavior to attach to the InteractiveFrameworkElement.</param>
        public void Attach(Behavior<InteractiveFrameworkElement> behavior)
        {
            behavior.Attach(this);
        }

        /// <summary>
        /// Detaches behavior from the InteractiveFrameworkElement.
        /// </summary>
        /// <param name="behavior">The behavior to detach from the InteractiveFrameworkElement.</param>
        public void Detach(Behavior<InteractiveFrameworkElement> behavior)
        {
            behavior.Detach();
        }

        #region Z-Index Functions

        /// <summary>
        /// Assigns this element the next Z-index...
        /// </summary>
        public void AssignNextZIndex()
        {
            // Post-increment: the element gets the current value and the shared counter then moves
            // up by one. For example, it gets 1000 and the counter becomes 1001. The counter
            // advances even when AssignZIndex changes nothing.
            AssignZIndex(m_iCurrentZIndex++);

        }

        /// <summary>
        /// Assigns this element a given Z-index without changing the "master" Z-index.
        /// </summary>
        /// <param name="zIndex">The desired Z-index</param>
        public void AssignZIndex(int zIndex)
        {
            // Z-index applies only when the parent is a Canvas. The second test compares the
            // shared counter, not zIndex, with the element's present value.
            if (m_element.Parent is Canvas &&
                m_iCurrentZIndex != Canvas.GetZIndex(m_element))
            {
                Canvas.SetZIndex(m_element, zIndex);
            }
        }

        /// <summary>
        /// Resets this element's z-index to the preferred "low" or "neutral" z-index.
        /// </summary>
        public void ResetZIndex()
        {
            // Without a Canvas parent nothing is changed.
            if (m_element.Parent is Canvas)
            {
                Canvas.SetZIndex(m_element, LOWEST_Z_INDEX);
            }

        }
        #endregion

    }
}
