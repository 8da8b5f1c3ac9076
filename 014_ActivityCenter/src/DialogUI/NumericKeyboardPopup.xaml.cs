/*
 * Builds an on-screen numeric keypad whose digit, backspace and OK buttons act on the UIElement
 * passed to the constructor. The constructor sets a 180 by 170 size and an image background. Every
 * SizeChanged recomputes the button area, rebuilds the layout in SetupButtonGrid and then
 * recreates the buttons in AddButtons. Digit and backspace presses edit the target only when it is
 * a TextBox, while OK just raises OkayClicked for the host to act on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using mivaVel.Controls;
using mivaVel.Extensions;
using ActivityCenter.Resources;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// Interaction logic for NumericKeyboardPopup.xaml
    /// </summary>
    public partial class NumericKeyboardPopup : UserControl
    {
        #region Settings
        private const double WIDTH   = 180;
        private const double HEIGHT  = 170;
        private const int NUM_COLUMNS = 3;
        private const int NUM_ROWS    = 4;
        /// <summary>
        /// Subtracted once from the width and twice from the height to get the area the buttons
        /// share, so the defaults leave 160 by 130.
        /// </summary>
        private const int BUTTON_OFFSET = 20;
        #endregion
        /// <summary>
        /// Raised with this popup as sender when OK is clicked; the popup never hides or closes
        /// itself.
        /// </summary>
        public event RoutedEventHandler OkayClicked;
        private double m_ButtonGridWidth  = WIDTH - BUTTON_OFFSET;
        private double m_ButtonGridHeight = HEIGHT - 40;

        // This grid is where the buttons 1-9, and 0
        private Grid m_NumberGrid = new Grid();
        // This grid is where backspace and OK buttons are.  It is placed right next to the number grid.
        private Grid m_ButtonGrid = new Grid();
        /// <summary>
        /// Replaced by the constructor argument; digits and backspace take effect only when this is
        /// a TextBox.
        /// </summary>
        private UIElement m_EntryPoint = new UIElement();

        /// <summary>
        /// Constructor for the NumericKeyboardPopup.
        /// </summary>
        /// <param name="enterPoint"></param>
        public NumericKeyboardPopup(UIElement enterPoint)
        {
            InitializeComponent();
            m_EntryPoint = enterPoint;
            // Sets dimensions.
            this.Width  = WIDTH;
            this.Height = HEIGHT;
            // sets image

            var image = ImageLibrary.ZALVINEXButtons.ZALVINEX_NumPad.ToBitmapImage();
            var imageBrush = new ImageBrush();
            // Fill stretches the keypad artwork to whatever size the control is resized to,
            // keeping it aligned with the button layout.
            imageBrush.Stretch = Stretch.Fill;
            imageBrush.ImageSource = image;

            this.Background = imageBrush;

            // Subscribe to size changed event.
            this.SizeChanged += new SizeChangedEventHandler(NumericKeyboardPopup_SizeChanged);

            // Push button
            this.IsHitTestVisible = true;

        }

        /// <summary>
        /// Called whenever the size of the windows changes.  It will resize the buttons and the button grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumericKeyboardPopup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Update the width and height
            if (Double.IsInfinity(e.NewSize.Width))
                return;
            // Infinite widths are skipped above because they would give infinite grid lengths; a
            // new size of 200 by 190, for example, gives a button area of 180 by 150.
            this.Width = e.NewSize.Width;
            this.Height = e.NewSize.Height;

            // Update the button sizes based off the new width/height.
            m_ButtonGridWidth = this.Width - BUTTON_OFFSET;
            m_ButtonGridHeight = this.Height - BUTTON_OFFSET*2;
            // Layout comes first because AddButtons places its children into the grids that
            // SetupButtonGrid has just attached.
            this.SetupButtonGrid();
            this.AddButtons();
        }

        /// <summary>
        /// Lays out the button grid whenever update happens.
        /// </summary>
        private void SetupButtonGrid()
        {
            // Reset all children at start.
            ButtonArea.Children.Clear();
            // Both grids live across resizes, so without clearing, every SizeChanged would append
            // more rows and columns.
            m_NumberGrid.ColumnDefinitions.Clear();
            m_NumberGrid.RowDefinitions.Clear();
            m_ButtonGrid.ColumnDefinitions.Clear();
            m_ButtonGrid.RowDefinitions.Clear();

            // Number grid setup
            for (int i = 0; i < NUM_COLUMNS; ++i)
            {
                ColumnDefinition columndef = new ColumnDefinition();
                // The width is split into NUM_COLUMNS + 1 parts: three go to digits and the fourth
                // to the backspace/OK column, so 160 gives 40 each.
                columndef.Width = new GridLength(m_ButtonGridWidth / (NUM_COLUMNS + 1));
                m_NumberGrid.ColumnDefinitions.Add(columndef);
            }

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                RowDefinition rowdef = new RowDefinition();
                rowdef.Height = new GridLength(m_ButtonGridHeight / (NUM_ROWS));
                m_NumberGrid.RowDefinitions.Add(rowdef);
            }
            DockPanel.SetDock(m_NumberGrid, Dock.Left);
            ButtonArea.Children.Add(m_NumberGrid);


            // Button grid setup
            ColumnDefinition colDef = new ColumnDefinition();
            colDef.Width = new GridLength(m_ButtonGridWidth / (NUM_COLUMNS +1));
            m_ButtonGrid.ColumnDefinitions.Add(colDef);

            RowDefinition rowDef = new RowDefinition();
            // NUM_ROWS / 2 is integer division giving 2, so backspace and OK each take half the
            // height (65 with defaults) and together span the four digit rows.
            rowDef.Height = new GridLength(m_ButtonGridHeight / (NUM_ROWS / 2));
            m_ButtonGrid.RowDefinitions.Add(rowDef);

            rowDef = new RowDefinition();
            rowDef.Height = new GridLength(m_ButtonGridHeight / (NUM_ROWS / 2));
            m_ButtonGrid.RowDefinitions.Add(rowDef);
            DockPanel.SetDock(m_ButtonGrid, Dock.Right);
            ButtonArea.Children.Add(m_ButtonGrid);
        }

        /// <summary>
        /// Adds the number buttons, the backspace button and the OK button.
        /// </summary>
        private void AddButtons()
        {
            m_NumberGrid.Children.Clear();
            m_ButtonGrid.Children.Clear();

            // btnNumber runs 1 to 12 over the 4 by 3 cells. The digits 1 to 9 fill the first three
            // rows, and in the last row only the middle cell (count 11) gets a button, labelled 0.
            int btnNumber = 0;
            for(int row = 0; row < NUM_ROWS; ++row)
            {
                for(int col = 0; col < NUM_COLUMNS; ++col)
                {
                    ++btnNumber;
                    if (btnNumber < 10)
                    {
                        TouchButton button = new TouchButton();
                        // The content is the int digit; button_Click sends its ToString as the
                        // typed text.
                        button.Content = btnNumber;
                        button.Click += button_Click;
                        Grid.SetColumn(button, col);
                        Grid.SetRow(button, row);
                        this.m_NumberGrid.Children.Add(button);
                    }
                    else if (col == 1)
                    {
                        TouchButton button = new TouchButton();
                        button.Content = 0;
                        button.Click += button_Click;
                        Grid.SetColumn(button, col);
                        Grid.SetRow(button, row);
                        this.m_NumberGrid.Children.Add(button);
                    }
                }
            }

            // Backspace
            Image bitmap = new Image();

            bitmap.Source = new BitmapImage(ImageLibrary.ZALVINEXButtons.NumPad_Backspace);

            TouchButton back = new TouchButton();
            back.Content = bitmap;
            back.Click += new RoutedEventHandler(backspaceButton_Click);
            Grid.SetColumn(back, 0);
            Grid.SetRow(back, 0);
            m_ButtonGrid.Children.Add(back);

            // OK
            Image okIcon = new Image();
            okIcon.Source = new BitmapImage(ImageLibrary.ZALVINEXButtons.NumPad_Checkmark);

            TouchButton ok = new TouchButton();
            ok.Content = okIcon;
            ok.Click += new RoutedEventHandler(okButton_Click);
            Grid.SetColumn(ok, 0);
            Grid.SetRow(ok, 1);
            m_ButtonGrid.Children.Add(ok);
        }

        /// <summary>
        /// Button click is attached to all the numerical buttons.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void button_Click(Object sender, RoutedEventArgs e)
        {
            if (m_EntryPoint is TextBox)
            {
                TextBox canBeTextBox = m_EntryPoint as TextBox;
                // Moving the caret to the end makes the digit append rather than land at the old
                // caret position.
                canBeTextBox.SelectionStart = canBeTextBox.Text.Length;

                Button button = sender as Button;
                // A TextComposition routes the digit through WPF text input aimed at the TextBox,
                // so its input handlers run as for a typed key instead of Text being set directly.
                TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, canBeTextBox, button.Content.ToString()));
            }
            
        }

        /// <summary>
        /// Okay button handler
        /// </summary>
        public void okButton_Click(Object sender, RoutedEventArgs e)
        {
            if(OkayClicked != null)
                OkayClicked(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Backspace handler
        /// </summary>
        public void backspaceButton_Click(Object sender, RoutedEventArgs e)
        {
            if (m_EntryPoint is TextBox)
            {
                TextBox textBox = m_EntryPoint as TextBox;
                // Empty text is skipped because Substring would otherwise get length -1. The last
                // character is removed whatever the caret position, then the caret returns to the
                // end.
                if (textBox.Text != string.Empty)
                {
                    textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - 1);
                    textBox.SelectionStart = textBox.Text.Length;
                }
            }
        }
    }
}
