using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace JalriLia
{
		#region Image
		/// <summary>
		/// Interaction logic for TableImage.xaml
		/// </summary>
		public partial class TableImage : System.Windows.Controls.UserControl
		{
			#region Constructor


            /// <summary>
            /// NaN marks a size that is not yet known; the ControlHeight and ControlWidth getters
            /// fill these in from Height/Width or from the laid-out size.
            /// </summary>
            private double m_controlHeight = double.NaN;
            private double m_controlWidth = double.NaN;
            /// <summary>
            /// This stays true until the Stretch setter runs. After that the control never picks
            /// its own stretch again.
            /// </summary>
            private bool m_canUpdateStretchRule = true;

			public TableImage()
			{
				InitializeComponent();
			    // Handlers are attached after InitializeComponent, because mainImage exists only
			    // once the XAML has been loaded.
			    RegisterImageEvents();
            }
            /// <summary>
            /// Setup image event handling
            /// </summary>
            private void RegisterImageEvents()
            {
                mainImage.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(mainImage_ImageFailed);
                // Loaded re-runs the stretch rule once layout exists, since ActualWidth and
                // ActualHeight are 0 before then and the image size cannot be compared with the
                // space yet.
                mainImage.Loaded += new RoutedEventHandler(mainImage_ImageLoaded);
            }
			#endregion

            #region Properties
            #region CustomHeight and Width properties
            /// <summary>
            /// Image control's height
            /// </summary>
            private double ControlHeight
            {
                get
                {
                    // Once set, the cached height is never read again from Height or ActualHeight;
                    // only the Height setter replaces it.
                    if (double.IsNaN(m_controlHeight))
                    {
                        if (!double.IsNaN(Height))
                        {
                            m_controlHeight = Height;
                        }
                        else if (ActualHeight > 0)
                        {
                            m_controlHeight = ActualHeight;
                        }
                    }
                    return m_controlHeight;
                }
            }
            /// <summary>
            /// Image control's width
            /// </summary>
            public double ControlWidth
            {
                get
                {
                    // Unlike ControlHeight, this is re-read on every access, so a new ActualWidth
                    // is picked up after a layout pass.
                    if (!double.IsNaN(Width))
                    {
                        m_controlWidth = Width;   
                    }
                    else if (ActualWidth > 0)
                    {
                        m_controlWidth = ActualWidth;
                    }
                    return m_controlWidth;
                }
            }

            /// <summary>
            /// Overide height to update stretch rule
            /// </summary>
            public new double Height
            {
                get
                {
                    return base.Height;
                }
                set
                {
                    // Because this hides rather than overrides FrameworkElement.Height, the
                    // stretch rule is updated only when the caller's reference is typed as
                    // TableImage. Setting Height through a base-class reference or a style skips
                    // this setter.
                    base.Height = value;
                    m_controlHeight = value;
                    // The cache is updated before the rule runs, so the rule sees the new size and
                    // not a stale one.
                    UpdateStretchRule();
                }
            }

            /// <summary>
            /// Overide width to update stretch rule
            /// </summary>
            public new double Width
            {
                get
                {
                    return base.Width;
                }
                set
                {
                    base.Width = value;
                    m_controlWidth = value;
                    UpdateStretchRule();
                }
            }



            /// <summary>
            /// Image source
            /// </summary>
            public ImageSource Source
            {
                get { return mainImage.Source; }
                set
                {
                    mainImage.Source = value;
                    // If the source is set to null, the rule returns early and the image keeps its
                    // last Stretch and size.
                    UpdateStretchRule();
                }
            }


            /// <summary>
            /// Stretch rule to be set by bottom up control which has this image control
            /// </summary>
           public  Stretch Stretch
            {
                get { return mainImage.Stretch; }
                set
                {
                    mainImage.Stretch = value;
                    // An explicit Stretch from the owning control wins over the automatic rule
                    // from now on, including later changes to the source or size.
                    m_canUpdateStretchRule = false;
                }
            } 
                
            #endregion
            #endregion

            #region Events
            #region ImageFailed event

            public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

            #endregion
            #region Private methods

            /// <summary>
            /// Event handle to set stretch rule for formatted scaling of image control
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void mainImage_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                UpdateStretchRule();
            }


            void mainImage_ImageLoaded(object sender, RoutedEventArgs e)
            {
                UpdateStretchRule();
            }


            /// <summary>
            /// Forwards image load failures
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void mainImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
            {
                // Load failures are passed on only if someone has subscribed; otherwise they are
                // dropped.
                if (null != ImageFailed)
                {
                    ImageFailed(sender, e);
                }   
            }
            #endregion
            #region Properties

            /// <summary>
            /// Image height 
            /// </summary> 
            private double ActualImageHeight
            {
                get
                {
                    // This is in device-independent units (1/96 inch) as reported by the
                    // ImageSource, not the pixel count of the file.
                    return mainImage.Source.Height;
                }
            }

            /// <summary>
            /// Image Width
            /// </summary>
              private double ActualImageWidth
            {
                get
                {
                    return mainImage.Source.Width;
                }
            }                         
            #endregion

            #region Private method

            /// <summary>
            /// Updates the stretch rule on ScalingImage container grid, image control, source change, control resize
            /// by a bottom up control
            /// </summary>
            private void UpdateStretchRule()
            {
                //Verify image and that someone has notified us we can do stretch rule
                if (!m_canUpdateStretchRule)
                {
                    // The rule must not override a Stretch that was set explicitly.
                    return;
                }
                if (null == mainImage.Source)
                {
                    // The comparisons below read Source.Width and Source.Height, so there is
                    // nothing to size without a source.
                    return;
                }
                
                if (double.IsNaN(ControlHeight) && double.IsNaN(ControlWidth))
                {
                    // With no size from either Height/Width or layout, there is no space to fit
                    // into, so the image keeps its natural size.
                    return;
                }

                // Conditions where uniform sizing is not possible
                if ((!double.IsNaN(ControlHeight)) && (ControlHeight > ActualImageHeight) && (!double.IsNaN(ControlHeight)) && (ControlWidth > ActualImageWidth) ||
                    (!double.IsNaN(ControlHeight)) && (ControlHeight > ActualImageHeight) && double.IsNaN(ControlWidth) ||
                    double.IsNaN(ControlHeight) && (!double.IsNaN(ControlWidth)) && (ControlWidth > ActualImageWidth))
                {
                   
                    // The space is larger than the picture in every known direction, so the
                    // picture is shown at its own size and never enlarged. Example: a 200x100
                    // image in a 400x300 control stays 200x100.
                    mainImage.Stretch = Stretch.None;
                }
                else
                {
                    // The space is smaller in at least one direction, so the picture is shrunk
                    // while keeping its aspect ratio. Example: a 200x100 image in a 150x300
                    // control becomes 150x75.
                    mainImage.Stretch = Stretch.Uniform;
                }
                //Uniform ONLY uses provided controlheight and controlwidth
                //We need to give image control one height and one width
                // using the smaller one found after calulating ImageHeight/ImageWidth
                if (!double.IsNaN(ControlHeight))
                {
                    if (!double.IsNaN(ControlWidth))
                    {
                        // If both for height and width are provided
                        if (ActualImageHeight > ActualImageWidth)
                        {
                            // Only one dimension is fixed, so Uniform derives the other from the
                            // aspect ratio. A tall picture is bounded by the height, and a wide or
                            // square one by the width.
                            mainImage.Height = ControlHeight;
                        }
                        else
                        {
                            mainImage.Width = ControlWidth;
                        }
                    }
                    else
                    {
                        // Only the height is known, so the height alone bounds the picture.
                        mainImage.Height = ControlHeight;
                    }
                }
                else
                {
                    if (ActualImageWidth > ActualImageHeight)
                    {
                        // Only the width is known here. A wide picture takes the full width, and
                        // Uniform derives its height.
                        mainImage.Width = ControlWidth;
                    }
                    else
                    {
                        // Ratio of image width to image height. Example: a 100x200 image with
                        // ControlWidth 50 gives a ratio of 0.5, so the height becomes 100.
                        var dimensionRatio = ActualImageWidth / ActualImageHeight;
                        mainImage.Height = ControlWidth/dimensionRatio;
                    }
                }
                
            }

            #endregion
            #endregion
        }
		#endregion


        #region TTS Support

        public class TTSUtility
        {
            /// <summary>
            /// This finds candidate amounts in running text, each with exactly two decimals. The
            /// tight validators below then decide which currency a candidate belongs to. The euro
            /// alternative may capture surrounding spaces, which GetTTSFriendlyString trims.
            /// </summary>
            private static Regex _currencyTokens = new Regex(@"\s?[0-9]+(,[0-9][0-9])\s?\€|R\$\s?[0-9]+(\,[0-9][0-9])|[0-9]+(\,[0-9][0-9])p\.|\$\s?[0-9]+(\.[0-9][0-9])|\¥\s?[0-9]+(\.[0-9][0-9])");

            /// <summary>
            /// Each validator is anchored at both ends, so it accepts only a whole amount with an
            /// optional two-digit fraction, such as "12 €", "12,50€", "R$ 3,10", "7,00p.", "$5.25"
            /// or "¥8.40".
            /// </summary>
            private static Regex _currencyValidator_EU = new Regex(@"^[0-9]+(\,[0-9][0-9])?\s?\€$");
            private static Regex _currencyValidator_Br = new Regex(@"^R\$\s?[0-9]+(\,[0-9][0-9])?$");
            private static Regex _currencyValidator_Ru = new Regex(@"^[0-9]+(\,[0-9][0-9])?p\.$");
            private static Regex _currencyValidator_Mx = new Regex(@"^\$\s?[0-9]+(\.[0-9][0-9])?$");
            private static Regex _currencyValidator_Cn = new Regex(@"^\¥\s?[0-9]+(\.[0-9][0-9])?$");


            /// <summary>
            /// Replace business currency representation with TTS friendly text.  This method will scan the content for any currency text
            /// and do per currency replacement.
            /// </summary>
            /// <param name="currencyName">This represents the currency name associated with the money.  If this is empty... then the localizations might be off.  
            /// It's recommended that this object is not null prior to making the call.</param>
            /// <param name="content">This represents the content that could contain any on the currencies we support.  If it does, then we replace those
            /// content with TTS friendly translation.</param>
            /// <returns></returns>
            public static string ReplaceCurrencyValuesWithTTSFriendlyString(string currencyName, string content)
            {
                int changeCount = 0;
                return ReplaceCurrencyValuesWithTTSFriendlyString(currencyName, content, ref changeCount);
            }


            /// <summary>
            /// Replace business currency representation with TTS friendly text.  This method will scan the content for any currency text
            /// and do per currency replacement.
            /// </summary>
            /// <param name="currencyName">This represents the currency name associated with the money.  If this is empty... then the localizations might be off.  
            /// It's recommended that this object is not null prior to making the call.</param>
            /// <param name="content">This represents the content that could contain any on the currencies we support.  If it does, then we replace those
            /// content with TTS friendly translation.</param>
            /// <param name="changeCount">The number of changes that occured</param>
            /// <returns></returns>
            public static string ReplaceCurrencyValuesWithTTSFriendlyString(string currencyName, string content, ref int changeCount)
            {
                bool isContentModified = false;
                string replacedText = string.Empty;

                // This normalises a copy of the whole text first, so a Cyrillic ruble sign or a
                // full-width yen sign can match the token pattern.
                string originalContent = content;
                string normalizedContent = FixCharacterEncoding(content);

                MatchCollection matchedPatterns = _currencyTokens.Matches(normalizedContent);

                foreach (Match currencyMatch in matchedPatterns)
                {
                    string currencyValue = originalContent.Substring(currencyMatch.Index, currencyMatch.Length);
   
                    // The overload without a catch is used here, so a parse failure on an oddly
                    // shaped amount propagates to the caller.
                    replacedText = GetTTSFriendlyString(currencyName, currencyValue, ref isContentModified);

                    if (isContentModified)
                    {
                        // String.Replace swaps every occurrence of this exact text at once, not
                        // only the matched position.
                        content = content.Replace(currencyValue, replacedText);
                        changeCount++;
                    }
                }

                return content;
            }


            /// <summary>
            /// TTS Friendly string converter.  This method takes in a currency we know of and translates that string into the
            /// TTS friendly version.
            /// </summary>
            /// <param name="currencyValue">Currency string we want to translate</param>
            /// <param name="isContentModified"> boolean value to denote if a translation actually occured.</param>
            /// <returns></returns>
            public static string GetTTSFriendlyString(string currencyValue, ref bool isContentModified)
            {
                try
                {
                    // An empty currency name means a "$" amount is never treated as pesos through
                    // this overload, so dollar amounts come back unchanged.
                    return GetTTSFriendlyString(string.Empty, currencyValue, ref isContentModified);
                }
                catch
                {
                    // Any exception from parsing is reported as "not translated" and the input is
                    // returned as given.
                    isContentModified = false;
                    return currencyValue;
                }
            }


            /// <summary>
            /// TTS Friendly string converter.  This method takes in a currency we know of and translates that string into the
            /// TTS friendly version.
            /// </summary>
            /// <param name="currencyName">This represents the currency name associated with the money.  If this is empty... then the localizations might be off.  
            /// It's recommended that this object is not null prior to making the call.</param>
            /// <param name="currencyValue">Currency string we want to translate</param>
            /// <returns></returns>
            public static string GetTTSFriendlyString(string currencyName, string currencyValue)
            {
                try
                {
                    bool isContentModified = false;
                    return GetTTSFriendlyString(currencyName, currencyValue, ref isContentModified);
                }
                catch
                {
                    return currencyValue;
                }
            }

            /// <summary>
            /// TTS Friendly string converter.  This method takes in a currency we know of and translates that string into the
            /// TTS friendly version.
            /// </summary>
            /// <param name="currencyName">This represents the currency name associated with the money.  If this is empty... then the localizations might be off.  
            /// It's recommended that this object is not null prior to making the call.</param>
            /// <param name="currencyValue">Currency string we want to translate</param>
            /// <param name="isContentModified"> boolean value to denote if a translation actually occured.</param>
            /// <returns></returns>
            public static string GetTTSFriendlyString(string currencyName, string currencyValue, ref bool isContentModified)
            {
                // prep the currency string before identifying what style it is
                currencyValue = currencyValue.Trim();
                // Normalising again here lets callers pass a single amount without going through
                // ReplaceCurrencyValuesWithTTSFriendlyString.
                currencyValue = FixCharacterEncoding(currencyValue);

                if (_currencyValidator_EU.IsMatch(currencyValue))
                {
                    isContentModified = true;
                    // Example: "1,50 €" gives "1 euro and 50 cent", and "0 €" gives "0 euro".
                    return TranslateAs_unit_name_and_decimal_name("€", "euro", "euro", ",", "and", "cent", "cent", currencyValue);
                }
                else if (_currencyValidator_Br.IsMatch(currencyValue))
                {
                    isContentModified = true;
                    return TranslateAs_unit_name_and_decimal_name("R$", "real", "reais", ",", "and", "centavo", "centavos", currencyValue);
                }
                else if (_currencyValidator_Ru.IsMatch(currencyValue))
                {
                    isContentModified = true;
                    return TranslateAs_unit_name_and_decimal_name("p.", "ruble", "rubles", ",", "and", "kopek", "kopeks", currencyValue);
                }
                else if (_currencyValidator_Mx.IsMatch(currencyValue) && IsMexicanCurrency(currencyName))
                {
                    isContentModified = true;
                    return TranslateAs_unit_name_and_decimal_name("$", "peso", "pesos", ".", "and", "centavo", "centavos", currencyValue);
                }
                else if (_currencyValidator_Cn.IsMatch(currencyValue))
                {
                    isContentModified = true;
                    // Example: "¥12.30" gives "12 yuan 3 jiao", and "¥0.05" gives "5 fen".
                    return TranslateToChineseFormat(currencyValue);
                }

                // Anything that none of the validators accepts is returned unchanged and flagged
                // as not modified.
                isContentModified = false;
                return currencyValue;
            }

            private static string FixCharacterEncoding(string currencyValue)
            {
                currencyValue = currencyValue.Replace("￥", "¥");
                // The first argument is the Cyrillic letter er, which looks like the Latin p used
                // in the ruble pattern "p.".
                currencyValue = currencyValue.Replace("р", "p");
                return currencyValue;
            }
            private static string TranslateToChineseFormat(string content)
            {
                // remove the currency
                string workingValue = content.Replace("¥", string.Empty);

                // break apart the numbers
                string[] amounts = workingValue.Split(".".ToCharArray());
                string amountAsWord = amounts[0];
                // With no fraction, "00" stands in, so the jiao and fen steps below add nothing.
                string amountAsDecimal = amounts.Length > 1 ? amounts[1] : "00";

                string translatedValue = string.Empty;

                // Translate Yuan
                if (int.Parse(amountAsWord) > 0)
                {
                    translatedValue = translatedValue + amountAsWord.Trim() + " yuan";
                }
                else if (int.Parse(amountAsWord) == 0 && int.Parse(amountAsDecimal) == 0)
                {
                    translatedValue = "0 yuan";
                }

                // Translate jiao
                char[] charArray = amountAsDecimal.ToCharArray();
                // The first fraction digit is jiao (tenths) and the second is fen (hundredths).
                // Each is read only when it is non-zero.
                if (int.Parse(charArray[0].ToString()) > 0)
                {
                    translatedValue = translatedValue + " " + amountAsDecimal[0] + " jiao";
                }

                // Translate fen
                if (int.Parse(amountAsDecimal[1].ToString()) > 0)
                {
                    translatedValue = translatedValue + " " + amountAsDecimal[1] + " fen";
                }

                return translatedValue.Trim();
            }

            /// <summary>
            /// This method take a 'unit' that looks like unitName.decimalName and converts it to TTS Friendly output
            /// </summary>
            /// <param name="content">representation of the currency text</param>
            /// <returns></returns>
            private static string TranslateAs_unit_name_and_decimal_name(string currencySymbol, string unitName, string pluralUnitName, string separatorSymbol, string separatorName, string decimalName, string pluralDecimalName, string content)
            {
                int amountAsDecimal = 0;
                int amountAsWord = 0;
                // Removing the symbol can leave surrounding spaces, for example "12,50 " from
                // "12,50 €". int.Parse accepts leading and trailing whitespace by default.
                string workingValue = content.Replace(currencySymbol, string.Empty);

                if (workingValue.Contains(separatorSymbol))
                {
                    // separate out the decimal and 'unit' portion
                    string[] amounts = workingValue.Split(separatorSymbol.ToCharArray());

                    // An amount with more than one separator stays at 0 units and 0 decimals, and
                    // so reads as "0" plus the unit name.
                    if (amounts.Count() == 2)
                    {
                        // now we should have the workingValue
                        amountAsWord = int.Parse(amounts[0].Trim()); // treat as the currency unit
                        // The fraction is parsed as an integer, so "05" is read as 5 centavos, not
                        // 50.
                        amountAsDecimal = int.Parse(amounts[1]);
                    }
                }
                else
                {
                    amountAsWord = int.Parse(workingValue);
                }

                // Begin String Tokenization
                string translatedValue = string.Empty;

                // Translate unit
                if (amountAsWord > 0)
                {
                    // Only amounts above one take the plural name. Example: "2,00" gives "2
                    // reais", and "1,00" gives "1 real".
                    if (amountAsWord > 1)
                    {
                        translatedValue = string.Format("{0} {1}", amountAsWord, pluralUnitName);
                    }
                    else
                    {
                        translatedValue = string.Format("{0} {1}", amountAsWord, unitName);
                    }
                }
                else if (amountAsWord == 0 && amountAsDecimal == 0)
                {
                    // A zero amount is still spoken as "0" plus the singular unit, so the result
                    // is never empty.
                    translatedValue = string.Format("{0} {1}", amountAsWord, unitName);
                }


                // Translate Decimal/Fraction
                if (amountAsDecimal > 0)
                {
                    // append specially if it's necessary
                    if (translatedValue.Length > 0)
                    {
                        // The separator word ("and") is added only when a unit part exists, so
                        // "0,25 €" reads "25 cent" and not "and 25 cent".
                        translatedValue = string.Format("{0} {1}", translatedValue, separatorName);
                    }

                    // build the translatedValue text
                    if (amountAsDecimal > 1)
                    {
                        translatedValue = string.Format("{0} {1} {2}", translatedValue, amountAsDecimal, pluralDecimalName);
                    }
                    else
                    {
                        translatedValue = string.Format("{0} {1} {2}", translatedValue, amountAsDecimal, decimalName);
                    }
                }

                return translatedValue.Trim();
            }

            /// <summary>
            /// Method to determine if it is a mexican currency.  INFO: Mexican Currency uses the same symbol as US Dollar
            /// </summary>
            /// <param name="currencyName"></param>
            /// <returns></returns>
            private static bool IsMexicanCurrency(string currencyName)
            {
                // The comparison is culture-sensitive and case-sensitive, so "mxn" or "MEXICO" do
                // not count as Mexican.
                return !string.IsNullOrEmpty(currencyName) && currencyName.Length > 1 && (string.Compare(currencyName, "MXN") == 0 || string.Compare(currencyName, "Mexico") == 0);
            }

        }
        #endregion

}
