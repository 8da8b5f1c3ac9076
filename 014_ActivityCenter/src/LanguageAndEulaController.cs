using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using mivaVel.Controls;
using mivaVel.Resources;
using mivaVel.Table;
using ActivityCenter.DialogDomain;
using ActivityCenter.DialogUI;

namespace ActivityCenter
{
    /// <summary>
    /// Shows, one after another, every licence agreement (EULA) of this table's locale that is not
    /// agreed yet. Only the user's Agree marks one agreed in the EULA database; a confirmed
    /// disagreement closes Table Activities, so the next start asks again.
    /// </summary>
    public class LanguageAndEulaController
    {
        private const double EULA_TEXT_HEIGHT = 330;

        private EULAManager2.DataAccess m_dataAccess;
        private Queue<KeyValuePair<string, byte[]>> m_pending;

        /// <summary>
        /// At start: the agreements not agreed yet.
        /// </summary>
        public void DoStartupTasks()
        {
            ShowEULADialog(true);
        }

        /// <summary>
        /// Reads the agreements not agreed yet for the current table locale and shows the first.
        /// </summary>
        /// <param name="loadEULAText">read the agreement texts too (they are shown)</param>
        public void ShowEULADialog(bool loadEULAText)
        {
            m_dataAccess = new EULAManager2.DataAccess(loadEULAText);
            m_pending = new Queue<KeyValuePair<string, byte[]>>(m_dataAccess.EulasToDisplay);
            ShowNext();
        }

        private void ShowNext()
        {
            if (m_pending.Count == 0)
            {
                return;
            }
            KeyValuePair<string, byte[]> eula = m_pending.Peek();

            Dialog dialog = DialogFactory.CreateSimpleDialog();
            dialog.HideCloseButtons();
            dialog.ButtonStripButtonsCloseDialog = true;

            TouchRichTextBoxWrapper text = new TouchRichTextBoxWrapper();
            text.Height = EULA_TEXT_HEIGHT;
            if (eula.Value != null && eula.Value.Length > 0)
            {
                TextRange range = new TextRange(text.RichTextBox.Document.ContentStart, text.RichTextBox.Document.ContentEnd);
                using (MemoryStream stream = new MemoryStream(eula.Value))
                {
                    range.Load(stream, DataFormats.Rtf);
                }
            }
            dialog.Contents.Children.Add(text);

            RoutedEventHandler agree = delegate(object sender, RoutedEventArgs e)
            {
                m_dataAccess.SetAgreed(EulaId(eula.Key));
                m_pending.Dequeue();
                ShowNext();
            };
            RoutedEventHandler disagree = delegate(object sender, RoutedEventArgs e)
            {
                ConfirmDisagree();
            };
            dialog.AddButton(StringLibrary.OK, agree);
            dialog.AddButton(StringLibrary.No, disagree);

            ActivityCenterController.Instance.ShowDialog(dialog);
        }

        private void ConfirmDisagree()
        {
            SimpleYesNoDialogFactory confirm = new SimpleYesNoDialogFactory();
            confirm.Text = StringLibrary.YesDisagree + "?";
            confirm.YesClicked += (s, e) =>
            {
                ActivityCenterController.Instance.SuspendActivity();
                TableManager.Close();
            };
            confirm.NoClicked += (s, e) => ShowNext();
            confirm.CloseClicked += (s, e) => ShowNext();
            ActivityCenterController.Instance.ShowDialog(confirm.Dialog);
        }

        /// <summary>
        /// The EULA id is the first part of DataAccess's key "EulaID_ProductID_ProductName".
        /// </summary>
        private static int EulaId(string key)
        {
            return int.Parse(key.Substring(0, key.IndexOf('_')));
        }
    }
}
