/*
 * Abstract base for dialogs whose content comes from an IconDialogContentModel. The constructor
 * stores the model, and Title, Icon and Message read straight through to it.
 */
namespace ActivityCenter.DialogUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using ActivityCenter.DialogDomain;
    using CuttingEdge.Logging;
    using mivaVel.Controls;
    using mivaVel.Table.Utilities;

    public abstract class IconDialogBase : DialogBase
    {
        #region Local Variables
        /// <summary>
        /// Not checked for null; with a null model, each of the three passthrough getters throws
        /// NullReferenceException.
        /// </summary>
        private IconDialogContentModel m_model;
        #endregion Local Variables

        #region Properties

        public string Title
        {
            get { return m_model.Title; }
        }

        public Uri Icon
        {
            get { return m_model.Icon; }
        }

        public string Message
        {
            get { return m_model.Message; }
        }


        public IconDialogContentModel Model
        {
            get { return m_model; }
        }
        #endregion Properties

        #region Constructors
        public IconDialogBase(IconDialogContentModel model)
            : base()
        {
            m_model = model;
        }
        #endregion Constructors
    }
}
