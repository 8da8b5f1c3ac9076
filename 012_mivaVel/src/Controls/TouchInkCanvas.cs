namespace mivaVel.Controls
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Ink;
    using System.Windows;
    using System.Windows.Input;

    using Input;
    
    /// <summary>
    /// Interface with the Ink Canvas and accepts touch input
    /// </summary>
    public class TouchInkCanvas : InkCanvas
    {
        //Dictionary to hold all of the active strokes (TouchID and stroke object
        private Dictionary<int, Stroke> m_activestrokes = new Dictionary<int, Stroke>();
        //Defines how the strokes will look
        private DrawingAttributes m_strokeAttributes = new DrawingAttributes();

        public TouchInkCanvas()
        {
            TouchInputManager.AddTouchContactDownHandler(this, TouchInkCanvas_TouchContactDown);
            TouchInputManager.AddTouchContactMoveHandler(this, TouchInkCanvas_TouchContactMove);
            TouchInputManager.AddTouchContactUpHandler(this, TouchInkCanvas_TouchContactUp);
        }

        public void SetInkColor(Color newcolor)
        {
            // The attributes are cloned rather than changed in place, so strokes that already
            // exist keep their original look.
            DrawingAttributes strokeattributes = DefaultDrawingAttributes.Clone();
            strokeattributes.Color = newcolor;
            DefaultDrawingAttributes = strokeattributes;
        }

        public void SetInkWidth(int newwidth)
        {
            DrawingAttributes strokeattributes = DefaultDrawingAttributes.Clone();
            strokeattributes.Width = newwidth;
            DefaultDrawingAttributes = strokeattributes;
        }

        private void TouchInkCanvas_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            // A second down event for a contact that already has a stroke is ignored, so each
            // contact draws only one stroke at a time.
            if (m_activestrokes.ContainsKey(e.TouchContact.ID))
            {
                return;
            }

            //Add the stroke point to the stroke path.
            StylusPointCollection stylusPointCollection = new StylusPointCollection();

            //Take the XY coordinates anchored on the Ink Canvas where the stroke has initiated  and add it to an empty stylus object.
            Point contactPosition = e.TouchContact.GetPosition(this);
            stylusPointCollection.Add(new StylusPoint(contactPosition.X, contactPosition.Y));

            //Add the stylus collection to a stroke and apply the drawing attribute.
            Stroke stroke = new Stroke(stylusPointCollection, DefaultDrawingAttributes);

            //Keep track of the stroke
            m_activestrokes.Add(e.TouchContact.ID, stroke);

            //Add the stroke to the Ink Canvas - The Ink Canvas will automatically render all the strokes added to the collection.
            Strokes.Add(stroke);

            // Capture makes this canvas keep receiving move and up events for the contact even
            // after the finger leaves its bounds.
            e.TouchContact.Capture(this);
            e.Handled = true;
        }

        private void TouchInkCanvas_TouchContactMove(object sender, TouchContactEventArgs e)
        {
            // Only contacts captured by this canvas extend a stroke.
            if (e.TouchContact.CapturedElement != this)
            {
                return;
            }

            if (!m_activestrokes.ContainsKey(e.TouchContact.ID))
            {
                return;
            }

            Point contactPosition = e.TouchContact.GetPosition(this);
            m_activestrokes[e.TouchContact.ID].StylusPoints.Add(new StylusPoint(contactPosition.X, contactPosition.Y));

            e.Handled = true;
        }

        private void TouchInkCanvas_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            if (e.TouchContact.CapturedElement != this)
            {
                return;
            }

            if (!m_activestrokes.ContainsKey(e.TouchContact.ID))
            {
                return;
            }

            Point contactPosition = e.TouchContact.GetPosition(this);
            m_activestrokes[e.TouchContact.ID].StylusPoints.Add(new StylusPoint(contactPosition.X, contactPosition.Y));
            // The stroke stays in Strokes and is only removed from tracking; the contact's ID can
            // then begin a new stroke.
            m_activestrokes.Remove(e.TouchContact.ID);
            e.TouchContact.Release();

            e.Handled = true;
        }

        public void ClearInk()
        {
            Strokes.Clear();
            // Both collections are cleared so that a contact still held down will not keep drawing
            // into a stroke that has been removed.
            m_activestrokes.Clear();
        }
    }
} //end namespace
