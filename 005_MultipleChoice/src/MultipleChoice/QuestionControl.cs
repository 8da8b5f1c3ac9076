/*
 * A fixed, non-draggable question card that shows the question text and an optional image, plus an
 * answer panel that holds docked answer tiles. Its layout is built in the Loaded handler: the text
 * goes into a vertical question panel, the image is appended when its asynchronous load finishes,
 * and the model's Anchor decides on which side of the question the answer panel sits. The
 * culture's reading direction sets FlowDirection. Contains, Add, Remove and Clear pass straight to
 * the answer panel, which MultipleChoiceManager uses to dock and undock answers.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using mivaVel.Table;
using System.Windows;
using mivaVel.Content;
using JalriLia;
using mivaVel.Controls;
using System;
using System.Globalization;

namespace MultipleChoice {
    public class QuestionControl : DraggableBorder {

        #region Constants
        /// <summary>
        /// Styling for the card border, which the constructor applies with the background color.
        /// </summary>
        private const double BORDER_THICKNESS = 2;
        private const double CORNER_RADIUS = 5;
        private Color BORDER_BRUSH = Colors.Black;
        private Color BACKGROUND = Color.FromArgb(255, 173, 216, 230);

        // question text params
        private const string QUESTIONTEXT_FONT_FAMILY = "Comic Sans MS";
        /// <summary>
        /// Question text settings. With wrapping on, the text wraps at 200 pixels and keeps a
        /// minimum box of 100 by 65 pixels.
        /// </summary>
        private const double QUESTIONTEXT_FONT_SIZE = 20;
        private const double QUESTIONTEXT_MAX_WIDTH = 200;
        private const double QUESTIONTEXT_MIN_WIDTH = 100;
        private const double QUESTIONTEXT_MIN_HEIGHT = 65;
        private const double QUESTIONTEXT_MARGIN = 10;
        private const TextWrapping QUESTIONTEXT_TEXT_WRAPPING = TextWrapping.Wrap;
        private const TextAlignment QUESTIONTEXT_TEXT_ALIGNMENT = TextAlignment.Left;
        private const HorizontalAlignment QUESTIONTEXT_HORIZONTAL_ALIGNMENT = HorizontalAlignment.Stretch;
        private const VerticalAlignment QUESTIONTEXT_VERTICAL_ALIGNMENT = VerticalAlignment.Stretch;

        // question image params
        private const double QUESTIONIMAGE_MARGIN = -1;
        private const HorizontalAlignment QUESTIONIMAGE_HORIZONTAL_ALIGNMENT = HorizontalAlignment.Center;
        private const VerticalAlignment QUESTIONIMAGE_VERTICAL_ALIGNMENT = VerticalAlignment.Bottom;

        // image attributes
        private const double IMAGE_MAX_WIDTH = 250;
        #endregion

        #region Fields
        private QuestionModel m_Model;

        // layout properties
        private StackPanel m_Panel;
        private StackPanel m_QuestionPanel;
        private AnswerPanel m_AnswerPanel;
        private TableImage m_Image;
        private TextBlock m_TextBlock;
        #endregion

        #region Constructor
        /// <summary>
        /// The flags turn off translation and scaling so touches cannot move the card.
        /// MultipleChoiceManager positions it instead through its TranslateTransform.
        /// </summary>
        public QuestionControl(QuestionModel model) {
            m_Model = model;

            // initial settings (these overwrite base class settings)
            IsRNTEnabled = false;
            IsTranslateEnabled = false;
            IsScaleEnabled = false;
            IsMoveToTopOnTouchEnabled = false;
            IsRotateAroundCenterEnabled = true;

            // border attributes
            BorderBrush = new SolidColorBrush(BORDER_BRUSH);
            BorderThickness = new Thickness(BORDER_THICKNESS);
            CornerRadius = new CornerRadius(CORNER_RADIUS);
            Background = new SolidColorBrush(BACKGROUND);

            // Child panels are built on Loaded, so the methods that use the answer panel work only
            // after this event has fired.
            Loaded += new RoutedEventHandler(QuestionControl_Loaded);
        }

        /// <summary>
        /// Order matters here. The text is added to the question panel at once, while the image is
        /// requested asynchronously and appended below the text when it arrives, so the text always
        /// comes first.
        /// </summary>
        void QuestionControl_Loaded(object sender, RoutedEventArgs e) {
            // setup layout
            m_Panel = new StackPanel();
            Child = m_Panel;

            // question panel that holds text and image
            m_QuestionPanel = new StackPanel();
            m_QuestionPanel.Orientation = Orientation.Vertical;
            
            // The table's locale determines whether the card lays out right to left.
            CultureInfo culture = new CultureInfo(TableManager.TableLocale);
            FlowDirection = culture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            
            // add text and/or image
            Text_Loaded();

            // set question audio
            AudioMode = m_Model.AudioMode;
            AudioContent = m_Model.AudioContent;

            // add top image and/or text if specified
            if (m_Model.Image != null) {
                // The image is requested only when the model names one. A missing or non-bitmap
                // result leaves the card with text alone.
                ContentManager imageContent = new ContentManager();
                imageContent.Loaded += new ContentEventHandler(Image_Loaded);
                imageContent.LoadImage(m_Model.Image);
            }

            // The answer panel is created before the anchor switch, so it exists even if no case
            // matches.
            m_AnswerPanel = new AnswerPanel();
            switch (m_Model.Anchor) {
                // Bottom: a vertical stack with the question first and the answers under it.
                case QuestionAnchor.Bottom:
                    m_AnswerPanel.AnswerOrientation = AnswerPanelOrientation.Bottom;
                    m_Panel.Orientation = Orientation.Vertical;
                    m_Panel.Children.Add(m_QuestionPanel);
                    m_Panel.Children.Add(m_AnswerPanel);
                    break;

                // Left: a horizontal stack with the answers before the question.
                case QuestionAnchor.Left:
                    m_AnswerPanel.AnswerOrientation = AnswerPanelOrientation.Left;
                    m_Panel.Orientation = Orientation.Horizontal;
                    m_Panel.Children.Add(m_AnswerPanel);
                    m_Panel.Children.Add(m_QuestionPanel);
                    break;

                // Right: a horizontal stack with the question before the answers.
                case QuestionAnchor.Right:
                    m_AnswerPanel.AnswerOrientation = AnswerPanelOrientation.Right;
                    m_Panel.Orientation = Orientation.Horizontal;
                    m_Panel.Children.Add(m_QuestionPanel);
                    m_Panel.Children.Add(m_AnswerPanel);
                    break;

                // Top: a vertical stack with the answers above the question.
                case QuestionAnchor.Top:
                    m_AnswerPanel.AnswerOrientation = AnswerPanelOrientation.Top;
                    m_Panel.Orientation = Orientation.Vertical;
                    m_Panel.Children.Add(m_AnswerPanel);
                    m_Panel.Children.Add(m_QuestionPanel);
                    break;
            }
        }
        #endregion

        #region Methods
        private void Image_Loaded(object sender, ContentEventArgs e) {
            BitmapImage image = e.Content as BitmapImage;
            if (image == null) {
                return;
            }
            m_Image = new TableImage();
            m_Image.Source = image;
            m_Image.Stretch = Stretch.Uniform;
            // The same 250-pixel limit caps both dimensions. Uniform stretch keeps the aspect
            // ratio, so a wide image is limited by its width and a tall one by its height.
            m_Image.MaxWidth = IMAGE_MAX_WIDTH;
            m_Image.MaxHeight = IMAGE_MAX_WIDTH;
            m_Image.Margin = new Thickness(1);
            m_QuestionPanel.Children.Add(m_Image);
        }
        private void Text_Loaded() {
            // A null text adds no text block, so an image-only question shows only the image.
            if (m_Model.Text == null) { return; }

            m_TextBlock = new TextBlock();
            m_TextBlock.TextWrapping =  TextWrapping.Wrap;
            m_TextBlock.MaxWidth = QUESTIONTEXT_MAX_WIDTH; 

            m_TextBlock.FontSize = QUESTIONTEXT_FONT_SIZE;
            m_TextBlock.MinWidth = QUESTIONTEXT_MIN_WIDTH;
            m_TextBlock.MinHeight = QUESTIONTEXT_MIN_HEIGHT;

            m_TextBlock.FontFamily = new FontFamily(QUESTIONTEXT_FONT_FAMILY);
            m_TextBlock.Text = m_Model.Text;

            m_TextBlock.Margin = new Thickness(QUESTIONTEXT_MARGIN);

            // add text to display
            m_QuestionPanel.Children.Add(m_TextBlock);
        }

        /// <summary>
        /// These four methods pass directly to m_AnswerPanel, which exists only after the Loaded
        /// handler has run. MultipleChoiceManager uses Contains with an answer id to refuse docking
        /// the same tile twice.
        /// </summary>
        public bool Contains(int controlId) {
            return m_AnswerPanel.Contains(controlId);
        }

        public void Add(AnswerControl control) {
            m_AnswerPanel.Add(control);
        }

        public void Remove(AnswerControl control) {
            m_AnswerPanel.Remove(control);
        }

        public void Clear() {
            m_AnswerPanel.Clear();
        }
        #endregion

	public QuestionModel Model {
		get {
			return m_Model;
		}
	}

        /// <summary>
        /// MultipleChoiceManager passes the table's recovery factors here so the card scales like
        /// the answer tiles.
        /// </summary>
        public void SetScaleTransform(double scaleX, double scaleY) {
            ScaleTransform.ScaleX = scaleX;
            ScaleTransform.ScaleY = scaleY;
        }
    }
}
