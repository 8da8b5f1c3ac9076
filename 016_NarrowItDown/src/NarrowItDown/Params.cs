/*
 * Holds every tunable setting of the game as a public read/write property over a private field
 * whose initializer gives the default. Controls read the shared instance in sParams; StarsReward,
 * for example, sizes each star as StarSize × StarsScale. XmlSerializer maps each property to an
 * element of the same name, so a value read from XML replaces the initializer and a setting absent
 * from the XML keeps it. Write goes the other way and saves the current value of every property to
 * default.xml in the app's content folder.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Xml.Serialization;
using mivaVel.Content;

namespace NarrowItDown
{
	/// <summary>
	/// Every size, time, colour and rule setting of the game. XmlSerializer writes every public
	/// read/write property, so renaming one changes the format of default.xml and of the embedded
	/// Parameters.DefaultXml, which holds a value for each.
	/// </summary>
	public class Params
	{
		/// <summary>
		/// Shared instance set by TableControl once default.xml (or the embedded default) is read;
		/// it must be set before any control is built.
		/// </summary>
		public static Params sParams;

		/// <summary>
		/// One layer of a card's shadow: its margin from the card's edge (negative reaches outside
		/// the card) and its corner radius.
		/// </summary>
		public class ShadowRect
		{
			/// <summary>
			/// Both are public read/write, so XmlSerializer writes each as an element of every
			/// ShadowRect in the array.
			/// </summary>
			public double Thickness { get; set; }
			public double Radius { get; set; }

			/// <summary>
			/// XmlSerializer needs this parameterless constructor to create each ShadowRect when it
			/// reads the ShadowRects array back.
			/// </summary>
			public ShadowRect()
			{
			}

			/// <summary>
			/// Used by the ShadowRects default: (-6, 14), for example, is a layer reaching six
			/// units outside the card with corner radius 14.
			/// </summary>
			public ShadowRect(double thickness, double radius)
			{
				Thickness = thickness;
				Radius = radius;
			}
		}

		/// <summary>
		/// Each setting pairs a private field, whose initializer is the default, with a public
		/// property. XmlSerializer sees only the property, so the property name is the XML element
		/// name while the field name can change freely. Setters change the one shared instance, so
		/// every reader of sParams sees the new value from then on.
		/// </summary>
		int kMaxNumPlayers = 4;
		public int MaxNumPlayers
		{
			get { return kMaxNumPlayers; }
			set { kMaxNumPlayers = value; }
		}

		/// <summary>
		/// Together with ScreenHeight the defaults describe a 1024 × 768 screen; the bank-word toss
		/// defaults further down are plain numbers that match this size but are not computed from
		/// it.
		/// </summary>
		double kScreenWidth = 1024.0;
		public double ScreenWidth
		{
			get { return kScreenWidth; }
			set { kScreenWidth = value; }
		}

		double kScreenHeight = 768.0;
		public double ScreenHeight
		{
			get { return kScreenHeight; }
			set { kScreenHeight = value; }
		}

		double kDisplaySize = 100.0;
		public double DisplaySize
		{
			get { return kDisplaySize; }
			set { kDisplaySize = value; }
		}

		double kPlayerAreaBorderThickness = 4.0;
		public double PlayerAreaBorderThickness
		{
			get { return kPlayerAreaBorderThickness; }
			set { kPlayerAreaBorderThickness = value; }
		}

		double kPlayerAreaFadeInTime = 0.5;
		public double PlayerAreaFadeInTime
		{
			get { return kPlayerAreaFadeInTime; }
			set { kPlayerAreaFadeInTime = value; }
		}

		double kPanelSpacerSize = 100.0;
		public double PanelSpacerSize
		{
			get { return kPanelSpacerSize; }
			set { kPanelSpacerSize = value; }
		}

		/// <summary>
		/// Defaults to 10 against PanelSpacerSize's 100; nothing in this class checks how the two
		/// relate.
		/// </summary>
		double kMinimumSpacerSize = 10.0;
		public double MinimumSpacerSize
		{
			get { return kMinimumSpacerSize; }
			set { kMinimumSpacerSize = value; }
		}

		double kCarouselFullWidth = 450.0;
		public double CarouselFullWidth
		{
			get { return kCarouselFullWidth; }
			set { kCarouselFullWidth = value; }
		}

		double kCarouselMediumWidth = 250.0;
		public double CarouselMediumWidth
		{
			get { return kCarouselMediumWidth; }
			set { kCarouselMediumWidth = value; }
		}

		double kCarouselNarrowWidth = 150.0;
		public double CarouselNarrowWidth
		{
			get { return kCarouselNarrowWidth; }
			set { kCarouselNarrowWidth = value; }
		}

		double kCarouselInternalMargin = 0.1;
		public double CarouselInternalMargin
		{
			get { return kCarouselInternalMargin; }
			set { kCarouselInternalMargin = value; }
		}

		double kWellHeight = 100.0;
		public double WellHeight
		{
			get { return kWellHeight; }
			set { kWellHeight = value; }
		}

		double kLockerMarginSize = 5.0;
		public double LockerMarginSize
		{
			get { return kLockerMarginSize; }
			set { kLockerMarginSize = value; }
		}

		double kWellCardSpacing = 1.1;
		public double WellCardSpacing
		{
			get { return kWellCardSpacing; }
			set { kWellCardSpacing = value; }
		}

		int kCloseYourEyesImage = 1;
		public int CloseYourEyesImage
		{
			get { return kCloseYourEyesImage; }
			set { kCloseYourEyesImage = value; }
		}

		int kDropZoneImage = 3;
		public int DropZoneImage
		{
			get { return kDropZoneImage; }
			set { kDropZoneImage = value; }
		}

		/// <summary>
		/// Color.FromArgb takes alpha first, so the leading 255 makes this colour fully opaque; the
		/// same order holds for every colour below.
		/// </summary>
		Color kAskerBorderColor1 = Color.FromArgb(255, 255, 215, 0);
		public Color AskerBorderColor1
		{
			get { return kAskerBorderColor1; }
			set { kAskerBorderColor1 = value; }
		}

		Color kAskerBorderColor2 = Color.FromArgb(255, 255, 140, 0);
		public Color AskerBorderColor2
		{
			get { return kAskerBorderColor2; }
			set { kAskerBorderColor2 = value; }
		}

		double kAskerBorderPulseTime = 0.5;
		public double AskerBorderPulseTime
		{
			get { return kAskerBorderPulseTime; }
			set { kAskerBorderPulseTime = value; }
		}

		Color kGuesserBorderColor1 = Color.FromArgb(255, 70, 130, 180);
		public Color GuesserBorderColor1
		{
			get { return kGuesserBorderColor1; }
			set { kGuesserBorderColor1 = value; }
		}

		Color kGuesserBorderColor2 = Color.FromArgb(255, 30, 60, 90);
		public Color GuesserBorderColor2
		{
			get { return kGuesserBorderColor2; }
			set { kGuesserBorderColor2 = value; }
		}

		/// <summary>
		/// Alpha 128 makes this white about half transparent; GuesserFillColor2 uses alpha 64,
		/// about a quarter opaque.
		/// </summary>
		Color kGuesserFillColor1 = Color.FromArgb(128, 255, 255, 255);
		public Color GuesserFillColor1
		{
			get { return kGuesserFillColor1; }
			set { kGuesserFillColor1 = value; }
		}

		Color kGuesserFillColor2 = Color.FromArgb(64, 255, 255, 255);
		public Color GuesserFillColor2
		{
			get { return kGuesserFillColor2; }
			set { kGuesserFillColor2 = value; }
		}

		double kCircleActivityChooserSize = 500.0;
		public double CircleActivityChooserSize
		{
			get { return kCircleActivityChooserSize; }
			set { kCircleActivityChooserSize = value; }
		}

		double kActivityChooserArrowWidth = 100.0;
		public double ActivityChooserArrowWidth
		{
			get { return kActivityChooserArrowWidth; }
			set { kActivityChooserArrowWidth = value; }
		}

		double kActivityChooserArrowHeight = 150.0;
		public double ActivityChooserArrowHeight
		{
			get { return kActivityChooserArrowHeight; }
			set { kActivityChooserArrowHeight = value; }
		}

		double kActivityChooserItemWidth = 150.0;
		public double ActivityChooserItemWidth
		{
			get { return kActivityChooserItemWidth; }
			set { kActivityChooserItemWidth = value; }
		}

		double kActivityChooserLabelSize = 15.0;
		public double ActivityChooserLabelSize
		{
			get { return kActivityChooserLabelSize; }
			set { kActivityChooserLabelSize = value; }
		}

		Color kActivityChooserLabelColor = Color.FromArgb(255, 255, 255, 255);
		public Color ActivityChooserLabelColor
		{
			get { return kActivityChooserLabelColor; }
			set { kActivityChooserLabelColor = value; }
		}

		double kImageCardSize = 120.0;
		public double ImageCardSize
		{
			get { return kImageCardSize; }
			set { kImageCardSize = value; }
		}

		double kImageCardImageMargin = 8.0;
		public double ImageCardImageMargin
		{
			get { return kImageCardImageMargin; }
			set { kImageCardImageMargin = value; }
		}

		/// <summary>
		/// Defaults to 4, the same as the number of ShadowRects entries, but the two are separate
		/// settings and nothing here keeps them in step when the XML changes one.
		/// </summary>
		int kImageCardShadowGradient = 4;
		public int ImageCardShadowGradient
		{
			get { return kImageCardShadowGradient; }
			set { kImageCardShadowGradient = value; }
		}

		double kShadowRectExpand = 1.5;
		public double ShadowRectExpand
		{
			get { return kShadowRectExpand; }
			set { kShadowRectExpand = value; }
		}

		double kLabelFontSize = 14.0;
		public double LabelFontSize
		{
			get { return kLabelFontSize; }
			set { kLabelFontSize = value; }
		}

		double kTextCardFontSize = 20.0;
		public double TextCardFontSize
		{
			get { return kTextCardFontSize; }
			set { kTextCardFontSize = value; }
		}

		double kTextOnlyCardSpacerSize = 0.2;
		public double TextOnlyCardSpacerSize
		{
			get { return kTextOnlyCardSpacerSize; }
			set { kTextOnlyCardSpacerSize = value; }
		}

		bool kUseInnerDropIndicator = true;
		public bool UseInnerDropIndicator
		{
			get { return kUseInnerDropIndicator; }
			set { kUseInnerDropIndicator = value; }
		}

		double kCardDropRadius = 20.0;
		public double CardDropRadius
		{
			get { return kCardDropRadius; }
			set { kCardDropRadius = value; }
		}

		double kCardReshuffleDelay = 1.0;
		public double CardReshuffleDelay
		{
			get { return kCardReshuffleDelay; }
			set { kCardReshuffleDelay = value; }
		}

		double kCardShuffleDelay = 0.05;
		public double CardShuffleDelay
		{
			get { return kCardShuffleDelay; }
			set { kCardShuffleDelay = value; }
		}

		double kCardShuffleTime = 1.0;
		public double CardShuffleTime
		{
			get { return kCardShuffleTime; }
			set { kCardShuffleTime = value; }
		}

		double kCardShuffleZReorderProbability = 0.3;
		public double CardShuffleZReorderProbability
		{
			get { return kCardShuffleZReorderProbability; }
			set { kCardShuffleZReorderProbability = value; }
		}

		double kCardShrinkTime = 0.5;
		public double CardShrinkTime
		{
			get { return kCardShrinkTime; }
			set { kCardShrinkTime = value; }
		}

		double kCardSweepTime = 0.5;
		public double CardSweepTime
		{
			get { return kCardSweepTime; }
			set { kCardSweepTime = value; }
		}

		double kCardParkingResizeTime = 0.3;
		public double CardParkingResizeTime
		{
			get { return kCardParkingResizeTime; }
			set { kCardParkingResizeTime = value; }
		}

		double kCardParkingMarginSize = 10.0;
		public double CardParkingMarginSize
		{
			get { return kCardParkingMarginSize; }
			set { kCardParkingMarginSize = value; }
		}

		double kParkingDetachThreshold = -10.0;
		public double ParkingDetachThreshold
		{
			get { return kParkingDetachThreshold; }
			set { kParkingDetachThreshold = value; }
		}

		double kParkingLabelSize = 14.0;
		public double ParkingLabelSize
		{
			get { return kParkingLabelSize; }
			set { kParkingLabelSize = value; }
		}

		double kConfirmMarkSize = 30.0;
		public double ConfirmMarkSize
		{
			get { return kConfirmMarkSize; }
			set { kConfirmMarkSize = value; }
		}

		bool kRequireImageConfirm = true;
		public bool RequireImageConfirm
		{
			get { return kRequireImageConfirm; }
			set { kRequireImageConfirm = value; }
		}

		bool kUseEffectForConfirm = false;
		public bool UseEffectForConfirm
		{
			get { return kUseEffectForConfirm; }
			set { kUseEffectForConfirm = value; }
		}

		bool kAllowFastConfirm = true;
		public bool AllowFastConfirm
		{
			get { return kAllowFastConfirm; }
			set { kAllowFastConfirm = value; }
		}

		bool kAllowEmptyDiscard = false;
		public bool AllowEmptyDiscard
		{
			get { return kAllowEmptyDiscard; }
			set { kAllowEmptyDiscard = value; }
		}

		double kDarkenEffectOwnMargin = 0.05;
		public double DarkenEffectOwnMargin
		{
			get { return kDarkenEffectOwnMargin; }
			set { kDarkenEffectOwnMargin = value; }
		}

		double kDarkenEffectOthersMargin = 0.1;
		public double DarkenEffectOthersMargin
		{
			get { return kDarkenEffectOthersMargin; }
			set { kDarkenEffectOthersMargin = value; }
		}

		double kDarkenEffectOthersBrightness = 0.5;
		public double DarkenEffectOthersBrightness
		{
			get { return kDarkenEffectOthersBrightness; }
			set { kDarkenEffectOthersBrightness = value; }
		}

		double kDarkenEffectOthersIntensityBase = 0.0;
		public double DarkenEffectOthersIntensityBase
		{
			get { return kDarkenEffectOthersIntensityBase; }
			set { kDarkenEffectOthersIntensityBase = value; }
		}

		double kDarkenEffectOthersIntensityRange = 1.0;
		public double DarkenEffectOthersIntensityRange
		{
			get { return kDarkenEffectOthersIntensityRange; }
			set { kDarkenEffectOthersIntensityRange = value; }
		}

		int kMinTotalForReward = 3;
		public int MinTotalForReward
		{
			get { return kMinTotalForReward; }
			set { kMinTotalForReward = value; }
		}

		double kMinDiscardFactor = 0.4;
		public double MinDiscardFactor
		{
			get { return kMinDiscardFactor; }
			set { kMinDiscardFactor = value; }
		}

		double kMinimumSpinnerSpeed = 100.0;
		public double MinimumSpinnerSpeed
		{
			get { return kMinimumSpinnerSpeed; }
			set { kMinimumSpinnerSpeed = value; }
		}

		double kSpinnerBlurThreshold = 720.0;
		public double SpinnerBlurThreshold
		{
			get { return kSpinnerBlurThreshold; }
			set { kSpinnerBlurThreshold = value; }
		}

		double kSpinnerFadeInTime = 0.5;
		public double SpinnerFadeInTime
		{
			get { return kSpinnerFadeInTime; }
			set { kSpinnerFadeInTime = value; }
		}

		double kSpinnerFadeOutTime = 1.0;
		public double SpinnerFadeOutTime
		{
			get { return kSpinnerFadeOutTime; }
			set { kSpinnerFadeOutTime = value; }
		}

		/// <summary>
		/// MinDblClickTime (0.05) and MaxDblClickTime (0.5) are independent settings; nothing here
		/// checks that the minimum stays below the maximum.
		/// </summary>
		double kMinDblClickTime = 0.05;
		public double MinDblClickTime
		{
			get { return kMinDblClickTime; }
			set { kMinDblClickTime = value; }
		}

		double kMaxDblClickTime = 0.5;
		public double MaxDblClickTime
		{
			get { return kMaxDblClickTime; }
			set { kMaxDblClickTime = value; }
		}

		/// <summary>
		/// Defaults to 120 like ImageCardSize, but it is a separate setting, so changing one in XML
		/// leaves the other as it was.
		/// </summary>
		double kSecretCardSize = 120.0;
		public double SecretCardSize
		{
			get { return kSecretCardSize; }
			set { kSecretCardSize = value; }
		}

		double kSecretCardFontSize = 14.0;
		public double SecretCardFontSize
		{
			get { return kSecretCardFontSize; }
			set { kSecretCardFontSize = value; }
		}

		double kSinkRotationTime = 0.8;
		public double SinkRotationTime
		{
			get { return kSinkRotationTime; }
			set { kSinkRotationTime = value; }
		}

		double kSinkShrinkTime = 0.5;
		public double SinkShrinkTime
		{
			get { return kSinkShrinkTime; }
			set { kSinkShrinkTime = value; }
		}

		double kSinkShrinkTarget = 0.6;
		public double SinkShrinkTarget
		{
			get { return kSinkShrinkTarget; }
			set { kSinkShrinkTarget = value; }
		}

		double kSinkFlipTime = 0.3;
		public double SinkFlipTime
		{
			get { return kSinkFlipTime; }
			set { kSinkFlipTime = value; }
		}

		double kRevealSecretCardTime = 1.0;
		public double RevealSecretCardTime
		{
			get { return kRevealSecretCardTime; }
			set { kRevealSecretCardTime = value; }
		}

		double kRevealSecretCardScale = 2.0;
		public double RevealSecretCardScale
		{
			get { return kRevealSecretCardScale; }
			set { kRevealSecretCardScale = value; }
		}

		double kRevealSecretCardScaleTime = 1.0;
		public double RevealSecretCardScaleTime
		{
			get { return kRevealSecretCardScaleTime; }
			set { kRevealSecretCardScaleTime = value; }
		}

		double kRevealSecretCardRotationTime = 2.0;
		public double RevealSecretCardRotationTime
		{
			get { return kRevealSecretCardRotationTime; }
			set { kRevealSecretCardRotationTime = value; }
		}

		double kEOGTouchDelay = 2.0;
		public double EOGTouchDelay
		{
			get { return kEOGTouchDelay; }
			set { kEOGTouchDelay = value; }
		}

		double kEOG_LabelSpacerSize = 0.3;
		public double EOG_LabelSpacerSize
		{
			get { return kEOG_LabelSpacerSize; }
			set { kEOG_LabelSpacerSize = value; }
		}

		/// <summary>
		/// StarsReward multiplies this by StarsScale. With the defaults each star is 20 × 2.5 = 50
		/// wide, and in a 200 × 200 reward the ring radius is (200 − 50) / 2 = 75.
		/// </summary>
		double kStarSize = 20.0;
		public double StarSize
		{
			get { return kStarSize; }
			set { kStarSize = value; }
		}

		double kStarsScale = 2.5;
		public double StarsScale
		{
			get { return kStarsScale; }
			set { kStarsScale = value; }
		}

		/// <summary>
		/// Alpha 128 over black gives a half-transparent dark background.
		/// </summary>
		Color kLifesLeftBackgroundColor = Color.FromArgb(128, 0, 0, 0);
		public Color LifesLeftBackgroundColor
		{
			get { return kLifesLeftBackgroundColor; }
			set { kLifesLeftBackgroundColor = value; }
		}

		/// <summary>
		/// Defaults to 5, the length of LifeStarSizeFrames, but nothing keeps the two equal when
		/// either is changed in XML.
		/// </summary>
		int kLifeStarBounceCount = 5;
		public int LifeStarBounceCount
		{
			get { return kLifeStarBounceCount; }
			set { kLifeStarBounceCount = value; }
		}

		double kLifeStarFrameLength = 0.1;
		public double LifeStarFrameLength
		{
			get { return kLifeStarFrameLength; }
			set { kLifeStarFrameLength = value; }
		}

		bool kBankWordAllowTranslate = true;
		public bool BankWordAllowTranslate
		{
			get { return kBankWordAllowTranslate; }
			set { kBankWordAllowTranslate = value; }
		}

		double kBankWordSize = 24.0;
		public double BankWordSize
		{
			get { return kBankWordSize; }
			set { kBankWordSize = value; }
		}

		Color kBankWordColor = Color.FromArgb(255, 255, 255, 255);
		public Color BankWordColor
		{
			get { return kBankWordColor; }
			set { kBankWordColor = value; }
		}

		double kBankWordOpacity = 0.8;
		public double BankWordOpacity
		{
			get { return kBankWordOpacity; }
			set { kBankWordOpacity = value; }
		}

		/// <summary>
		/// With the defaults, HMargin + HRange = 200 + 624 = 824, which is ScreenWidth 1024 less
		/// 200. Vertically, 150 + 468 = 618 is ScreenHeight 768 less 150. These are fixed numbers,
		/// so a new ScreenWidth or ScreenHeight in XML does not change them.
		/// </summary>
		double kBankWordTossHMargin = 200.0;
		public double BankWordTossHMargin
		{
			get { return kBankWordTossHMargin; }
			set { kBankWordTossHMargin = value; }
		}

		double kBankWordTossHRange = 624.0;
		public double BankWordTossHRange
		{
			get { return kBankWordTossHRange; }
			set { kBankWordTossHRange = value; }
		}

		double kBankWordTossVMargin = 150.0;
		public double BankWordTossVMargin
		{
			get { return kBankWordTossVMargin; }
			set { kBankWordTossVMargin = value; }
		}

		double kBankWordTossVRange = 468.0;
		public double BankWordTossVRange
		{
			get { return kBankWordTossVRange; }
			set { kBankWordTossVRange = value; }
		}

		double kBankWordZoomInTime = 0.5;
		public double BankWordZoomInTime
		{
			get { return kBankWordZoomInTime; }
			set { kBankWordZoomInTime = value; }
		}

		double kBankWordZoomOutTime = 0.5;
		public double BankWordZoomOutTime
		{
			get { return kBankWordZoomOutTime; }
			set { kBankWordZoomOutTime = value; }
		}

		double kBankWordAnimationDuration = 10.0;
		public double BankWordAnimationDuration
		{
			get { return kBankWordAnimationDuration; }
			set { kBankWordAnimationDuration = value; }
		}

		FontWeight kTextCardFontWeight = FontWeights.Normal;
		public FontWeight TextCardFontWeight
		{
			get { return kTextCardFontWeight; }
			set { kTextCardFontWeight = value; }
		}

		/// <summary>
		/// XmlSerializer builds a new array and assigns it through the setter, so a list in the XML
		/// replaces all five default frames rather than merging with them.
		/// </summary>
		double[] kLifeStarSizeFrames = new double[] { 1.0, 1.5, 0.8, 1.2, 1.0 };
		public double[] LifeStarSizeFrames
		{
			get { return kLifeStarSizeFrames; }
			set { kLifeStarSizeFrames = value; }
		}

		/// <summary>
		/// Four layers, from the outermost (-6) in to the card's edge (0). In each default the
		/// radius is 8 − Thickness, so every layer's corner arc is centred 8 units inside the card
		/// and the corners stay concentric as layers reach further out. An XML list replaces the
		/// whole array.
		/// </summary>
		ShadowRect[] kShadowRects = new ShadowRect[] { new ShadowRect(-6.0, 14.0), new ShadowRect(-4.0, 12.0), new ShadowRect(-2.0, 10.0), new ShadowRect(0.0, 8.0) };
		public ShadowRect[] ShadowRects
		{
			get { return kShadowRects; }
			set { kShadowRects = value; }
		}
		/// <summary>
		/// XmlSerializer requires this public parameterless constructor; all defaults come from the
		/// field initializers, which run before this body.
		/// </summary>
		public Params()
		{
		}

		/// <summary>
		/// The file name is appended with no separator, so the folder path must already end in one.
		/// </summary>
		private static string GetParamsFileName()
		{
			// The same file ContentManager.Deserialize(typeof(Params), "default.xml") reads.
			return new ContentManager().GetContentFolderForApp() + "default.xml";
		}

		/// <summary>
		/// Saves every public read/write property of this instance, including settings never
		/// changed from their defaults, so the file written is complete. The static sParams is
		/// skipped because XmlSerializer ignores static members.
		/// </summary>
		public void Write()
		{
			try
			{
				string szFilename = GetParamsFileName();
				XmlSerializer mySerializer = new XmlSerializer(typeof(Params));

				// FileMode.Create overwrites an existing default.xml, so the whole file is
				// replaced by the current values rather than merged with what was there.
				using (Stream stream = new FileStream(szFilename, FileMode.Create))
				{
					mySerializer.Serialize(stream, this);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
