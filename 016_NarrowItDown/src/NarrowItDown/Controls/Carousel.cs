/*
 * Shows a horizontal strip of evenly spaced square images on a clipped canvas. A single touch
 * contact drags the strip, and tapping the same image twice within a time window raises
 * ItemSelected. LoadImages builds the images and calls RecalculateRange, which sets the scroll
 * limits and lays the items out through SetPosition; a size change repeats that step. Touch down
 * records the tapped item and captures the contact, each move shifts the shared offset fBase by
 * the finger's motion, and touch up releases the capture. In cyclic mode the strip wraps around
 * instead of stopping at its ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Windows.Media.Animation;
using NarrowItDown.Resources;
using mivaVel.Table;
using mivaVel.Input;
using mivaVel.Extensions;

namespace NarrowItDown.Controls
{
    public class Carousel : UserControl
    {
        /// <summary>
        /// Tracks the one contact whose moves drag the strip; moves from other contacts are
        /// ignored.
        /// </summary>
        private struct TouchCapture
        {
            public int iContact;
            public bool bCapturing;
        }

        double fPrevPos;
        TouchCapture touchCapture;

        public delegate void ItemSelectedHandler(object sender, int iItem);
        public event ItemSelectedHandler ItemSelected;

        /// <summary>
        /// fBase is the scroll offset: the left edge of item 0 when not cyclic, and the origin of
        /// the wrapped layout when cyclic; fMinBase and fMaxBase limit it only when not cyclic.
        /// </summary>
        double fBase;
        double fMinBase;
        double fMaxBase;

        int iSelectedItem;

        Canvas canvas;
        Transform mTransformToRoot;
        Image[] mItems;

        DateTime PrevTouchTime;

        bool bCyclic;
        public bool Cyclic { get { return bCyclic; } set { bCyclic = value; } }

        public Carousel()
        {
            canvas = new Canvas();
            Content = canvas;

            TouchInputManager.AddTouchContactDownHandler(this, Carousel_ContactDown);
            TouchInputManager.AddTouchContactMoveHandler(this, Carousel_ContactMove);
            TouchInputManager.AddTouchContactUpHandler(this, Carousel_ContactUp);

            canvas.Background = new SolidColorBrush(Colors.Blue);
            canvas.ClipToBounds = true;

            SizeChanged += new SizeChangedEventHandler(Carousel_SizeChanged);

            fBase = 0;
            iSelectedItem = -1;
            touchCapture.bCapturing = false;

            mTransformToRoot = Extensions.IdentityTransform();

            PrevTouchTime = DateTime.Now;

            bCyclic = false;
        }

        int ImageCount        
        {
            get { return mItems.Length; }
        }

        void Carousel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalculateRange();
        }

        void RecalculateRange()
        {
            // Size changes can arrive before LoadImages has supplied any items.
            if (mItems != null)
            {
                fMaxBase = 0;
                // This is the lowest offset, where the last item's right edge meets the canvas's
                // right edge; e.g. width 600, 10 items and step 120 (size 100, margin 0.2) give
                // 600 - 1080 - 100 = -580.
                fMinBase = canvas.ActualWidth - (ImageCount - 1) * Params.sParams.DisplaySize * (1 + Params.sParams.CarouselInternalMargin) - Params.sParams.DisplaySize;

                // Re-applies the current offset so that it is clamped to the new range.
                SetPosition(fBase);
            }
        }

        void SetPosition(double fNewBase)
        {
            // This is the distance between the left edges of neighbouring items: the item width
            // plus the margin, taken as a fraction of that width.
            double fStep = Params.sParams.DisplaySize * (1 + Params.sParams.CarouselInternalMargin);

            if (!Cyclic)
            {
                if (fNewBase < fMinBase)
                    fNewBase = fMinBase;
                else if (fNewBase > fMaxBase)
                    fNewBase = fMaxBase;

                fBase = fNewBase;

                double fPos = fBase;
                for (int i = 0; i < mItems.Length; i++)
                {
                    Canvas.SetLeft(mItems[i], fPos);
                    fPos += fStep;
                }
            }
            else
            {
                // cyclic

                double fCyclicWidth = ImageCount * fStep;
                // Only one cycle is added or removed per call.
                if (fNewBase < -fCyclicWidth)
                {
                    fNewBase += fCyclicWidth;
                }
                else if (fNewBase > 0)
                {
                    fNewBase -= fCyclicWidth;
                }

                fBase = fNewBase;

                // Picks the item drawn first so the layout starts just left of the canvas; e.g.
                // step 120 and fBase -130 give round(1.083 - 0.5) = 1, with a start at -10.
                int iStartIndex = (int)Math.Round(-fBase / fStep - 0.5);
                double fStartPos = fBase + fStep * iStartIndex;

                if (iStartIndex < 0)
                    iStartIndex += mItems.Length;
                else if (iStartIndex >= mItems.Length)
                    iStartIndex -= mItems.Length;

                double fPos = fStartPos;
                for (int i = 0; i < mItems.Length; i++)
                {
                    // Walks the items from the start index and wraps past the end, so with 5 items
                    // starting at 1 the order is 1,2,3,4,0.
                    int iImgIndex = i + iStartIndex;
                    if (iImgIndex >= mItems.Length)
                        iImgIndex -= mItems.Length;

                    Canvas.SetLeft(mItems[iImgIndex], fPos);
                    fPos += fStep;
                }



            }
        }

        void Carousel_ContactDown(object sender, TouchContactEventArgs e)
        {
            e.TouchContact.Capture(this);
            fPrevPos = e.TouchContact.GetPosition(this).X;

            DateTime now = DateTime.Now;
            TimeSpan span = now - PrevTouchTime;

            int iItem = GetItemAt(e.TouchContact.GetPosition(this).X);

            // A tap selects only when its gap from the last recorded tap lies between the minimum
            // and maximum double-click times (seconds converted to milliseconds) and it lands on
            // the same item.
            if (span.TotalMilliseconds < (int) (Params.sParams.MaxDblClickTime * 1000) &&
                span.TotalMilliseconds > (int)(Params.sParams.MinDblClickTime * 1000) &&
                iItem == iSelectedItem)
            {
                // select item
                SelectItem();
                // Returning here starts no drag, and clearing the item means a third quick tap
                // begins a new pair.
                iSelectedItem = -1;
                return;
            }

            PrevTouchTime = now;
            iSelectedItem = iItem;

            touchCapture.bCapturing = true;
            touchCapture.iContact = e.TouchContact.ID;
        }

        void Carousel_ContactMove(object sender, TouchContactEventArgs e)
        {
            if (touchCapture.bCapturing && e.TouchContact.ID == touchCapture.iContact)
            {
                double fPos = e.TouchContact.GetPosition(this).X;
                double fDiff = fPos - fPrevPos;

                // Moves the strip by the finger's change since the last event; at the limits
                // SetPosition clamps, so the strip stops while the finger keeps going.
                double fNewBase = fBase + fDiff;
                SetPosition(fNewBase);

                fPrevPos += fDiff;

            }
        }

        void Carousel_ContactUp(object sender, TouchContactEventArgs e)
        {
            if (touchCapture.bCapturing && e.TouchContact.ID == touchCapture.iContact)
            {
                e.TouchContact.Release();
                touchCapture.bCapturing = false;
            }
        }

        void SelectItem()
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, iSelectedItem);
            }
        }

        int GetItemAt(double fX)
        {
            double fOfs = fX - fBase;
            // Truncates the offset from fBase into a slot; e.g. fBase -130, x 50 and step 120 give
            // 180/120 = 1. A result out of range is shifted by one image count.
            int iItem = (int) (fOfs / (Params.sParams.DisplaySize * (1 + Params.sParams.CarouselInternalMargin)));

            if (iItem < 0)
                iItem += ImageCount;
            else if (iItem >= ImageCount)
                iItem -= ImageCount;

            return iItem;
        }

        public void LoadImages(BitmapImage[] imgs)
        {
            // Each bitmap gets a DisplaySize square Image on the canvas, and SetPosition places it
            // later.
            mItems = new Image[imgs.Length];

            for (int i = 0; i < mItems.Length; i++)
            {
                try
                {
                    mItems[i] = new Image();
                    mItems[i].Source = imgs[i];
                    mItems[i].Width = Params.sParams.DisplaySize;
                    mItems[i].Height = Params.sParams.DisplaySize;

                    canvas.Children.Add(mItems[i]);
                }
                catch (Exception ex)
                {
                    if (ex.Message.Length == 0)
                        return;
                }
            }

            RecalculateRange();
        }
    }
}
