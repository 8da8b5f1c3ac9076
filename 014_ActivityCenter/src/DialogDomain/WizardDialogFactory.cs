/*
 * Base for factories that build a multi-page WizardDialog, plus static builders for two diagnostic
 * wizards, back plug and front plug, whose page images depend on the computer model. The
 * constructor creates the dialog and then calls Create, which asks the subclass for its content
 * and button regions. The static builders create a SimpleWizardDialogFactory, set its text, pick
 * an image list from GetComputerModel and return the factory's dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ActivityCenter.DialogDomain;
using ActivityCenter.DialogUI;

namespace ActivityCenter.DialogDomain
{
    using Diagnostics = ActivityCenter.Resources.ImageLibrary.Diagnostics;
    public abstract class WizardDialogFactory
    {
        private const string HP_DC5800 = "DC5800";
        private const string HP_DC6000 = "DC6000";
        private const string HP_DC6005 = "DC6005";
        private const string HP_DC7900 = "DC7900";

        /// <summary>
        /// Shared with subclasses and with the static loaders, which fill its pageImages array
        /// directly.
        /// </summary>
        protected WizardDialog dialog = null;

        public WizardDialogFactory()
        {
            dialog = new WizardDialog(); // create instance of the generic wizard dialog
            // Runs the subclass overrides before the subclass constructor body, so those overrides
            // must not rely on state that body sets.
            Create(); // create concrete dialog instances of the actual content regions of the dialog
        }
        protected abstract UserControl CreateContentRegion();
        protected abstract UserControl CreateButtonRegion();

        private static string GetComputerModel()
        {
            // Stays null on any table model other than Table230i, and also when the service
            // returns null.
            string computerModel = null;

            if (ActivityCenterModel.Instance.TableModel == mivaVel.Table.TableType.Table230i)
            {
                // The using block disposes the service client once the query returns.
                using (var tableWCFClient = new mivaVel.TableWCFServiceReference.TableWCFServiceClient())
                {
                    // Upper-cased because the callers' case labels compare exactly against
                    // upper-case constants. A null result sends the callers' switch to its default
                    // branch.
                    computerModel = tableWCFClient.HardwareGetInfo("COMPUTER::MODEL");
                    if (computerModel != null)
                        computerModel = computerModel.ToUpper();
                }
            }

            return computerModel;
        }

        public static WizardDialog CreateBackPlugDialog()
        {
            var factory = new SimpleWizardDialogFactory()
            {
                Text = mivaVel.Resources.StringLibrary.No_Touch_Err_Diag_2,
            };

            // DC6005 gets the eight-page set. Every other value, including null, gets the
            // four-page set.
            switch (GetComputerModel())
            {
                case HP_DC5800:
                case HP_DC7900:
                case HP_DC6000:
                    LoadBackImageVersion1(ref factory);
                    break;
                case HP_DC6005:
                    LoadBackImageVersion2(ref factory);
                    break;
                default:
                    LoadBackImageVersion1(ref factory);
                    break;
            }

            // Only the dialog is returned; the factory itself is not kept.
            return factory.Dialog;
        }

        private static void LoadBackImageVersion1(ref SimpleWizardDialogFactory df)
        {
            // Four pages. The first is also shown as the initial image through Source.
            df.dialog.pageImages = new Uri[4];
            df.dialog.pageImages[0] = Diagnostics.Table230i.Camera.Concept01;
            df.dialog.pageImages[1] = Diagnostics.Table230i.Camera.Concept02;
            df.dialog.pageImages[2] = Diagnostics.Table230i.Camera.Concept03;
            df.dialog.pageImages[3] = Diagnostics.Table230i.Camera.Concept04;
            df.Source = new BitmapImage(df.dialog.pageImages[0]);
        }

        private static void LoadBackImageVersion2(ref SimpleWizardDialogFactory df)
        {
            // The same first four pages as version 1 followed by four more, eight in total.
            df.dialog.pageImages = new Uri[8];
            df.dialog.pageImages[0] = Diagnostics.Table230i.Camera.Concept01;
            df.dialog.pageImages[1] = Diagnostics.Table230i.Camera.Concept02;
            df.dialog.pageImages[2] = Diagnostics.Table230i.Camera.Concept03;
            df.dialog.pageImages[3] = Diagnostics.Table230i.Camera.Concept04;
            df.dialog.pageImages[4] = Diagnostics.Table230i.Camera.Concept14;
            df.dialog.pageImages[5] = Diagnostics.Table230i.Camera.Concept15;
            df.dialog.pageImages[6] = Diagnostics.Table230i.Camera.Concept16;
            df.dialog.pageImages[7] = Diagnostics.Table230i.Camera.Concept17;
            df.Source = new BitmapImage(df.dialog.pageImages[0]);
        }

        public static WizardDialog CreateFrontPlugDialog()
        {
            var factory = new SimpleWizardDialogFactory()
            {
                Text = mivaVel.Resources.StringLibrary.No_Touch_Err_Diag_4
            };

            // DC6000 and DC6005 get version 2. DC5800, DC7900, any other model and null get
            // version 1.
            switch (GetComputerModel())
            {
                case HP_DC5800:
                case HP_DC7900:
                    LoadFrontImageVersion1(ref factory);
                    break;
                case HP_DC6000:
                case HP_DC6005:
                    LoadFrontImageVersion2(ref factory);
                    break;
                default:
                    LoadFrontImageVersion1(ref factory);
                    break;
            }

            return factory.Dialog;
        }

        private static void LoadFrontImageVersion1(ref SimpleWizardDialogFactory df)
        {
            df.dialog.pageImages = new Uri[4];
            df.dialog.pageImages[0] = Diagnostics.Table230i.Camera.Concept05;
            df.dialog.pageImages[1] = Diagnostics.Table230i.Camera.Concept06;
            df.dialog.pageImages[2] = Diagnostics.Table230i.Camera.Concept07;
            df.dialog.pageImages[3] = Diagnostics.Table230i.Camera.Concept08;
        }

        private static void LoadFrontImageVersion2(ref SimpleWizardDialogFactory df)
        {
            // Keeps the first and last pages of version 1 and swaps in different middle two.
            df.dialog.pageImages = new Uri[4];
            df.dialog.pageImages[0] = Diagnostics.Table230i.Camera.Concept05;
            df.dialog.pageImages[1] = Diagnostics.Table230i.Camera.Concept12;
            df.dialog.pageImages[2] = Diagnostics.Table230i.Camera.Concept13;
            df.dialog.pageImages[3] = Diagnostics.Table230i.Camera.Concept08;
        }

        public WizardDialog Dialog
        {
            get { return dialog; }
            set { dialog = value; }
        }

        /// <summary>
        /// Virtual so a subclass can build its regions differently. It is called from the
        /// constructor.
        /// </summary>
        public virtual void Create()
        {
            //subclasses will create concrete instances of the places for content in the dialog
            CreateContentRegion();
            CreateButtonRegion();
        }
    }
}
