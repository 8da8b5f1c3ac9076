/*
 * Turns a bordered canvas into a touch-driven drop zone that can hold one secret card, centered on
 * the canvas. Touching or dragging onto the border captures the contact and starts revealing the
 * card from the touch X. Further moves pass X to the card, and lifting turns it back. A held card
 * hides the drop-zone image until it is removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Extensions;
using mivaVel.Input;
using NarrowItDown.Resources;

namespace NarrowItDown.Controls {
  public class Well {
    private Border mBorder;
    private Canvas mCanvas;
    private SecretCard mSecretCard;

    public static Uri DropZoneResource {
      get {
        // Any value other than 1 or 2, including 3, gives the default drop-zone image.
        switch (Params.sParams.DropZoneImage) {
          case 1:
            return ImageLibrary.DropZoneSquare;
          case 2:
            return ImageLibrary.DropZoneRounded;
          case 3:
            return ImageLibrary.DropZone;
          default:
            return ImageLibrary.DropZone;
        }
      }
    }

    public FrameworkElement Element {
      get { return mBorder; }
    }

    public Well() {
      mBorder = new Border();

      TouchInputManager.AddTouchContactDownHandler(mBorder,
                                                   new TouchContactEventHandler(ContactDown));
      TouchInputManager.AddTouchContactUpHandler(mBorder,
                                                    new TouchContactEventHandler(ContactUp));
      TouchInputManager.AddTouchContactMoveHandler(mBorder,
                                                    new TouchContactEventHandler(ContactMove));
      mBorder.Background = DropZoneResource.BrushFromBitmap();
      mBorder.BorderThickness = new Thickness(Params.sParams.PlayerAreaBorderThickness);
      mBorder.CornerRadius = new CornerRadius(Params.sParams.PlayerAreaBorderThickness);
      mBorder.Margin = new Thickness(Params.sParams.LockerMarginSize);

      mCanvas = new Canvas();
      mBorder.Child = mCanvas;
    }

    public void SetSecretCard(SecretCard secretCard) {
      mSecretCard = secretCard;
      mCanvas.Children.Add(mSecretCard);
      Point center = GetCenter();
      // Subtracting half the card size puts the card's center on the well center; for example,
      // center (100, 80) with a 60x40 card gives left 70 and top 60.
      Canvas.SetLeft(secretCard, center.X - secretCard.Width / 2);
      Canvas.SetTop(secretCard, center.Y - secretCard.Height / 2);
      mBorder.Background = null;
    }

    private void ContactUp(object sender, TouchContactEventArgs e) {
      if (mSecretCard != null) {
        mSecretCard.TurnBack();
      }
      e.TouchContact.Release();
    }

    private void ContactDown(object sender, TouchContactEventArgs e) {
      // Capture keeps this contact's later move and up events on the border even after the finger
      // leaves it.
      e.TouchContact.Capture(mBorder);
      if (mSecretCard != null) {
        mSecretCard.StartRevealing(e.TouchContact.GetPosition(mBorder).X, mBorder.Width);
      }
    }

    private void ContactMove(object secner, TouchContactEventArgs e) {
      if (mSecretCard != null) {
        // A contact that slides in without capture is adopted, so dragging onto the well also
        // starts a reveal.
        if (e.TouchContact.CapturedElement == null) {
          e.TouchContact.Capture(mBorder);
          mSecretCard.StartRevealing(e.TouchContact.GetPosition(mBorder).X, mBorder.Width);
        }
        else if (e.TouchContact.CapturedElement == mBorder) {
          mSecretCard.Reveal(e.TouchContact.GetPosition(mBorder).X);
        }
      }
    }

    public void RemoveSecretCard() {
      mCanvas.Children.Remove(mSecretCard);
      mSecretCard = null;
      // This restores the drop-zone image that SetSecretCard cleared.
      mBorder.Background = DropZoneResource.BrushFromBitmap();
    }

    public void Reveal() {
      // A card must have been set first.
      mSecretCard.Reveal();
    }

    public void SetBackground(Brush brush) {
      mBorder.Background = brush;
    }

    public Point GetCenter() {
      // Half the border size, less one border thickness, gives the center in the coordinates of
      // the canvas inside the border; for example, width 200 and thickness 10 give X 90.
      Point center = new Point(mBorder.Width / 2 - Params.sParams.PlayerAreaBorderThickness,
                               mBorder.Height / 2 - Params.sParams.PlayerAreaBorderThickness);
      return center;
    }
  }
}
