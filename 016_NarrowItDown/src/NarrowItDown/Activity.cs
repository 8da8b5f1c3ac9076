/*
 * Builds an activity description from an XML element. Activity.Load reads the required attributes
 * (name, activity image, tries), an optional background, an optional word bank and optional
 * activity-wide audio, then passes each Card child to CardData.Load. A missing required piece, an
 * out-of-range tries count, or a card with neither a file nor a label makes Load return null,
 * while malformed numbers or audio mode names throw. Cards that load but have no usable file or
 * label are dropped, and the remaining cards are flattened into parallel arrays that share one
 * index per card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using mivaVel;
using mivaVel.Overlay;

namespace NarrowItDown
{
    public class Activity
    {
        /// <summary>
        /// Attribute and element names read by Activity.Load; XElement lookups match them exactly,
        /// including case.
        /// </summary>
        private const string kName = "ActivityName";
        private const string kBankWords = "BankWords";
        private const string kWord = "Word";
        private const string kTries = "Tries";
        private const string kCards = "Cards";
        private const string kCard = "Card";
        private const string kBackground = "Background";
        private const string kActivityImage = "ActivityImage";

        private const string kAudioMode = "audioMode";
        private const string kAudioContent = "audioContent";

        /// <summary>
        /// One card's parsed contents; each field keeps its default (null, or the default
        /// AudioMode) when its XML piece is absent.
        /// </summary>
        public class CardData
        {
            private const string kFile = "File";
            private const string kLabel = "Label";
            private const string kBankWords = "BankWords";
            private const string kWord = "Word";
            
            private const string kAudioMode = "audioMode";
            private const string kAudioContent = "audioContent";

            private string m_file;
            private string m_label;
            private string[] m_bankWords;

            private AudioMode m_audioMode;
            private string m_audioContent;

            public string Label { get { return m_label; } }
            public string FName { get { return m_file; } }

            public AudioMode AudioMode { get { return m_audioMode; } }
            public string AudioContent { get { return m_audioContent; } }

            /// <summary>
            /// Returns null only when the card has neither a non-empty File element nor a Label
            /// element; an empty Label element still counts as present, so such a card loads but
            /// reports IsEmpty.
            /// </summary>
            public static CardData Load(XElement card)
            {
                CardData obj = new CardData();

                XAttribute attrMode = card.Attribute(kAudioMode);
                if (attrMode != null)
                {
                    // Parsing ignores case, so "loop" and "Loop" give the same member; an unknown
                    // name throws rather than returning null. The audioContent attribute is read
                    // only when audioMode is present.
                    obj.m_audioMode = (AudioMode)Enum.Parse(typeof(AudioMode), attrMode.Value, true);                
                    if (card.Attribute(kAudioContent) != null)
                    {
                        obj.m_audioContent = card.Attribute(kAudioContent).Value;
                    }
                }

                XElement elemFile = card.Element(kFile);
                // An empty File element leaves m_file null, so on its own it does not pass the
                // check below.
                if (elemFile!=null && elemFile.Value != string.Empty)
                {
                    obj.m_file = elemFile.Value;
                }
                XElement elemLabel = card.Element(kLabel);
                if (elemLabel != null)
                {
                    obj.m_label = elemLabel.Value;
                }

                // at least one of the tags should be there, if not - something is wrong
                if (obj.m_file == null && obj.m_label == null)
                    return null;

                XElement elemBank = card.Element(kBankWords);
                // Defaults to an empty array so the field is never null, even without a BankWords
                // element.
                obj.m_bankWords = new string[]{};
                if (elemBank != null)
                {
                    IEnumerable<XElement> wordElems = elemBank.Elements(kWord);
                    // Count() walks the Word children once to size the array, and the loop walks
                    // them again to fill it.
                    obj.m_bankWords = new string[wordElems.Count()];
                    int n = 0;
                    foreach (XElement child in wordElems)
                    {
                        obj.m_bankWords[n++] = child.Value;
                    }
                }

                return obj;
            }

            /// <summary>
            /// True for a card such as &lt;Card&gt;&lt;Label/&gt;&lt;/Card&gt;, where Label is ""
            /// and FName is null.
            /// </summary>
            public bool IsEmpty { get { return string.IsNullOrEmpty(Label) && string.IsNullOrEmpty(FName); } }
        }

        private string m_name;
        private int m_tries;
        private string[] m_bankWords;        
        private CardData[] m_cards;        
        /// <summary>
        /// Labels, FNames, Modes and Contents are parallel arrays: index n in each describes
        /// m_cards[n].
        /// </summary>
        private string[] m_labels;
        private string[] m_fNames;
        private string m_background;
        private string m_activityImage;

        private AudioMode m_audioMode;
        private string m_audioContent;
        private AudioMode[] m_modes;
        private string[] m_contents;

        public string Name { get { return m_name; } }
        public string[] BankWords { get { return m_bankWords; }}
        public string[] Labels { get { return m_labels; } }
        public string[] FNames { get { return m_fNames; } }       
        public int NumOfTries { get { return m_tries; } }        
        public string Background { get { return m_background; } }
        public string ActivityImage { get { return m_activityImage; } }
     
        public AudioMode AudioMode { get { return m_audioMode; } }
        public string AudioContent { get { return m_audioContent; } }
        public AudioMode[] Modes { get { return m_modes; } }
        public string[] Contents { get { return m_contents; } }

        private const int kMinTries = 1;
        private const int kMaxTries = 99;

        /// <summary>
        /// Returns null when ActivityName, ActivityImage, Tries or Cards is missing, when Cards has
        /// no Card children, or when any card is rejected by CardData.Load; Background, BankWords
        /// and the audio attributes are optional.
        /// </summary>
        public static Activity Load(XElement activity)
        {
            Activity obj = new Activity();

            XAttribute attrName = activity.Attribute(kName);
            if (attrName == null)
                return null;
            else
                obj.m_name = attrName.Value;

            XAttribute attrBackground = activity.Attribute(kBackground);
            if (attrBackground != null)
                obj.m_background = attrBackground.Value;

            XAttribute attrActivityImage = activity.Attribute(kActivityImage);
            if (attrActivityImage == null)
                return null;
            else
                obj.m_activityImage = attrActivityImage.Value;

            XAttribute attrTries = activity.Attribute(kTries);
            if (attrTries == null)
                return null;
            else
                obj.m_tries = int.Parse(attrTries.Value);

            // correct values are 1-99
            if (obj.m_tries < kMinTries || obj.m_tries > kMaxTries)
                return null;            
          
            // Starts as an empty array so BankWords is never null when no BankWords element
            // exists.
            obj.m_bankWords = new string[] { };
            XElement elemBank = activity.Element(kBankWords);            
            if (elemBank != null)
            {
                IEnumerable<XElement> elems = elemBank.Elements(kWord);
                obj.m_bankWords = new string[elems.Count()];                
                int n = 0;
                foreach (XElement child in elems)
                {
                    obj.m_bankWords[n++] = child.Value;
                }
            }

            // part of the activity in a whole:
            XAttribute attrMode = activity.Attribute(kAudioMode);
            // Activity-wide audio, kept apart from the per-card audio gathered into Modes and
            // Contents; without the attribute it stays at the default AudioMode with null content.
            if (attrMode != null)
            {
                obj.m_audioMode = (AudioMode)Enum.Parse(typeof(AudioMode), attrMode.Value, true);
                if (activity.Attribute(kAudioContent) != null)
                {
                    obj.m_audioContent = activity.Attribute(kAudioContent).Value;
                }

            }

            XElement elemCards = activity.Element(kCards);
            if (elemCards == null)
                return null;

            IEnumerable<XElement> elemsCards = elemCards.Elements(kCard);
            // A Cards element with no Card children is rejected here, before any card is parsed.
            if (elemsCards.Count() == 0)
                return null;

            // now, list of per card data, includes Files/Labels plus (maybe) bank words
            List<CardData> cards = new List<CardData>();            
            foreach (XElement child in elemsCards)
            {
                CardData cardData = CardData.Load(child);
                // One malformed card rejects the whole activity, not just that card.
                if (cardData == null)
                    return null;
                // Empty cards are skipped rather than rejected, so the arrays can be shorter than
                // the number of Card elements, and can even be empty if every card is empty.
                if (!cardData.IsEmpty)
                    cards.Add(cardData);
            }
            obj.m_cards = cards.ToArray();
            obj.m_labels = new string[obj.m_cards.Length];
            obj.m_fNames = new string[obj.m_cards.Length];

            obj.m_modes = new AudioMode[obj.m_cards.Length];
            obj.m_contents = new string[obj.m_cards.Length];

            // A card with only a label leaves a null entry in FNames, and one with only a file
            // leaves a null entry in Labels.
            for (int n = 0; n < obj.m_cards.Length; n++)
            {
                obj.m_labels[n] = obj.m_cards[n].Label;
                obj.m_fNames[n] = obj.m_cards[n].FName;

                obj.m_modes[n] = obj.m_cards[n].AudioMode;
                obj.m_contents[n] = obj.m_cards[n].AudioContent;
            }

            return obj;
        }        
    }
}
