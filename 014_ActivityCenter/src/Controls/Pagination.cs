/*
 * Drives a page-number bar made of previous and next buttons, an editable 1-based page box and an
 * "of N" label, all hosted in a PageControl exposed through MainControl. The page is kept
 * zero-based in CurrentPage. Its setter clamps the value, rewrites the box, re-enables the buttons
 * and raises PageChanged. Button clicks, the Return key and OK on the numeric keypad dialog all go
 * through that setter. Typing is filtered by the preview, selection and text-changed handlers,
 * which share m_SelectedText and m_PreviouslyDeleted to decide when an over-range entry falls back
 * to the current page. Losing focus or aborting the keypad puts the box text back.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Resources;
using System.Linq;

using mivaVel.Input;
using ActivityCenter.DialogDomain;

namespace ActivityCenter.Controls
{
    public class Pagination
    {
       #region Constants

        protected const int MIN_COLUMN_WIDTH = 5;

      #endregion

      #region Fields

        /// <summary>
        /// Owned view; its mPage box shows the 1-based page and mOfPages shows the total.
        /// </summary>
        private PageControl m_PageControl;
        private int m_MaxPages;
        private int m_CurrentPage;
        /// <summary>
        /// Set when a selection is about to be overwritten, so Page_TextChanged can restore the
        /// current page if rejecting an over-range digit leaves the box empty; cleared once that
        /// restore happens.
        /// </summary>
        private bool m_PreviouslyDeleted;
        /// <summary>
        /// Box text captured when the keypad opens and written back if the keypad is aborted.
        /// </summary>
        private string m_pageBeforeNumpad;
        private ActivityCenter.DialogUI.NumericKeyboardDialog m_NumPadDialog;
        /// <summary>
        /// Last selection seen in the page box; while non-empty, the next typed character replaces
        /// the whole box.
        /// </summary>
        private string m_SelectedText = "";
      #endregion
      #region Properties

        public System.Windows.UIElement MainControl
        {
            get { return m_PageControl; }
        }

        /// <summary>
        /// Retrieving NumPadDialog
        /// </summary>
        public ActivityCenter.DialogUI.NumericKeyboardDialog NumPadDialog
        {
            get
            {
                return m_NumPadDialog;
            }
        }

      #endregion

      #region Events

        /// <summary>
        /// Raised by the CurrentPage setter on every non-negative assignment, even when the page
        /// does not change; NavigateNextPage and NavigatePreviousPage follow button clicks
        /// afterwards.
        /// </summary>
        public event EventHandler<PageChangedEventArgs> PageChanged;
        public event EventHandler<PageChangedEventArgs> NavigateNextPage;
        public event EventHandler<PageChangedEventArgs> NavigatePreviousPage;

      #endregion

      #region Initialization

      public Pagination()
      {
         m_PageControl = new PageControl();
         ((System.Windows.Controls.Primitives.ButtonBase)(m_PageControl.mPrevPage)).Click += new System.Windows.RoutedEventHandler(OnPreviousPageButtonClick);
         ((System.Windows.Controls.Primitives.ButtonBase)(m_PageControl.mNextPage)).Click += new System.Windows.RoutedEventHandler(OnNextPageButtonClick);

         // Marks the page box as digits-only input as a hint to input methods; the actual
         // filtering is done by Page_PreviewTextInput and Page_TextChanged.
         InputScope inputScope = new InputScope();
         InputScopeName name = new InputScopeName();
         name.NameValue = InputScopeNameValue.Digits;
         inputScope.Names.Add(name);
         inputScope.RegularExpression = "[0-9]+";

         m_PageControl.mPage.PreviewTextInput += new TextCompositionEventHandler(Page_PreviewTextInput);
         m_PageControl.mPage.TextChanged += new System.Windows.Controls.TextChangedEventHandler(Page_TextChanged);
         m_PageControl.mPage.LostFocus += new RoutedEventHandler(Page_LostFocus);
         m_PageControl.mPage.KeyDown += new KeyEventHandler(Page_KeyDown);
         m_PageControl.mPage.InputScope = inputScope;
         m_PageControl.mPage.SelectionChanged += new RoutedEventHandler(Page_SelectionChanged);
         TouchInputManager.AddTouchContactDownHandler(m_PageControl.mPage, OnPageTouch);

         // Goes through the setter so the "of 1" label and the button states are set before first
         // use.
         MaxPages = 1;
         AutoNavigate = true;

         m_NumPadDialog = DialogFactory.CreateNumericKeyboarDialog(m_PageControl.mPage);
     
         m_NumPadDialog.OkayClicked += new System.Windows.RoutedEventHandler(Dialog_OkayClicked);
         m_NumPadDialog.NumDialogAborted += new System.Windows.RoutedEventHandler(Dialog_NumDialogAborted);
         m_NumPadDialog.Disposed += new System.Windows.RoutedEventHandler(Dialog_Disposed);

         
         TouchInputManager.AddTouchContactDownHandler(m_NumPadDialog, m_NumPadDialog.OnNumDialogTouch);
         IsShowingNumbers = true;
      }     

      #endregion

      public bool IsShowingNumbers
      {
          get { return m_PageControl.IsShowingNumbers; }
          set { m_PageControl.IsShowingNumbers = value; }
      }
        #region Event Handlers


      /// <summary>
      /// Records a newly made non-empty selection so Page_PreviewTextInput clears the box before
      /// the next character; seeing the same selection again changes nothing.
      /// </summary>
      private void Page_SelectionChanged(object sender, RoutedEventArgs e)
      {
          System.Windows.Controls.TextBox text = sender as System.Windows.Controls.TextBox;

          if (text.SelectedText.Length > 0 && !m_SelectedText.Equals(text.SelectedText))
          {
              m_PreviouslyDeleted = true;
              m_SelectedText = text.SelectedText;
          }
      }
      private void Dialog_OkayClicked(object sender, RoutedEventArgs e)
      {
          UpdatePage();
      }

      private void Dialog_NumDialogAborted(object sender, RoutedEventArgs e)
      {          
          // Puts back the text saved in OnPageTouch.
          m_PageControl.mPage.Text = m_pageBeforeNumpad;
      }

      private void Dialog_Disposed(object sender, RoutedEventArgs e)
      {
      }

      private void Page_LostFocus(object sender, RoutedEventArgs e)
      {
          System.Windows.Controls.TextBox text = (sender as System.Windows.Controls.TextBox);
          // Discards any unconfirmed edit, since only Return or keypad OK commit a typed page.
          text.Text = (CurrentPage + 1).ToString();
      }

      private void Page_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
      {
          System.Windows.Controls.TextBox text = (sender as System.Windows.Controls.TextBox);

            // An empty box is allowed mid-edit; it is corrected later on commit or on focus loss.
            if (text.Text == "")
            {
                return;
            }

          int value = Int32.Parse(text.Text);
          // Entries larger than the page count undo the latest change: with MaxPages 12, typing 5
          // after 1 gives "15", the change at offset 1 of length 1 is removed, and "1" remains.
          if (value > m_MaxPages)
          {
                System.Windows.Controls.TextChange textChange = e.Changes.ElementAt(0);
                int addedLength = textChange.AddedLength;
                int offset = textChange.Offset;

                text.Text = text.Text.Remove(offset, addedLength);
                // If that removal empties the box, the current page number is written back
                // instead, for example when a selected "3" was cleared and replaced by "7" with
                // only 5 pages.
                if (text.Text.Length <= 0 && m_PreviouslyDeleted)
                {
                    value = (CurrentPage + 1);
                    m_PreviouslyDeleted = false;
                    text.Text = value.ToString();
                }
                // move the caret to the end of the text
                text.SelectionStart = text.Text.Length;
          }
      }

      private void Page_PreviewTextInput(object sender, TextCompositionEventArgs e)
      {
          System.Windows.Controls.TextBox text = (sender as System.Windows.Controls.TextBox);
          Int32 result = 0;
          // Non-digit characters are swallowed before they reach the box.
          if (!Int32.TryParse(e.Text, out result))
            e.Handled = true;
          
          // A pending selection means the box content is being replaced, so the box is emptied
          // first and the flag is set for Page_TextChanged.
          if (m_SelectedText.Length > 0)
          {
              text.Text = "";
              m_SelectedText = "";
              m_PreviouslyDeleted = true;
          }
      }

      /// <summary>
      /// Handle when Page is touched
      /// </summary>
      private void OnPageTouch(object sender, TouchContactEventArgs e)
      {

          // No keypad is shown when pagination is disabled, because DisablePagination sets
          // MaxPages to 0.
          if (MaxPages > 0)
          {
              m_NumPadDialog.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

              ActivityCenterController.Instance.ShowDialog(m_NumPadDialog);

              // Saved for Dialog_NumDialogAborted; selecting all makes the first keypad digit
              // replace the old number.
              m_pageBeforeNumpad = m_PageControl.mPage.Text;
              System.Windows.Input.Keyboard.Focus(m_PageControl.mPage);
              m_PageControl.mPage.SelectAll();
              m_SelectedText = m_PageControl.mPage.SelectedText;
          }
      }

      private void Page_KeyDown(object sender, KeyEventArgs e)
      {
            if (e.Key == Key.Return)
            {
                UpdatePage();
            }
      }

      private void UpdatePage()
      {
          try
          {
              // The box shows 1-based numbers, so "4" selects index 3. Unparseable or overflowing
              // text is ignored, and the text is then rewritten from the unchanged page.
              int value = Int32.Parse(m_PageControl.mPage.Text) - 1;
              CurrentPage = value;
          }
          catch (FormatException) { }
          catch (OverflowException) { }
          UpdateCurrentPageText();
      }

      private void OnNextPageButtonClick(object sender, RoutedEventArgs e)
      {
         // With AutoNavigate off, CurrentPage does not move and the event carries equal current
         // and prior pages, leaving the move to the handler.
         int prevPage = CurrentPage;
         if (AutoNavigate)
         {
            CurrentPage += 1;
         }
   
         if (NavigateNextPage != null)
            NavigateNextPage(this, new PageChangedEventArgs(CurrentPage, prevPage, MaxPages));
      }

      private void OnPreviousPageButtonClick(object sender, RoutedEventArgs e)
      {
         int prevPage = CurrentPage;
         if (AutoNavigate) 
         {
             CurrentPage -= 1;
         }

         if (NavigatePreviousPage != null)
            NavigatePreviousPage(this, new PageChangedEventArgs(CurrentPage, prevPage, MaxPages));
     }

      #endregion

      #region Public Properties

      /// <summary>
      /// Changing the count refreshes the label and buttons but leaves CurrentPage as is, even if
      /// it is now past the end.
      /// </summary>
      public int MaxPages
      {
         get { return m_MaxPages; }
         set
         {
            m_MaxPages = value;
            UpdateMaxPagesText();
            UpdateButtons();
         }
      }

      public bool AutoNavigate
      {
         get;
         set;
      }

      #endregion

      #region Internal

      private void UpdateMaxPagesText()
      {
         m_PageControl.mOfPages.Content =
             String.Format("{0} {1}", mivaVel.Resources.StringLibrary.Of,
                m_MaxPages.ToString());
      }



      public int CurrentPage
      {
         get { return m_CurrentPage; }
         set
         {
             // Negative values are dropped without an event, so Previous on page 0 or an entered
             // "0" changes nothing.
             if (value < 0)
             {
                 return;
             }

             // Values at or above MaxPages are stored as the last zero-based index; with 5 pages,
             // 7 becomes 4 and is shown as "5".
             if (value >= MaxPages)
             {
                 value = Math.Max(0, MaxPages - 1);
             }

            int prevPage = m_CurrentPage;
            m_CurrentPage = value;
            UpdateCurrentPageText();
            UpdateButtons();
            // Raised only after the text and buttons already reflect the new page.
            if (PageChanged != null)
               PageChanged.Invoke(this, new PageChangedEventArgs(CurrentPage, prevPage, MaxPages));
         }
      }

      public bool CanGoForward
      {
         // With MaxPages 0 this is false for every page.
         get { return CurrentPage < MaxPages - 1; }
      }

      public bool CanGoBack
      {
         get { return CurrentPage > 0; }
      }

      private void UpdateButtons()
      {
         m_PageControl.EnableNextPage(CanGoForward);
         m_PageControl.EnablePrevPage(CanGoBack);
      }

      private void UpdateCurrentPageText()
      {
          m_PageControl.mPage.Text = (CurrentPage + 1).ToString();
      }

      #endregion

      public void Reset()
      {
         // Writes the field directly, so no PageChanged is raised.
         m_CurrentPage = 0;
         UpdateCurrentPageText();
         UpdateButtons();
         m_PageControl.IsEnabled = true;
      }

      public void DisablePagination()
      {
         // The label then reads "of 0" and Next is disabled; the box shows 0 rather than a 1-based
         // page, and the whole control is disabled.
         MaxPages = 0;
         m_PageControl.mPage.Text = "0";
         m_PageControl.IsEnabled = false;
      }

      /// <summary>
      /// Page values carried here are zero-based indices.
      /// </summary>
      public class PageChangedEventArgs : EventArgs
      {
         public int CurrentPage { get; private set; }
         public int PriorPage { get; private set; }
         public int MaxPages { get; private set; }

         public PageChangedEventArgs(int iCurrentPage, int iPreviousPage, int iMaxPages)
         {
            CurrentPage = iCurrentPage;
            PriorPage = iPreviousPage;
            MaxPages = iMaxPages;
         }

      }
   }
}
