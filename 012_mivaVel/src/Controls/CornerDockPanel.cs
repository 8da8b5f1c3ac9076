using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace mivaVel.Controls
{
    /// <summary>
    /// A control for putting CornerButton elements in each corner of the screen.
    /// Supports animations for opening and closing the corners.
    /// </summary>
    public class CornerDockPanel : Panel
    {
        #region Attached Properties
        /// <summary>
        /// Attached CornerDock property to allow the CornerDockPanel to dock
        /// children in a corner
        /// </summary>
        public static readonly DependencyProperty CornerDockProperty =
            DependencyProperty.RegisterAttached("CornerDock", typeof(CornerDock), typeof(CornerDockPanel), new PropertyMetadata(CornerDock.TopLeftCorner));
        /// <summary>
        /// Attached Corner Dock State property to allow the CornerDockPanel to
        /// manage children's visibility and animate them in and out of position
        /// </summary>
        public static readonly DependencyProperty CornerDockStateProperty =
            DependencyProperty.RegisterAttached("CornerDockState", typeof(CornerDockState), typeof(CornerDockPanel), new PropertyMetadata(CornerDockState.CornerDockOpen));

        /// <summary>
        /// Size of the CornerDockPanel
        /// </summary>
        private static readonly DependencyProperty PanelSizeProperty =
            DependencyProperty.RegisterAttached("PanelSize", typeof(System.Windows.Size), typeof(CornerDockPanel), new PropertyMetadata(new Size()));
        /// <summary>
        /// Transform placed on element that handles animations
        /// </summary>
        private static readonly DependencyProperty TranslateOffsetProperty =
            DependencyProperty.RegisterAttached("TranslateOffset", typeof(TranslateTransform), typeof(CornerDockPanel), new PropertyMetadata(new TranslateTransform()));
        #endregion

        // animation settings
        private const double AnimationDuration = 500;
        /// <summary>
        /// Distance in pixels by which a closed element sits beyond the panel edge, past its own
        /// width or height.
        /// </summary>
        private const double ClosePositionOffset = 20;

        #region Property Getters/Setters
        public static CornerDock GetCornerDock(UIElement element)
        {
            return (CornerDock)element.GetValue(CornerDockProperty);
        }

        public static CornerDockState GetCornerDockState(UIElement element)
        {
            return (CornerDockState)element.GetValue(CornerDockStateProperty);
        }

        /// <summary>
        /// Nothing happens when the dock is unchanged. The new dock is stored after arranging or
        /// starting the animation, and ArrangeOverride reads it on later layout passes.
        /// </summary>
        public static void SetCornerDock(UIElement element, CornerDock newDock, bool animate)
        {
            CornerDock oldDock = GetCornerDock(element);
            CornerDockState currentState = GetCornerDockState(element);
            
            // check to see if this is actually a change
            if (oldDock != newDock)
            {
                // should we animate this change?
                if (animate)
                {
                    // animate from the old corner to the new corner
                    AnimateCornerDockChange(element, oldDock, newDock);
                }
                else
                {
                    // arrange the element in the new dock position, no animation necessary
                    ArrangeElement(element, newDock, currentState);
                }
                // store the new Corner Dock property after arranging the element
                element.SetValue(CornerDockProperty, newDock);
            }
        }

        /// <summary>
        /// Nothing happens when the state is unchanged. Only the Open and Closed values animate;
        /// any other value still gets stored.
        /// </summary>
        public static void SetCornerDockState(UIElement element, CornerDockState newState, bool animate)
        {
            CornerDock currentDock = GetCornerDock(element);
            CornerDockState currentState = GetCornerDockState(element);

            // check to see if this is actually a change
            if (currentState != newState)
            {
                // should we animate this change?
                if (animate)
                {
                    // determine if we are opening or closing
                    switch (newState)
                    {
                        // if we are opening animate the opening action
                        case CornerDockState.CornerDockOpen:
                            {
                                // The element is arranged open, then slides in from the closed
                                // spot.
                                AnimateCornerDockOpen(element, currentDock);
                                break;
                            }
                        // if we are closing animate the closing action
                        case CornerDockState.CornerDockClosed:
                            {
                                // The element is arranged closed, then slides out from the open
                                // spot.
                                AnimateCornerDockClose(element, currentDock);
                                break;
                            }
                    }
                }
                else
                {
                    // arrange the element in the new dock state, no animation
                    // necessary
                    ArrangeElement(element, currentDock, newState);
                }
                // store the new Corner Dock State property
                element.SetValue(CornerDockStateProperty, newState);
            }
        }
        #endregion

        /// <summary>
        /// Performs animation when the elment's Corner Dock changes
        /// </summary>
        private static void AnimateCornerDockChange(UIElement element, CornerDock oldDock, CornerDock newDock)
        {
            // first we need to arranged element in closed position on the old
            // dock to setup the animations
            ArrangeElement(element, oldDock, CornerDockState.CornerDockClosed);

            // grab the size of our element
            Size elementSize = element.DesiredSize;
            // grab the current translate offset of the element
            TranslateTransform currentTranslateOffset = (TranslateTransform)element.GetValue(TranslateOffsetProperty);

            // setup the translate to maintain the current offset and give it a
            // scale transform for opening and closing the corner
            TranslateTransform closedTranslateOffset = new TranslateTransform();
            // The scale mirrors the element for its corner: ScaleX is -1 in the right corners and
            // ScaleY is -1 in the bottom corners. Because the scale is centred, the mirrored
            // element stays inside its arranged rectangle.
            ScaleTransform scaleTransform = new ScaleTransform();
            // center the scale transform
            scaleTransform.CenterX = elementSize.Width / 2;
            scaleTransform.CenterY = elementSize.Height / 2;

            // setup the animations
            DoubleAnimation translateXAnimation = new DoubleAnimation();
            DoubleAnimation translateYAnimation = new DoubleAnimation();
            translateXAnimation.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
            translateYAnimation.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
            translateXAnimation.To = 0;
            translateYAnimation.To = 0;

            switch (oldDock)
            {
                case CornerDock.TopLeftCorner:
                    {
                        scaleTransform.ScaleX = 1;
                        scaleTransform.ScaleY = 1;

                        // Worked example for a 100x50 element with a zero offset: arranged closed
                        // at (-120,-70), it starts translated by (+120,+70). It therefore first
                        // appears at the open spot (0,0), then animates to 0 and slides off the
                        // corner.
                        closedTranslateOffset.X = currentTranslateOffset.X + elementSize.Width + ClosePositionOffset;
                        closedTranslateOffset.Y = currentTranslateOffset.Y + elementSize.Height + ClosePositionOffset;

                        break;
                    }

                case CornerDock.BottomLeftCorner:
                    {
                        scaleTransform.ScaleX = 1;
                        scaleTransform.ScaleY = -1;

                        closedTranslateOffset.X = currentTranslateOffset.X + elementSize.Width + ClosePositionOffset;
                        closedTranslateOffset.Y = currentTranslateOffset.Y - elementSize.Height - ClosePositionOffset;
                        break;
                    }

                case CornerDock.BottomRightCorner:
                    {
                        scaleTransform.ScaleX = -1;
                        scaleTransform.ScaleY = -1;

                        closedTranslateOffset.X = currentTranslateOffset.X - elementSize.Width - ClosePositionOffset;
                        closedTranslateOffset.Y = currentTranslateOffset.Y - elementSize.Height - ClosePositionOffset;
                        break;
                    }

                case CornerDock.TopRightCorner:
                    {
                        scaleTransform.ScaleX = -1;
                        scaleTransform.ScaleY = 1;

                        closedTranslateOffset.X = currentTranslateOffset.X - elementSize.Width - ClosePositionOffset;
                        closedTranslateOffset.Y = currentTranslateOffset.Y + elementSize.Height + ClosePositionOffset;
                        break;
                    }
            }

            // setup the transform for the closed position
            TransformGroup closedTransform = new TransformGroup();
            // Order matters here: the scale must be child 0 and the translate child 1, because the
            // property paths animate Children[1].
            closedTransform.Children.Add(scaleTransform);
            closedTransform.Children.Add(closedTranslateOffset);

            // apply the closed transform to the element
            element.RenderTransform = closedTransform;
            // save the closed translate
            element.SetValue(TranslateOffsetProperty, closedTranslateOffset);

            // setup storyboards
            Storyboard.SetTarget(translateXAnimation, element);
            Storyboard.SetTarget(translateYAnimation, element);
            // The path points to Children[1] of the group set just above; reordering the group's
            // children would animate the scale instead.
            Storyboard.SetTargetProperty(translateXAnimation, new PropertyPath("(UIElement.RenderTransform).Children[1].X"));
            Storyboard.SetTargetProperty(translateYAnimation, new PropertyPath("(UIElement.RenderTransform).Children[1].Y"));

            // setup storyboard to close the current corner
            Storyboard closingStoryboard = new Storyboard();
            closingStoryboard.Children.Add(translateXAnimation);
            closingStoryboard.Children.Add(translateYAnimation);
            // The second phase runs only after the element has fully slid out of the old corner.
            // It then arranges the element in the new corner and slides it in.
            closingStoryboard.Completed += delegate(object sender, System.EventArgs e)
            {
                // once closing animation is complete re-arrange the element in
                // its new open corner
                ArrangeElement(element, newDock, CornerDockState.CornerDockOpen);

                // grab the size of our element
                Size elementSize2 = element.DesiredSize;
                // grab the current translate offset of the element
                TranslateTransform currentTranslateOffset2 = (TranslateTransform)element.GetValue(TranslateOffsetProperty);

                // setup the translate to maintain the current offset and give
                // it a scale transform for opening and closing the corner
                TranslateTransform openTranslateOffset = new TranslateTransform();
                ScaleTransform scaleTransform2 = new ScaleTransform();
                // center the scale transform
                scaleTransform2.CenterX = elementSize2.Width / 2;
                scaleTransform2.CenterY = elementSize2.Height / 2;

                // setup the animations
                DoubleAnimation translateXAnimation2 = new DoubleAnimation();
                DoubleAnimation translateYAnimation2 = new DoubleAnimation();
                translateXAnimation2.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
                translateYAnimation2.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
                translateXAnimation2.To = 0;
                translateYAnimation2.To = 0;

                switch (newDock)
                {
                    case CornerDock.TopLeftCorner:
                        {
                            scaleTransform2.ScaleX = 1;
                            scaleTransform2.ScaleY = 1;

                            // These signs are the reverse of the closing ones. Arranged open at
                            // (0,0), a 100x50 element starts translated by (-120,-70), that is at
                            // its closed spot, and slides to 0.
                            openTranslateOffset.X = currentTranslateOffset2.X - elementSize2.Width - ClosePositionOffset;
                            openTranslateOffset.Y = currentTranslateOffset2.Y - elementSize2.Height - ClosePositionOffset;

                            break;
                        }

                    case CornerDock.BottomLeftCorner:
                        {
                            scaleTransform2.ScaleX = 1;
                            scaleTransform2.ScaleY = -1;

                            openTranslateOffset.X = currentTranslateOffset2.X - elementSize2.Width - ClosePositionOffset;
                            openTranslateOffset.Y = currentTranslateOffset2.Y + elementSize2.Height + ClosePositionOffset;
                            break;
                        }

                    case CornerDock.BottomRightCorner:
                        {
                            scaleTransform2.ScaleX = -1;
                            scaleTransform2.ScaleY = -1;

                            openTranslateOffset.X = currentTranslateOffset2.X + elementSize2.Width + ClosePositionOffset;
                            openTranslateOffset.Y = currentTranslateOffset2.Y + elementSize2.Height + ClosePositionOffset;
                            break;
                        }

                    case CornerDock.TopRightCorner:
                        {
                            scaleTransform2.ScaleX = -1;
                            scaleTransform2.ScaleY = 1;

                            openTranslateOffset.X = currentTranslateOffset2.X + elementSize2.Width + ClosePositionOffset;
                            openTranslateOffset.Y = currentTranslateOffset2.Y - elementSize2.Height - ClosePositionOffset;
                            break;
                        }
                }

                // setup the transform for the open position
                TransformGroup openTransform = new TransformGroup();
                openTransform.Children.Add(scaleTransform2);
                openTransform.Children.Add(openTranslateOffset);

                // apply the open transform to the element
                element.RenderTransform = openTransform;
                // save the open translate
                element.SetValue(TranslateOffsetProperty, openTranslateOffset);

                // setup storyboards
                Storyboard.SetTarget(translateXAnimation2, element);
                Storyboard.SetTarget(translateYAnimation2, element);
                Storyboard.SetTargetProperty(translateXAnimation2, new PropertyPath("(UIElement.RenderTransform).Children[1].X"));
                Storyboard.SetTargetProperty(translateYAnimation2, new PropertyPath("(UIElement.RenderTransform).Children[1].Y"));

                // setup storyboard to open the current corner
                Storyboard openingStoryboard = new Storyboard();
                openingStoryboard.Children.Add(translateXAnimation2);
                openingStoryboard.Children.Add(translateYAnimation2);
                // The state is set to Open right after the slide-in starts. Between the two phases
                // it stays Closed, as set at the end of the method.
                openingStoryboard.Begin();

                // setup properties associated with this corner
                element.SetValue(CornerDockStateProperty, CornerDockState.CornerDockOpen);
            };

            // run the closing storyboard
            closingStoryboard.Begin();

            // setup default properties associated with this corner
            element.SetValue(CornerDockStateProperty, CornerDockState.CornerDockClosed);
        }

        /// <summary>
        /// Performs animation when the elment's Corner Dock State is to Open
        /// </summary>
        private static void AnimateCornerDockOpen(UIElement element, CornerDock dock)
        {
            // first we need to arranged element in open position on the OpenDock,
            // use the desired size to prevent changes in size
            ArrangeElement(element, dock, CornerDockState.CornerDockOpen);

            // grab the size of our element
            Size elementSize = element.DesiredSize;
            // grab the current translate offset of the element
            TranslateTransform currentTranslateOffset = (TranslateTransform)element.GetValue(TranslateOffsetProperty);

            // setup the translate to maintain the offset and give it a scale
            // transform for opening and closing the corner
            TranslateTransform openTranslateOffset = new TranslateTransform();
            // Opening reuses the closed-to-open offsets: the element starts at its closed spot and
            // animates its translate to 0.
            ScaleTransform scaleTransform = new ScaleTransform();
            // center the scale transform
            scaleTransform.CenterX = elementSize.Width / 2;
            scaleTransform.CenterY = elementSize.Height / 2;

            // setup the animations
            DoubleAnimation translateXAnimation = new DoubleAnimation();
            DoubleAnimation translateYAnimation = new DoubleAnimation();
            translateXAnimation.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
            translateYAnimation.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
            translateXAnimation.To = 0;
            translateYAnimation.To = 0;

            // determine what dock we are opening and determine the transforms
            switch (dock)
            {
                case CornerDock.TopLeftCorner:
                    {
                        scaleTransform.ScaleX = 1;
                        scaleTransform.ScaleY = 1;

                        // Example: for a 100x50 element with a zero saved offset, the translate
                        // starts at (-120,-70), which places it over the closed spot at the top
                        // left.
                        openTranslateOffset.X = currentTranslateOffset.X - elementSize.Width - ClosePositionOffset;
                        openTranslateOffset.Y = currentTranslateOffset.Y - elementSize.Height - ClosePositionOffset;
                        break;
                    }

                case CornerDock.BottomLeftCorner:
                    {
                        scaleTransform.ScaleX = 1;
                        scaleTransform.ScaleY = -1;

                        openTranslateOffset.X = currentTranslateOffset.X - elementSize.Width - ClosePositionOffset;
                        openTranslateOffset.Y = currentTranslateOffset.Y + elementSize.Height + ClosePositionOffset;
                        break;
                    }

                case CornerDock.BottomRightCorner:
                    {
                        scaleTransform.ScaleX = -1;
                        scaleTransform.ScaleY = -1;

                        openTranslateOffset.X = currentTranslateOffset.X + elementSize.Width + ClosePositionOffset;
                        openTranslateOffset.Y = currentTranslateOffset.Y + elementSize.Height + ClosePositionOffset;
                        break;
                    }

                case CornerDock.TopRightCorner:
                    {
                        scaleTransform.ScaleX = -1;
                        scaleTransform.ScaleY = 1;

                        openTranslateOffset.X = currentTranslateOffset.X + elementSize.Width + ClosePositionOffset;
                        openTranslateOffset.Y = currentTranslateOffset.Y - elementSize.Height - ClosePositionOffset;
                        break;
                    }
            }

            // setup the transform for the open position
            TransformGroup openTransform = new TransformGroup();
            openTransform.Children.Add(scaleTransform);
            openTransform.Children.Add(openTranslateOffset);

            // apply the open transform to the element
            element.RenderTransform = openTransform;
            // save the open translate
            element.SetValue(TranslateOffsetProperty, openTranslateOffset);

            // setup storyboards
            Storyboard.SetTarget(translateXAnimation, element);
            Storyboard.SetTarget(translateYAnimation, element);
            Storyboard.SetTargetProperty(translateXAnimation, new PropertyPath("(UIElement.RenderTransform).Children[1].X"));
            Storyboard.SetTargetProperty(translateYAnimation, new PropertyPath("(UIElement.RenderTransform).Children[1].Y"));

            // setup storyboard to open the current corner
            Storyboard openingStoryboard = new Storyboard();
            openingStoryboard.Children.Add(translateXAnimation);
            openingStoryboard.Children.Add(translateYAnimation);
            // The saved offset read above is the translate stored by the previous animation, or
            // the shared default with X and Y at 0 on first use.
            openingStoryboard.Begin();
        }

        /// <summary>
        /// Performs animation when the elment's Corner Dock State is to Close
        /// </summary>
        private static void AnimateCornerDockClose(UIElement element, CornerDock dock)
        {
            // the element is currently arranged in the open position and needs
            // to be re-arranged in the closed position. Animate from open to
            // the closed position

            // first we need to arranged element in closed position on the dock,
            // use the desired size to prevent changes in size
            ArrangeElement(element, dock, CornerDockState.CornerDockClosed);

            // grab the size of our element
            Size elementSize = element.DesiredSize;
            // grab the current translate offset of the element
            TranslateTransform currentTranslateOffset = (TranslateTransform)element.GetValue(TranslateOffsetProperty);

            // setup the translate to maintain the offset and give it a scale
            // transform for opening and closing the corner
            TranslateTransform closeTranslateOffset = new TranslateTransform();
            // Closing mirrors opening: the element is arranged in the closed spot and starts
            // translated back onto the open spot.
            ScaleTransform scaleTransform = new ScaleTransform();
            // center the scale transform
            scaleTransform.CenterX = elementSize.Width / 2;
            scaleTransform.CenterY = elementSize.Height / 2;

            // setup the animations
            DoubleAnimation translateXAnimation = new DoubleAnimation();
            DoubleAnimation translateYAnimation = new DoubleAnimation();
            translateXAnimation.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
            translateYAnimation.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
            translateXAnimation.To = 0;
            translateYAnimation.To = 0;

            // determine what dock we are closing and determine the transforms
            switch (dock)
            {
                case CornerDock.TopLeftCorner:
                    {
                        scaleTransform.ScaleX = 1;
                        scaleTransform.ScaleY = 1;

                        // Example: a 100x50 element arranged at (-120,-70) starts translated by
                        // (+120,+70), so it sits at (0,0) and slides out.
                        closeTranslateOffset.X = currentTranslateOffset.X + elementSize.Width + ClosePositionOffset;
                        closeTranslateOffset.Y = currentTranslateOffset.Y + elementSize.Height + ClosePositionOffset;
                        break;
                    }

                case CornerDock.BottomLeftCorner:
                    {
                        scaleTransform.ScaleX = 1;
                        scaleTransform.ScaleY = -1;

                        closeTranslateOffset.X = currentTranslateOffset.X + elementSize.Width + ClosePositionOffset;
                        closeTranslateOffset.Y = currentTranslateOffset.Y - elementSize.Height - ClosePositionOffset;
                        break;
                    }

                case CornerDock.BottomRightCorner:
                    {
                        scaleTransform.ScaleX = -1;
                        scaleTransform.ScaleY = -1;

                        closeTranslateOffset.X = currentTranslateOffset.X - elementSize.Width - ClosePositionOffset;
                        closeTranslateOffset.Y = currentTranslateOffset.Y - elementSize.Height - ClosePositionOffset;
                        break;
                    }

                case CornerDock.TopRightCorner:
                    {
                        scaleTransform.ScaleX = -1;
                        scaleTransform.ScaleY = 1;

                        closeTranslateOffset.X = currentTranslateOffset.X - elementSize.Width - ClosePositionOffset;
                        closeTranslateOffset.Y = currentTranslateOffset.Y + elementSize.Height + ClosePositionOffset;
                        break;
                    }
            }

            // setup the transform for the closed position
            TransformGroup closedTransform = new TransformGroup();
            closedTransform.Children.Add(scaleTransform);
            closedTransform.Children.Add(closeTranslateOffset);

            // apply the closed transform to the element
            element.RenderTransform = closedTransform;
            // save the closed translate
            element.SetValue(TranslateOffsetProperty, closeTranslateOffset);

            // setup storyboards
            Storyboard.SetTarget(translateXAnimation, element);
            Storyboard.SetTarget(translateYAnimation, element);
            Storyboard.SetTargetProperty(translateXAnimation, new PropertyPath("(UIElement.RenderTransform).Children[1].X"));
            Storyboard.SetTargetProperty(translateYAnimation, new PropertyPath("(UIElement.RenderTransform).Children[1].Y"));

            // setup storyboard to close the current corner
            Storyboard closingStoryboard = new Storyboard();
            closingStoryboard.Children.Add(translateXAnimation);
            closingStoryboard.Children.Add(translateYAnimation);
            // Once finished, the translate is left at 0, so the element rests at its arranged
            // closed position.
            closingStoryboard.Begin();
        }

        /// <summary>
        /// Arranges the element in its proper corner position based on its current Dock
        /// and CornerDockState which can be Opened or Closed.
        /// (0,0) is the top left corner
        /// (Parent.Width, 0) is the top right corner,
        /// (0, Parent.Height) is the bottom left corner
        /// (Parent.Width, Parent.Height) is the bottom right corner
        /// </summary>
        private static void ArrangeElement(UIElement element, CornerDock dock, CornerDockState state)
        {
            // use the desired size of the element, the current size of the panel
            Size elementSize = element.DesiredSize;
            // PanelSize is written only by ArrangeOverride. Before the first arrange pass it is an
            // empty size, so the right and bottom corners resolve near 0.
            Size panelSize = (Size)element.GetValue(PanelSizeProperty);
            Point arrangeLocation = new Point();

            // setup base property for changing element appearance in each corner
            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = elementSize.Width / 2;
            scaleTransform.CenterY = elementSize.Height / 2;

            switch (dock)
            {
                case CornerDock.TopLeftCorner:
                    scaleTransform.ScaleX = 1;
                    scaleTransform.ScaleY = 1;
                    switch (state)
                    {
                        case CornerDockState.CornerDockOpen:
                            arrangeLocation.X = 0;
                            arrangeLocation.Y = 0;
                            break;
                        case CornerDockState.CornerDockClosed:
                            // The closed spot is fully off screen. A 100x50 element closes to
                            // (-120,-70), 20 pixels beyond the top-left edges.
                            arrangeLocation.X = -elementSize.Width - ClosePositionOffset;
                            arrangeLocation.Y = -elementSize.Height - ClosePositionOffset;
                            break;
                    }
                    break;
                case CornerDock.BottomLeftCorner:
                    scaleTransform.ScaleX = 1;
                    scaleTransform.ScaleY = -1;
                    switch (state)
                    {
                        case CornerDockState.CornerDockOpen:
                            arrangeLocation.X = 0;
                            // Example for a panel 1024 high and an element 50 high: open Y is 974,
                            // so the bottom edge touches the panel edge; closed Y is 1044.
                            arrangeLocation.Y = panelSize.Height - elementSize.Height;
                            break;
                        case CornerDockState.CornerDockClosed:
                            arrangeLocation.X = -elementSize.Width - ClosePositionOffset;
                            arrangeLocation.Y = panelSize.Height + ClosePositionOffset;
                            break;
                    }
                    break;
                case CornerDock.BottomRightCorner:
                    scaleTransform.ScaleX = -1;
                    scaleTransform.ScaleY = -1;
                    switch (state)
                    {
                        case CornerDockState.CornerDockOpen:
                            // Example for a 1366x768 panel and a 100x50 element: open at
                            // (1266,718), closed at (1386,788).
                            arrangeLocation.X = panelSize.Width - elementSize.Width;
                            arrangeLocation.Y = panelSize.Height - elementSize.Height;
                            break;
                        case CornerDockState.CornerDockClosed:
                            arrangeLocation.X = panelSize.Width + ClosePositionOffset;
                            arrangeLocation.Y = panelSize.Height + ClosePositionOffset;
                            break;
                    }
                    break;
                case CornerDock.TopRightCorner:
                    scaleTransform.ScaleX = -1;
                    scaleTransform.ScaleY = 1;
                    switch (state)
                    {
                        case CornerDockState.CornerDockOpen:
                            arrangeLocation.X = panelSize.Width - elementSize.Width;
                            arrangeLocation.Y = 0;
                            break;
                        case CornerDockState.CornerDockClosed:
                            arrangeLocation.X = panelSize.Width + ClosePositionOffset;
                            arrangeLocation.Y = -elementSize.Height - ClosePositionOffset;
                            break;
                    }
                    break;
            }

            // Set the render transform with the transform base
            // (note: this will overwrite any previously set TranslateTransform)
            element.RenderTransform = scaleTransform;

            // arrange the element
            element.Arrange(new Rect(arrangeLocation, elementSize));
        }

        /// <summary>
        /// Measure how large the panel would like to be to leave room for all
        /// elements within the panel
        /// </summary>
        /// <param name="availableSize">size avlaible</param>
        /// <returns>panel desired size based on available size</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // measure for each elements desired width based on available width
            foreach (UIElement element in Children)
            {
                // measure each child's desired size
                element.Measure(availableSize);
            }

            // perform logic on available size so we may return desired size
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Arrange children within the panel's boundries,
        /// Arranging the element within the bounding box will place the UIElement
        /// within the panel and orient the element properly either to the left or
        /// right corner
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // arrange each element
            foreach (UIElement element in Children)
            {
                // mark size
                element.SetValue(PanelSizeProperty, finalSize);

                // grab element dock and state
                CornerDock dock = GetCornerDock(element);
                // Dock and state default to TopLeftCorner and Open when they are not set.
                CornerDockState state = GetCornerDockState(element);

                // arrange
                ArrangeElement(element, dock, state);
            }
            // The panel always takes the full final size it is given.
            return finalSize;
        }

        #region UI Scaling
        /// <summary>
        /// Resize the Panel based on the new window width and height
        /// </summary>
        /// <param name="width">New window width</param>
        /// <param name="height">New window height</param>
        public void Resize(double width, double height)
        {
            // The scale is relative to a 768-pixel short side. A 1366x768 window gives 1.0; a
            // 1920x1080 window gives 1080/768 = 1.40625.
            double ratio = Math.Min(width, height) / 768;

            // iterate through our child elements
            // we are only interested in resizing the corner button's and not the
            // corner action button's, resize the corner button by setting its
            // scale transform
            CornerButton cornerButton;
            foreach (UIElement i in Children)
            {
                // Only CornerButton children are scaled; other children keep their size.
                if (i is CornerButton)
                {
                    cornerButton = i as CornerButton;
                    cornerButton.SetScaleTransform(ratio, ratio);
                }
            }
        }
        #endregion
    }
}
