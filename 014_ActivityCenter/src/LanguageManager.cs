/*
 * Builds a single-selection touch list box of twelve fixed languages and tracks the locale the
 * user picks, keeping it apart from the model's TableLocale until committed. Display names and
 * locale codes sit in two parallel lists, so a row index maps to a locale by position. Picking a
 * row only changes the pending locale; UpdateTableLocale writes it to the model, and
 * CancelLocaleSelection puts both the pending value and the highlighted row back to the model's
 * current locale. Instance creates a shared manager on first read and reuses it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mivaVel.Controls;
using System.Windows.Media;
using System.Windows;

namespace ActivityCenter
{
    public class LanguageManager
    {
        private const int LIST_BOX_HEIGHT = 280;
        private const int FONT_SIZE = 25;

        /// <summary>
        /// Parallel to m_localeList: entry i here is the display name for locale i there, so both
        /// must be extended in the same order.
        /// </summary>
        private List<string> m_languageList;
        private List<string> m_localeList;
        private TouchListBox m_languageListBox;

        /// <summary>
        /// The pending choice; it can differ from the model's TableLocale until UpdateTableLocale
        /// or CancelLocaleSelection runs.
        /// </summary>
        private string m_selectedLocale;

        public TouchListBox LanguageListBox { get { return m_languageListBox; } }
        public string SelectedLocale { get { return m_selectedLocale; } }

        static volatile LanguageManager m_instance;

        public LanguageManager()
        {
            m_selectedLocale = ActivityCenterModel.Instance.TableLocale;
            CreateLanguageListBox();
        }

        private void CreateLanguageListBox()
        {
            m_languageList = new List<string>();

            m_localeList = new List<string>();

            m_languageList.Add("US English");
            m_languageList.Add("UK English");
            m_languageList.Add("العربية");
            m_languageList.Add("Français");
            m_languageList.Add("Deutsch");
            m_languageList.Add("Русский");
            m_languageList.Add("简体中文");
            m_languageList.Add("Español");
            m_languageList.Add("Dansk");
            m_languageList.Add("Nederlandse");
            m_languageList.Add("Italiano");
            m_languageList.Add("Português Brasileiro");

            m_localeList.Add("en-US");
            m_localeList.Add("en-GB");
            m_localeList.Add("ar-SA");
            m_localeList.Add("fr-FR");
            m_localeList.Add("de-DE");
            m_localeList.Add("ru-RU");
            m_localeList.Add("zh-CN");
            m_localeList.Add("es-ES");
            m_localeList.Add("da-DK");
            m_localeList.Add("nl-NL");
            m_localeList.Add("it-IT");
            m_localeList.Add("pt-BR");

            m_languageListBox = new TouchListBox();
            m_languageListBox.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            // Overriding ControlBrushKey in the box's own resources makes anything drawn with that
            // brush, such as a selected row while the box lacks focus in standard themes, use the
            // highlight color.
            SolidColorBrush mediaColorBrush = SystemColors.HighlightBrush;
            m_languageListBox.Resources.Add(
                SystemColors.ControlBrushKey,
                new SolidColorBrush(mediaColorBrush.Color));
            
            foreach (string language in m_languageList)
            {
                m_languageListBox.Items.Add(language);
            }

            // A listed model locale such as "fr-FR" selects row 3; an unlisted one such as "sv-SE"
            // falls back to row 0 and makes the pending locale "en-US" while the model keeps its
            // own value.
            if (m_localeList.Contains(ActivityCenterModel.Instance.TableLocale))
            {
                m_languageListBox.SelectedIndex = m_localeList.IndexOf(ActivityCenterModel.Instance.TableLocale);
            }
            else
            {
                m_languageListBox.SelectedIndex = 0;
                m_selectedLocale = m_localeList[m_languageListBox.SelectedIndex];
            }

            // Attached after the initial selection, so the SelectedIndex assignments above do not
            // run it; an index of -1 (nothing selected) leaves the pending locale unchanged.
            m_languageListBox.SelectionChanged += delegate
            {
                if (m_languageListBox.SelectedIndex >= 0)
                {
                    m_selectedLocale = m_localeList[m_languageListBox.SelectedIndex];
                }
            };

            m_languageListBox.Height = LIST_BOX_HEIGHT;
            m_languageListBox.FontSize = FONT_SIZE;
        }

        public void UpdateTableLocale()
        {
            ActivityCenterModel.Instance.TableLocale = m_selectedLocale;
        }

        public void CancelLocaleSelection()
        {
            m_selectedLocale = ActivityCenterModel.Instance.TableLocale;
            // If the model's locale is not in the list, IndexOf gives -1 and the row is cleared,
            // which the SelectionChanged handler ignores.
            m_languageListBox.SelectedIndex = m_localeList.IndexOf(ActivityCenterModel.Instance.TableLocale);
        }

        /// <summary>
        /// The first read builds the list box from the model's TableLocale at that moment.
        /// </summary>
        public static LanguageManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new LanguageManager();
                }

                return m_instance;
            }
        }
    }

}
