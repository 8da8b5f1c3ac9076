/*
 * A touch-driven WPF control that keeps a set of image cards on its own Canvas and animates its
 * own width as cards are added, removed or swept away. AddOwnCard and AddOthersCard each append a
 * card and call AdjustLayout, which picks a single-card, one-row or two-row arrangement from the
 * card count, the control's Height and the limit given to SetMaximumWidth, and places an optional
 * confirmation mark beside each card. SetMaximumWidth should be called before cards are added,
 * because mMaximumWidth starts at zero and every row is scaled down to fit it. Touch handlers
 * capture contacts that start on the control, confirm cards that are not owned when they are
 * pressed, and detach owned cards dragged upward, raising ImageConfirmed and ImageRemoved.
 * SweepCards animates every card toward the centre and removes each one when its animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using NarrowItDown.Shaders;
using mivaVel;
using mivaVel.Input;
using System.Windows.Media.Effects;


namespace NarrowItDown.Controls
{
    /*  CardParking - maintains a set of cards, arranged dynamically
     *  
     *  
     */ 

    public class CardParking : UserControl
    {
        // Members
        private const int kMaxCardsInParking = 100;
        /// <summary>
        /// The control's only content; cards and marks are positioned on it through Canvas.Left and
        /// Canvas.Top.
        /// </summary>
        private Canvas mCanvas;
        private bool mbCanvasClipping;
        /// <summary>
        /// The card under the current touch contact, or null. ContactDown sets it, ContactMove
        /// moves it from card to card, and ContactUp, DetachImage, Clear and SweepCards clear it.
        /// </summary>
        private IndexedImage mDragged;
        /// <summary>
        /// Upper bound on the row width in CalculateImageSpacing. It stays zero until
        /// SetMaximumWidth is called.
        /// </summary>
        private double mMaximumWidth;
        /// <summary>
        /// Top offset of the first row from the last layout. ContactMove subtracts it from the
        /// detach threshold, so the threshold is measured from the control's top edge.
        /// </summary>
        private double fTop;
        /// <summary>
        /// Fixed pool of mark images indexed by card Index, not by position in mCards. SetMark
        /// shows a mark only for cards whose Index is below kMaxCardsInParking.
        /// </summary>
        private Image[] mMarks;
        private List<IndexedImage> mCards;
        /// <summary>
        /// Static, so every parking shares the two mark bitmaps; the first constructor to run loads
        /// them.
        /// </summary>
        private static BitmapImage mCheckmark;
        private static BitmapImage mQuestionMark;
        /// <summary>
        /// Columns from the last layout: 0 when empty, 1 for one card, the card count for one row,
        /// and half the count (rounded down) for two rows.
        /// </summary>
        private int mColumnsCount;
        /// <summary>
        /// Marks use a z-index of 100 and cards -100, so marks are always drawn over the cards.
        /// </summary>
        private int mMarkZOrder = 100;
        private int mCardZOrder = -100;
        /// <summary>
        /// Write-only switch. When on, the canvas is clipped to its own bounds and cards outside
        /// them are hidden. SweepCards turns it off so cards can fly past the edges, and the last
        /// sweep completion turns it back on.
        /// </summary>
        private bool CanvasClipping
        {
            set
            {
                mbCanvasClipping = value;
                if (mbCanvasClipping)
                {
                    RectangleGeometry geom = new RectangleGeometry();
                    geom.Rect = new Rect(0, 0, mCanvas.Width, mCanvas.Height);
                    mCanvas.Clip = geom;
                }
                else
                {
                    mCanvas.Clip = null;
                }
            }
           
        }

        // Events
        public delegate void ImageRemovedHandler(object sender, ImageRemovedArgs args);
        /// <summary>
        /// Raised by DetachImage after the card has already been removed and the layout rebuilt. It
        /// carries the card Index and the touch point in this control's coordinates.
        /// </summary>
        public event ImageRemovedHandler ImageRemoved;

        public delegate void ImageConfirmedHandler(object sender);
        /// <summary>
        /// Raised once each time a card goes from unconfirmed to confirmed through touch. The
        /// sender is the parking; no card is identified.
        /// </summary>
        public event ImageConfirmedHandler ImageConfirmed;

        // Properties
        public bool IsEmpty 
        { 
            get 
            { 
                return (CardsCount == 0); 
            } 
        }

        public int CardsCount  
        { 
            get { 
                return mCards.Count; 
            }
        }

        public int ColumnsCount
        {
            get
            {
                return mColumnsCount;
            }
        }

        public bool ContainsUnconfirmed
        {
            get
            {
                // Without required confirmation the result is always false. With it, owned cards
                // never count, because AddOwnCard creates them already confirmed.
                if (Params.sParams.RequireImageConfirm)
                {
                    foreach (IndexedImage card in mCards)
                    {
                        if (!card.IsConfirmed)
                        {
                            return true;
                        }
                    }
                    return false;

                }
                else
                {
                    return false;
                }
             
            }
        }


        // Construction

        public CardParking()
        {
            // The canvas becomes the control's content. Clipping is turned on before any size is
            // known; mCanvas_SizeChanged later rebuilds the clip from the real size.
            mCanvas = new Canvas();
            CanvasClipping = true;
            mCanvas.SizeChanged += new SizeChangedEventHandler(mCanvas_SizeChanged);
            this.Content = mCanvas;

            mDragged = null;
            fTop = 0;
            mColumnsCount = 0;

            // initialize canvas and marks
            mMarks = new Image[kMaxCardsInParking];
            // All marks are created hidden and added to the canvas once. Later layouts only move
            // them, change their source and show them.
            for (int i = 0; i < kMaxCardsInParking; i++)
            {
                mMarks[i] = new Image();
                mMarks[i].Width = Params.sParams.ConfirmMarkSize;
                mMarks[i].Height = Params.sParams.ConfirmMarkSize;
                mCanvas.Children.Add(mMarks[i]);
                Panel.SetZIndex(mMarks[i], mMarkZOrder);
                mMarks[i].Visibility = Visibility.Hidden;
            }

            // load marks
            mCards = new List<IndexedImage>();
            // Loaded lazily into the static fields, so later instances reuse the same bitmaps.
            if (mCheckmark == null)
            {
                mCheckmark = new BitmapImage(NarrowItDown.Resources.ImageLibrary.CardParking.CheckMark);
            }
            if (mQuestionMark == null)
            {
                mQuestionMark = new BitmapImage(NarrowItDown.Resources.ImageLibrary.CardParking.QuestionMark);
            }

            // all touches that start here can be captured
            TouchInputManager.AddTouchContactDownHandler(this, CardParking_ContactDown);
            TouchInputManager.AddTouchContactMoveHandler(this, CardParking_ContactMove);
            TouchInputManager.AddTouchContactUpHandler(this, CardParking_ContactUp);

        }

        /// <summary>
        /// The clip is rebuilt from the new size in the event arguments, so it follows every resize
        /// while clipping is on.
        /// </summary>
        private void mCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mbCanvasClipping)
            {
                RectangleGeometry geom = new RectangleGeometry();
                geom.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
                mCanvas.Clip = geom;
            }
        }
        // Cards Operations

        public IndexedImage AddOthersCard(ImageCard card)
        {
            // A card belonging to others starts unconfirmed. If confirmation is off, it gets a
            // darkening effect with a black margin and is confirmed at once. In effect mode it
            // gets a red margin, which ToggleIsConfirmed later turns black. In mark mode it gets
            // no effect, and SetMark shows a question mark for it.
            IndexedImage image = new IndexedImage(card.Image, card.Label);
            image.Index = card.ID;
            image.Owned = false;
            image.IsConfirmed = false;
            if (!Params.sParams.RequireImageConfirm)
            {
                DarkenEffect effect = new DarkenEffect();
                effect.Margin = Params.sParams.DarkenEffectOwnMargin;
                effect.Brightness = Params.sParams.DarkenEffectOthersBrightness;
                effect.IntensityBase = Params.sParams.DarkenEffectOthersIntensityBase;
                effect.IntensityRange = Params.sParams.DarkenEffectOthersIntensityRange;
                effect.MarginColor = Colors.Black;
                image.Effect = effect;
                // Treated as confirmed so that ContainsUnconfirmed and ConfirmImage ignore it.
                image.IsConfirmed = true; 

            } else if (Params.sParams.UseEffectForConfirm)
            {
                DarkenEffect effect = new DarkenEffect();
                effect.Margin = Params.sParams.DarkenEffectOthersMargin;
                effect.Brightness = Params.sParams.DarkenEffectOthersBrightness;
                effect.IntensityBase = Params.sParams.DarkenEffectOthersIntensityBase;
                effect.IntensityRange = Params.sParams.DarkenEffectOthersIntensityRange;
                effect.MarginColor = Colors.Red;
                image.Effect = effect;
            }

            mCanvas.Children.Add(image);
            // Cards are given the low z-index so the marks stay above them.
            Panel.SetZIndex(image, mCardZOrder);
            mCards.Add(image);

            // The whole set is laid out again, so every existing card may be resized and moved and
            // the width animates to the new value.
            AdjustLayout();
            return image;
        }
        /// <summary>
        /// Owned cards are confirmed from the start, get no effect and never show a mark. They are
        /// the only cards that ContactMove can detach.
        /// </summary>
        public IndexedImage AddOwnCard(ImageCard card)
        {
            IndexedImage image = new IndexedImage(card.Image, card.Label);
            image.Index = card.ID;
            image.Owned = true;
            image.IsConfirmed = true;
            
                mCanvas.Children.Add(image);
                Panel.SetZIndex(image, mCardZOrder);
            mCards.Add(image);
      
            AdjustLayout();
            return image;
        }

        // Layout code

        private void AdjustLayout()
        {
            // hide all marks.
            // the aren't part of the layout,
            // and adding to the canvas makes the TouchCanvas to check for gestures here.
            foreach (Image mark in mMarks)
            {
                // Every mark is hidden first. SetMark then shows again only the marks of the cards
                // it places in this pass.
                mark.Visibility = Visibility.Hidden;

            }

            // layouts differ by the number of cards
            // with zero card, collapse
            if (mCards.Count == 0)
            {
                // AnimateWidth adds CardParkingMarginSize to the target, so an empty parking
                // collapses to the margin width, not to zero.
                AnimateWidth(0);
                mColumnsCount = 0;
                return;
            }

            // with 1 card, place it in the middle.
            // do not animate that - the change is subtle.
            if (mCards.Count == 1)
            {
                // A single card is drawn at full DisplaySize at the top-left corner, and the
                // control width matches one card.
                AnimateWidth(Params.sParams.DisplaySize);
                PlaceCardAndMark(Params.sParams.DisplaySize, 0.0, 0.0, mCards[0]);
                fTop = 0.0;
                mColumnsCount = 1;
                return;
            }

            // With more, check if they can fit on one row
            double fSize;       // Image size
            double fSpacing;     // Space allocated to an image
            double width;
            // Height is passed as the size limit, so a card in one row is never taller than the
            // control.
            CalculateImageSpacing(mCards.Count, Height, out width, out fSpacing, out fSize);

            // For a small image, switch to 2 rows layout
            if (fSize < Height / (double)2)
            {
                PackInTwoRows();
                // For example, five cards give 2 here, although the top row holds three.
                mColumnsCount = mCards.Count / 2;
                return;
            }

            // layout the row
            fTop = (Params.sParams.DisplaySize - fSize) / 2.0;
            AnimateWidth(width);
            double left = 0;
            foreach (IndexedImage image in mCards)
            {
                PlaceCardAndMark(fSize, left, fTop, image);
                // Left edges step by fSize times WellCardSpacing, so values above 1 leave gaps
                // between cards and values below 1 make them overlap.
                left += fSpacing;
            }
            mColumnsCount = mCards.Count;
        }

        private void PlaceCardAndMark(double fSize, double fLeft, double fTop, IndexedImage item)
        {
            item.SetSize(fSize);
            Canvas.SetLeft(item, fLeft);
            Canvas.SetTop(item, fTop);
            SetMark(new Point(fLeft, fTop), item, fSize);
        }
        
        /// <summary>
        /// The first card takes its full size and each further card adds one spacing step. Example:
        /// DisplaySize 100, maxSize 200, spacing 1.1 and 4 cards give a width of 4.3 × 100 = 430.
        /// With mMaximumWidth 215 the factor is 0.5, so the size becomes 50, the spacing 55 and the
        /// width 215.
        /// </summary>
        private void CalculateImageSpacing(int cards, double maxSize, out double targetWidth, out double dSpacing, out double fSize)
        {

            // layout cards in a row
            fSize = Params.sParams.DisplaySize;
            if (fSize > maxSize)
            {
                fSize = maxSize;
            }
            targetWidth = (1 + (cards - 1) * Params.sParams.WellCardSpacing) * fSize;
            dSpacing = fSize * Params.sParams.WellCardSpacing;
            if (targetWidth > mMaximumWidth)
            {
                double factor = mMaximumWidth / targetWidth;
                dSpacing *= factor;
                fSize *= factor; ;
                targetWidth = mMaximumWidth;
            }
        }

        /// <summary>
        /// For odd counts the top row gets the extra card. Cards alternate rows in list order, even
        /// positions on top and odd ones below, and left advances only after a bottom card, so
        /// pairs stack into columns. Example with five cards: positions 0 and 1 sit at left 0, 2
        /// and 3 at one spacing, and 4 alone on top at two spacings.
        /// </summary>
        private void PackInTwoRows()
        {
             // pack in top and bottom row
                int topCards = mCards.Count / 2;
                if (1 == (mCards.Count % 2))
                {
                    topCards++;
                }

                // Evaluate layout for one row
                double targetWidth;
                double spacing;
                double imageSize; 
                // Each row may use at most half the control's Height.
                CalculateImageSpacing(topCards, Height / (double)2, out targetWidth, out spacing, out imageSize);
                // adapt to vertical requirements
                fTop = (Params.sParams.DisplaySize - 2.0 * imageSize) / (double)3;
                AnimateWidth(targetWidth);

                double left = 0;
                bool bFirstRow = true;
                for (int i = 0; i < mCards.Count; i++)
                {
                    IndexedImage image = mCards[i];
                    PlaceCardAndMark(imageSize, left, bFirstRow ? fTop : fTop * 2 + imageSize, image);
                    if (!bFirstRow)
                    {
                        left += spacing;
                    }
                    bFirstRow = !bFirstRow;
                }
        }

        /// <summary>
        /// Marks appear only in mark mode, where confirmation is required and no effect is used.
        /// Owned cards get no mark. A shown mark sits inside the card's top-right corner.
        /// </summary>
        private void SetMark(Point position, IndexedImage item, double fItemWidth)
        {
            if (Params.sParams.RequireImageConfirm && !Params.sParams.UseEffectForConfirm)
            {
                if (!item.Owned && item.Index < mMarks.Length)
                {
                    Image mark = mMarks[item.Index];
                    mark.Visibility = Visibility.Visible;
                    if (item.IsConfirmed)
                    {
                        mark.Source = mCheckmark;
                    }
                    else
                    {
                        mark.Source = mQuestionMark;
                    }
                    System.Windows.Controls.Canvas.SetLeft(mark, position.X + fItemWidth - Params.sParams.ConfirmMarkSize);
                    System.Windows.Controls.Canvas.SetTop(mark, position.Y);
                    
                }
            }
            
        }

        /// <summary>
        /// Removes every card at once, without animation and without raising ImageRemoved. The
        /// width animates back to the margin.
        /// </summary>
        public void Clear()
        {
            foreach (IndexedImage item in mCards)
            {
                mCanvas.Children.Remove(item);
            }
            mCards.Clear();

            mColumnsCount = 0;
            AnimateWidth(0);
            mDragged = null;
        }

        #region Touch Handling
        
        private void CardParking_ContactDown(object sender, TouchContactEventArgs e)
        {
            // Capture comes before hit-testing, so the rest of this contact is routed here whether
            // or not it landed on a card.
            e.TouchContact.Capture(this);
            mDragged = ImageAtPoint(e.TouchContact.GetPosition(this));
            if (mDragged != null)
            {
                ConfirmImage(mDragged);
            }
        }

        /// <summary>
        /// Walks the canvas children in insertion order and returns the first card whose own
        /// bounds, or whose mark's bounds, contain the point. TransformToVisual converts the point
        /// from this control into each element's local coordinates. The card test includes its
        /// edges, while the mark test excludes them.
        /// </summary>
        private IndexedImage ImageAtPoint(Point canvasPoint)
        {
            foreach (UIElement element in mCanvas.Children)
            {
                if (element is IndexedImage)
                {
                    IndexedImage image = element as IndexedImage;
                    GeneralTransform transform = TransformToVisual(image);
                    Point imagePoint = transform.Transform(canvasPoint);
                    if (image.Contains(imagePoint))
                    {
                        return image;
                    }
                    // translate to the icon
                    Image mark = mMarks[image.Index];
                    transform = TransformToVisual(mark);
                    imagePoint = transform.Transform(canvasPoint);
                    if (imagePoint.X > 0 && imagePoint.Y > 0 && imagePoint.X < mark.Width && imagePoint.Y < mark.Height)
                    {
                        return image;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ends the contact: capture is released and no card stays held. No event is raised.
        /// </summary>
        private void CardParking_ContactUp(object sender, TouchContactEventArgs e)
        {
            e.TouchContact.Release();
            mDragged = null;
        }

        /// <summary>
        /// Confirmation only goes one way here. Owned and already-confirmed cards are ignored, so
        /// ToggleIsConfirmed always turns the flag on, and the event fires at most once per card.
        /// </summary>
        private void ConfirmImage(IndexedImage mDragged)
        {
            if (!mDragged.Owned && !mDragged.IsConfirmed)
            {
                mDragged.ToggleIsConfirmed();
                UpdateMark(mDragged);

                if (ImageConfirmed != null)
                {
                    ImageConfirmed(this);
                }
            }
        }

        /// <summary>
        /// Only swaps the mark's bitmap; its position and visibility are left as SetMark set them.
        /// In effect mode the margin colour changed by ToggleIsConfirmed shows the state instead.
        /// </summary>
        private void UpdateMark(IndexedImage item)
        {
            if (!Params.sParams.UseEffectForConfirm)
            {
                Image mark = mMarks[item.Index];
                if (item.IsConfirmed)
                {
                    mark.Source = mCheckmark;
                }
                else
                {
                    mark.Source = mQuestionMark;
                }
            }
        }

        private void CardParking_ContactMove(object sender, TouchContactEventArgs e)
        {
            
            // Contacts this control did not capture are ignored.
            if (e.TouchContact.CapturedElement == this)
            {
                // Check if the drag has left the canvas
                Point canvasPoint = e.TouchContact.GetPosition(this);
                if (mDragged != null)
                {
                    GeneralTransform transform = this.TransformToVisual(mDragged);
                    Point dragPoint = transform.Transform(canvasPoint);
                    // The check works in the dragged card's own coordinates. Example: with
                    // threshold 0 and fTop 10, an owned top-row card detaches once the finger
                    // rises more than 10 above the card's top, which is the control's top edge.
                    if (dragPoint.Y < (Params.sParams.ParkingDetachThreshold - fTop) && mDragged.Owned)
                    {
                    
                        DetachImage(mDragged, canvasPoint);
                        mDragged = null;
                        // Capture is released right after detaching, so the rest of the gesture no
                        // longer reaches this control.
                        e.TouchContact.Release();
                        return;
                    }

                    // Check if a confirmed image was moved. 
                    // If so, the new pressed image must therefore be confirmd as well.
                    if (!mDragged.Owned)
                    {
                        // Sliding from a card that is not owned onto another card makes that card
                        // the held one. With AllowFastConfirm on, it is confirmed too, so one
                        // swipe can confirm several cards.
                        IndexedImage hit = ImageAtPoint(canvasPoint);
                        if (hit != mDragged && hit != null)
                        {
                            if (!hit.Owned && !hit.IsConfirmed && Params.sParams.AllowFastConfirm)
                            {
                                ConfirmImage(hit);
                            }
                            mDragged = hit;
                            return;
                        }
                    }
                    
                }
                else
                {
                    // No card is held yet, so the card now under the finger is picked up without
                    // confirming it.
                    mDragged = ImageAtPoint(canvasPoint);
                }
              
            }       
        }

        /// <summary>
        /// The parameter hides the field of the same name. The card is removed and laid out again
        /// before the event, and the object still holds its Index for the arguments.
        /// </summary>
        private void DetachImage(IndexedImage mDragged, Point canvasPoint)
        {
            RemoveImage(mDragged.Index);
            if (ImageRemoved != null)
            {
                ImageRemoved(this, new ImageRemovedArgs(mDragged.Index, canvasPoint));
            }
        }
        /// <summary>
        /// Removes only the first card with a matching Index. An unknown id removes nothing, but
        /// the layout is still rebuilt.
        /// </summary>
        public void RemoveImage(int iID)
        {
            foreach (IndexedImage image in mCards)
            {
                if (image.Index == iID)
                {
                    mCards.Remove(image);
                    mCanvas.Children.Remove(image);
                    // Leaving the loop right after the removal is required, because a List
                    // enumerator throws if iteration continues after the list changes.
                    break;
                }
            }

            AdjustLayout();
        }

       
        /// <summary>
        /// Immutable event data: the detached card's Index and the touch point where it left the
        /// parking.
        /// </summary>
        public class ImageRemovedArgs : EventArgs
        {
            private int mID;
            private Point mPoint;

            public ImageRemovedArgs(int iID, Point point)
            {
                mID = iID;
                mPoint = point;
            }

            public int ID { get { return mID; } }
            public Point ReleasePoint { get { return mPoint; } }

        }
        
        /// <summary>
        /// A linear scan by card Index, covering owned cards and cards belonging to others alike.
        /// </summary>
        public bool ContainsCard(int iSelectedItem)
        {
            foreach (IndexedImage image in mCards)
            {
                if (image.Index == iSelectedItem)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Returns a new list of every card Index in insertion order, owned and others' cards
        /// alike.
        /// </summary>
        public List<int> GetDiscardedIds()
        {
            List<int> ids = new List<int>();
            foreach (IndexedImage image in mCards)
            {
                ids.Add(image.Index);
            }
            return ids;
        }

        #region CardParkingOperations
        /// <summary>
        /// Hides the marks, removes the clip and starts a separate animation for each card. Cards
        /// stay in mCards until their own animation completes, so CardsCount drops one by one.
        /// </summary>
        public void SweepCards()
        {
            // hide all marks.
            // they aren't part of the layout,
            // and adding to the canvas makes the TouchCanvas to check for gestures here.
            foreach (Image mark in mMarks)
            {
                mark.Visibility = Visibility.Hidden;
            }
            // hide the mask
            CanvasClipping = false;

            mDragged = null;
            // sweep all cards into the middle
            double delay = 0;
            foreach (IndexedImage image in mCards)
            {
                SweepCard(image, delay);
                // Staggers the starts. Four cards begin at 0, 0.05, 0.10 and 0.15 seconds.
                delay += 0.05;
            }
        }

        /// <summary>
        /// Four animations share one start time and duration. Canvas.Left goes to minus half of
        /// DisplaySize, Canvas.Top goes to half the control's Height, and Width and Height shrink
        /// to zero, so the card collapses toward a point.
        /// </summary>
        private void SweepCard(IndexedImage img, double delay)
        {
            Storyboard storyboard = new Storyboard();

            // Add animations to make the card shrink towards the center
            {
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = System.Windows.Controls.Canvas.GetLeft(img);
                animation.To = -Params.sParams.DisplaySize / 2;
                animation.BeginTime = TimeSpan.FromSeconds(delay);
                animation.Duration = new Duration(TimeSpan.FromSeconds(Params.sParams.CardSweepTime));
                Storyboard.SetTarget(animation, img);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Left)"));
                storyboard.Children.Add(animation);
            }
            {
                double userTop = Canvas.GetTop(img);
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = userTop;
                animation.To = Height / 2;
                animation.BeginTime = TimeSpan.FromSeconds(delay);
                animation.Duration = new Duration(TimeSpan.FromSeconds(Params.sParams.CardSweepTime));
                Storyboard.SetTarget(animation, img);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Top)"));
                storyboard.Children.Add(animation);
            }

            {
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = img.Width;
                animation.To = 0;
                animation.BeginTime = TimeSpan.FromSeconds(delay);
                animation.Duration = new Duration(TimeSpan.FromSeconds(Params.sParams.CardSweepTime));
                Storyboard.SetTarget(animation, img);
                Storyboard.SetTargetProperty(animation, new PropertyPath(Image.WidthProperty));
                storyboard.Children.Add(animation);
            }
            {
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = img.Height;
                animation.To = 0;
                animation.BeginTime = TimeSpan.FromSeconds(delay);
                animation.Duration = new Duration(TimeSpan.FromSeconds(Params.sParams.CardSweepTime));
                Storyboard.SetTarget(animation, img);
                Storyboard.SetTargetProperty(animation, new PropertyPath(Image.HeightProperty));
                storyboard.Children.Add(animation);
            }
            
            // finalization block removes cards and adapts the size
            storyboard.Completed += delegate(object sender, EventArgs e)
            {
                mCanvas.Children.Remove(img);
                mCards.Remove(img);
                if (mCards.Count == 0)
                {
                    AnimateWidth(0);
                    CanvasClipping = true;
                }
            };

            storyboard.Begin();
        }

        /// <summary>
        /// Animates from the current Width to the target plus CardParkingMarginSize.
        /// FillBehavior.Stop drops the animated value when the animation ends, and the Completed
        /// handler then writes the same value as the local Width so the size stays.
        /// </summary>
        private void AnimateWidth(double targetWidth)
        {
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = Width;
            animation.To = targetWidth + Params.sParams.CardParkingMarginSize;
            animation.Duration = TimeSpan.FromSeconds(Params.sParams.CardParkingResizeTime);
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(WidthProperty));
            animation.FillBehavior = FillBehavior.Stop;
            storyboard.Children.Add(animation);

            storyboard.Completed += delegate(object sender, EventArgs e)
            {
                Width = targetWidth + Params.sParams.CardParkingMarginSize;
            };
            storyboard.Begin();
        }

        #endregion

        #region Utility

        /// <summary>
        /// Only stores the limit. The layout is not rebuilt, so the new value applies from the next
        /// add or remove.
        /// </summary>
        public void SetMaximumWidth(double fMaximumWidth)
        {
            mMaximumWidth = fMaximumWidth;
        }

        /// <summary>
        /// Returns the earliest added card still present, or null when the parking is empty.
        /// </summary>
        public IndexedImage GetFirstImage()
        {
            if (mCards.Count > 0)
            {
                return mCards[0];

            }
            return null;
            
        }

        /// <summary>
        /// Returns the centre of the first card with that Index in canvas coordinates, using the
        /// size set by SetSize. An unknown index returns (0,0).
        /// </summary>
        public Point ImageLocation(int index)
        {

            Point result = new Point();
            foreach (IndexedImage image in mCards)
            {
                if (image.Index == index)
                {
                    result.X = Canvas.GetLeft(image) + image.Width / 2;
                    result.Y = Canvas.GetTop(image) + image.Height / 2;
                    return result;
                }
            }
            return result;
        }

        #endregion

        #region ImageBrowser
        /// <summary>
        /// One card. It shows either its picture in a black-bordered square or, when no picture was
        /// given, its label in a text box, and it carries the card Index and the owned and
        /// confirmed flags that the parking reads.
        /// </summary>
        public class IndexedImage : UserControl
        {
            /// <summary>
            /// Starting size of the square image before the first SetSize call.
            /// </summary>
            private const double kDefaultSize = 1;

            // Data Members
            private int iIndex;
            private bool bOwned;
            private bool bConfirmed;
            /// <summary>
            /// Static, so every card shares one black border brush.
            /// </summary>
            private static Brush borderBrush;
           
            // Children
            private Border border;
            private SquareImage squareImage;
            private TextBox mBlock;
    
            #region Properties

            public int Index
            {
                get
                {
                    return iIndex;
                }
                set
                {
                    iIndex = value;
                }
            }

            public bool Owned
            {
                get
                {
                    return bOwned;
                }
                set 
                { 
                    bOwned = value; 
                }
            
            }
           
            public bool IsConfirmed
            {
                get
                {
                    return bConfirmed;
                }
                set
                {
                    bConfirmed = value;
                }
            }
            #endregion

            #region Construction

            /// <summary>
            /// The label is styled only when it is not empty. The text box becomes the content only
            /// if the bitmap is null.
            /// </summary>
            public IndexedImage(ImageSource bitmap, String label)
            {
                // set up a text block for missing images
                mBlock = new TextBox();
                if (!string.IsNullOrEmpty(label))
                {
                    mBlock.Text = label;
                    mBlock.FontWeight = System.Windows.FontWeights.Bold;
                    mBlock.FontSize = Params.sParams.ParkingLabelSize;
                    mBlock.TextAlignment = TextAlignment.Center;
                    mBlock.TextWrapping = TextWrapping.Wrap;
                    mBlock.Width = Params.sParams.DisplaySize;
                    mBlock.Background = new SolidColorBrush(Colors.White);
                }
                if (borderBrush == null)
                {
                    borderBrush = new SolidColorBrush(Colors.Black);
                }

                // Layout is created here, and kept for the lifetime of the control
                // even when switching view.
                border = new Border();
                border.BorderBrush = borderBrush;
                border.BorderThickness = new Thickness(2);
                squareImage = new SquareImage(kDefaultSize);
                squareImage.Background = new SolidColorBrush(Colors.White);
                border.Child = squareImage;
                SetSource(bitmap);
            }

            /// <summary>
            /// Scales the label font with the card. Example: DisplaySize 100, ParkingLabelSize 20
            /// and size 50 give a factor of 0.5 and a 10-point font.
            /// </summary>
            public void SetSize(double size)
            {
                // keep all proportions
                Double factor = size / Params.sParams.DisplaySize;
                Double fontSize = factor * Params.sParams.ParkingLabelSize;
                mBlock.FontSize = fontSize;
                mBlock.Width = size;
                Width = size;
                Height = size;
                if (squareImage.HasImage)
                {
                    squareImage.SetSize(size);
                }
            }

            /// <summary>
            /// In effect mode this relies on the DarkenEffect that AddOthersCard attached.
            /// Confirmed cards switch to the black margin with the own-margin size, and unconfirmed
            /// ones to the red margin with the others-margin size.
            /// </summary>
            public void ToggleIsConfirmed()
            {
                IsConfirmed = !IsConfirmed;
                if (!Owned && Params.sParams.UseEffectForConfirm)
                {
                    DarkenEffect effect = Effect as DarkenEffect;
                    if (IsConfirmed)
                    {
                        effect.MarginColor = Colors.Black;
                        effect.Margin = Params.sParams.DarkenEffectOwnMargin;
                    }
                    else
                    {
                        effect.MarginColor = Colors.Red;
                        effect.Margin = Params.sParams.DarkenEffectOthersMargin;
                    }
                }
            }
            #endregion
            #region Visualization
            /// <summary>
            /// A non-null source is passed to the square image as a BitmapSource and shown inside
            /// the border; null falls back to the label box.
            /// </summary>
            private void SetSource(ImageSource bitmapImage)
            {
                if (bitmapImage != null)
                {
                    squareImage.SetImage(bitmapImage as BitmapSource);
                    Content = border;
                } 
                else
                {
                    Content = mBlock;
                }
            }
            #endregion
            #region HitTest
            /// <summary>
            /// Expects a point in this card's local coordinates. The edges count as inside, and the
            /// rendered ActualWidth and ActualHeight are used rather than the requested size.
            /// </summary>
            public bool Contains(Point pt)
            {
                if (pt.X < 0)
                {
                    return false;
                }
                if (pt.Y < 0)
                {
                    return false;
                }
                if (pt.X > ActualWidth)
                {
                    return false;
                }
                if (pt.Y > ActualHeight)
                {
                    return false;
                }
                return true;
            }
            #endregion

        }
        #endregion


    }
}
