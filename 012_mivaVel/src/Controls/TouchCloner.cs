/*
 * Shows a non-interactive model element and, on each touch-down, makes a clone of its source and
 * adds the clone to a container panel. The touch contact is moved from the cloner to the new
 * clone, so the same finger goes on to act on the clone. An InteractiveControl clone is placed
 * centred under the touch point. Source and container can come from the constructor or the
 * setters. If left null, the source falls back to the model and the container to the cloner's
 * parent panel at load time. CloneAdded reports each new clone.
 */
namespace mivaVel.Controls
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using mivaVel.Input;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using mivaVel.Extensions;

    #endregion

    #region Event Arguments

    /// <summary>
    /// Carries the newly created clone to CloneAdded handlers.
    /// </summary>
    public sealed class TouchClonerEventArgs : EventArgs
    {
        private object m_clone;

        public TouchClonerEventArgs(object clone)
        {
            m_clone = clone;
        }

        public object Clone
        {
            get
            {
                return m_clone;
            }
        }
    }

    #endregion

    /// <summary>
    /// Represents the Cloner control.  When the user touches down on this control, it will create
    /// a clone of the "Model", and it will add the clone to the "CloneContainer".
    /// </summary>
    public class TouchCloner : UserControl
    {
        #region Events

        /// <summary>
        /// Raised after the clone has been captured, added to the container and positioned.
        /// </summary>
        public event TouchClonerEventHandler CloneAdded;
        
        #endregion

        #region Member Variables
        private UIElement m_model;
        /// <summary>
        /// Object cloned on each touch-down; it may differ from the displayed model.
        /// </summary>
        private ICloneable m_source;
        /// <summary>
        /// Panel that receives clones; if not supplied, it is filled from Parent on Loaded.
        /// </summary>
        private Panel m_cloneContainer;

        private Border m_border = new Border();
        private Dictionary<int, TouchContact> m_capturedTouchContacts = new Dictionary<int, TouchContact>();
        #endregion

        public TouchCloner(UIElement model) : this(model,null,null){}
        public TouchCloner(UIElement model , ICloneable source) : this(model,source,null){}

        #region Constructors
        /// <summary>
        /// Any of source and cloneContainer may be null; Initialize fills in fallbacks.
        /// </summary>
        public TouchCloner(UIElement model, ICloneable source, Panel cloneContainer)
        {
            m_model = model;
            m_source = source;
            m_cloneContainer = cloneContainer;

            Initialize();
        }
        #endregion



        #region Initialization

        #region Properties
        public ICloneable Source
        {
            get
            {
                return m_source;
            }
            set
            {
                m_source = value;
            }
        }

        public Panel CloneContainer
        {
            set
            {
                m_cloneContainer = value;
            }
        }
        #endregion
        #region Event Handling
        /// <summary>
        /// Does nothing unless both a source and a container are known, or if Clone does not return
        /// a UIElement.
        /// </summary>
        void TouchCloner_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            if (m_source != null && m_cloneContainer != null)
            {
                UIElement clone = m_source.Clone() as UIElement;

                if (clone != null)
                {
                    // Releasing and then capturing the clone hands the contact over, so later move
                    // and up events for this finger go to the clone instead of the cloner.
                    e.TouchContact.Release();
                    e.TouchContact.Capture(clone);

                    m_cloneContainer.Children.Add(clone);

                    //Move Elements to where they should be.
                    InteractiveControl icDestination = clone as InteractiveControl;

                    if (icDestination != null)
                    {
                        // The touch point in container coordinates centres the clone under the
                        // finger: a touch at (300, 200) with a probable size of 100 by 60 gives a
                        // translation of (250, 170).
                        Point position = e.TouchContact.GetPosition(m_cloneContainer);

                        icDestination.TranslateTransform.X = position.X - icDestination.GetProbableWidth() / 2;
                        icDestination.TranslateTransform.Y = position.Y - icDestination.GetProbableHeight() / 2;
                        
                        icDestination.NotifyTranslateTransformUpdated();
                        // Brings the new clone above existing elements in the container.
                        icDestination.AssignNextZIndex();
                    }

                    if (CloneAdded != null)
                        CloneAdded(this, new TouchClonerEventArgs(clone));
                }
            }
        }
        #endregion
        /// <summary>
        /// With a null model nothing is set up and no touch handler is attached, so the control
        /// does not respond to touch.
        /// </summary>
        void Initialize()
        {
            if (m_model == null)
                return;

            // The model does not take hits; the border behind it takes them instead. Its
            // Transparent brush still takes hits, where a null background would not.
            m_model.IsHitTestVisible = false;
            m_border.Background = new SolidColorBrush(Colors.Transparent);
            m_border.Child = m_model;

            Content = m_border;

            // A source given to the constructor wins; otherwise the model itself is cloned if it
            // implements ICloneable.
            if (m_source == null)
                m_source = m_model as ICloneable;

            // Parent is not known until the control is in the tree, so the fallback waits for
            // Loaded. The inner check keeps a container set through the property in the meantime.
            if(m_cloneContainer == null)
                Loaded += delegate(object sender, RoutedEventArgs e)
                {
                    if (m_cloneContainer == null)
                        m_cloneContainer = Parent as Panel;
                };

            TouchInputManager.AddTouchContactDownHandler(this, TouchCloner_TouchContactDown);
        }
        #endregion
    }
}
