/*
 * Adds a press-and-release bounce to an interactive element by scaling it through a ScaleTransform
 * inserted at the front of its render transform. OnAttached wraps any existing transform in a
 * TransformGroup and builds two storyboards from shared key-frame pairs. It then hooks the touch
 * down and up handlers, which start those storyboards. OnDetaching takes the scale out of the
 * group and unhooks the handlers, so it must run after OnAttached on the same element.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;
using mivaVel.Input;

using Extensions = mivaVel.Extensions;

namespace mivaVel.Behaviors
{
    public class TouchBounceBehavior : Behavior<InteractiveUIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            m_element = AssociatedObject.UIElement;

            // A ScaleTransform's center defaults to (0,0), so the bounce grows from the element's
            // top-left unless the element sets its own render transform origin.
            TransformGroup transformGroup = new TransformGroup();
            m_bounceTransform = new ScaleTransform();
            // The scale must be child 0, because every PropertyPath below addresses Children[0];
            // adding it after the existing transform would make the storyboards animate the wrong
            // child.
            transformGroup.Children.Add(m_bounceTransform);

            // The earlier transform follows the scale, so it is applied after scaling. An element
            // with no transform ends up with a group holding only the bounce scale.
            if (null != m_element.RenderTransform)
                transformGroup.Children.Add(m_element.RenderTransform);

            m_element.RenderTransform = transformGroup;

            TouchInputManager.AddTouchContactDownHandler(m_element, UIElement_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(m_element, UIElement_TouchContactUp);

            // Both axes get the same frame array, which keeps the scaling uniform.
            var touchDownFrames = new[]
                                      {
                                          new Extensions.Extensions.KeyFramePair(1.217, 200),
                                          new Extensions.Extensions.KeyFramePair(1.14, 300),
                                          new Extensions.Extensions.KeyFramePair(1.199, 400)
                                      };

            Extensions.Extensions.BuildFrames<SplineDoubleKeyFrame>(m_xTouchDownAnimation.KeyFrames, touchDownFrames);
            Extensions.Extensions.BuildFrames<SplineDoubleKeyFrame>(m_yTouchDownAnimation.KeyFrames, touchDownFrames);

            m_touchDownStoryboard.Children.Add(m_xTouchDownAnimation);
            m_touchDownStoryboard.Children.Add(m_yTouchDownAnimation);

            // The release sequence starts at 1.199, the value of the last press pair, so letting
            // go continues from where the press left off.
            var touchUpFrames = new[] 
                                    {    new Extensions.Extensions.KeyFramePair(1.199, 0),
                                         new Extensions.Extensions.KeyFramePair(0.951, 200),
                                         new Extensions.Extensions.KeyFramePair(1.1, 300),
                                         new Extensions.Extensions.KeyFramePair(1.00, 500)
                                     };

            Extensions.Extensions.BuildFrames<SplineDoubleKeyFrame>(m_xTouchUpAnimation.KeyFrames, touchUpFrames);
            Extensions.Extensions.BuildFrames<SplineDoubleKeyFrame>(m_yTouchUpAnimation.KeyFrames, touchUpFrames);

            m_touchUpStoryboard.Children.Add(m_xTouchUpAnimation);
            m_touchUpStoryboard.Children.Add(m_yTouchUpAnimation);

            // Target and property are set for all four animations, because each storyboard
            // resolves its children against the element itself.
            Storyboard.SetTarget(m_xTouchDownAnimation, m_element);
            Storyboard.SetTarget(m_yTouchDownAnimation, m_element);

            Storyboard.SetTargetProperty(m_xTouchDownAnimation, new PropertyPath("(UIElement.RenderTransform).Children[0].ScaleX"));
            Storyboard.SetTargetProperty(m_yTouchDownAnimation, new PropertyPath("(UIElement.RenderTransform).Children[0].ScaleY"));

            Storyboard.SetTargetProperty(m_xTouchUpAnimation, new PropertyPath("(UIElement.RenderTransform).Children[0].ScaleX"));
            Storyboard.SetTargetProperty(m_yTouchUpAnimation, new PropertyPath("(UIElement.RenderTransform).Children[0].ScaleY"));
            Storyboard.SetTarget(m_xTouchUpAnimation, m_element);
            Storyboard.SetTarget(m_yTouchUpAnimation, m_element);
        }
    
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // The group is unwrapped only when the bounce scale is still in it, so a render
            // transform replaced by other code is left untouched.
            var transformGroup = m_element.RenderTransform as TransformGroup;
            if (transformGroup != null && transformGroup.Children.Contains(m_bounceTransform))
            {
                transformGroup.Children.Remove(m_bounceTransform);

                // When one child is left, that child is the original transform and is restored
                // directly; a group that is now empty stays in place.
                if (1 == transformGroup.Children.Count)
                    m_element.RenderTransform = transformGroup.Children[0];
            }

            TouchInputManager.RemoveTouchContactDownHandler(m_element, UIElement_TouchContactDown);
            TouchInputManager.RemoveTouchContactUpHandler(m_element, UIElement_TouchContactUp);
        }

        private void UIElement_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            // Starting the press storyboard again restarts it from its first frame, even if the
            // release animation was still running.
            m_touchDownStoryboard.Begin();
        }

        private void UIElement_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            m_touchUpStoryboard.Begin();
        }

        private UIElement m_element;
        private ScaleTransform m_bounceTransform;

        /// <summary>
        /// The animations and storyboards are created with the instance and filled in OnAttached.
        /// </summary>
        private DoubleAnimationUsingKeyFrames m_xTouchDownAnimation = new DoubleAnimationUsingKeyFrames();
        private DoubleAnimationUsingKeyFrames m_yTouchDownAnimation = new DoubleAnimationUsingKeyFrames();

        private Storyboard m_touchDownStoryboard = new Storyboard();

        private DoubleAnimationUsingKeyFrames m_xTouchUpAnimation = new DoubleAnimationUsingKeyFrames();
        private DoubleAnimationUsingKeyFrames m_yTouchUpAnimation = new DoubleAnimationUsingKeyFrames();

        private Storyboard m_touchUpStoryboard = new Storyboard();
    }
}
