/*
 * Holds the teacher menu entries as an array of text and icon pairs indexed by the Options enum,
 * whose final Count member sets the array length. The constructor builds the array and GetMenuItem
 * reads from it.
 */
using System;

using mivaVel.Table;
using ActivityCenter.Resources;

namespace ActivityCenter
{
    public class TeacherMenuModel
    {
        #region Nested Classes

        public class MenuOption
        {
            public MenuOption( String text, Uri icon )
            {
                this.Text = text;
                this.Icon = icon;
            }

            public Uri Icon { get; set; }
            public String Text { get; set; }
        }

        #endregion

        #region Enums

        public enum Options
        {
            Calibrate = 0,
            About,
            Settings,
            Volume,
            Learners,
            Content,
            Count
        }

        #endregion

        #region Member Variables

        private MenuOption[] m_options;

        #endregion

        #region Constructor

        public TeacherMenuModel()
        {
            RebuildMenuOptions( );
        }

        #endregion

        #region Public Functions

        public void RebuildMenuOptions()
        {
            // Each rebuild replaces the whole array, so the texts and the Settings icon reflect
            // the values at the moment of the call.
            m_options = new MenuOption[ (int)Options.Count ];

            //requires creation of calibration utility
            m_options[ (int)Options.Calibrate ] = new MenuOption( mivaVel.Resources.StringLibrary.Calibrate, ImageLibrary.TeacherButtons.Orient );

            m_options[ (int)Options.About ] = new MenuOption( mivaVel.Resources.StringLibrary.AboutSMARTTable, ImageLibrary.TeacherButtons.About );

            // The Settings icon is the opposite of the current display type: the scale icon in
            // stretch mode, the stretch icon otherwise.
            if( TableManager.StretchOrScale == TableManager.DisplayType.Stretch )
                m_options[ (int)Options.Settings ] = new MenuOption( mivaVel.Resources.StringLibrary.Settings, ImageLibrary.DisplaySettings.DisplayScale );
            else
                m_options[ (int)Options.Settings ] = new MenuOption( mivaVel.Resources.StringLibrary.Settings, ImageLibrary.DisplaySettings.DisplayStretch );
            
            // Volume has no icon, so consumers of Icon must handle null.
            m_options[ (int)Options.Volume ] = new MenuOption( mivaVel.Resources.StringLibrary.Volume, null );

            m_options[ (int)Options.Learners ] = new MenuOption( mivaVel.Resources.StringLibrary.TotalLearners, ImageLibrary.TeacherButtons.TotalLearners );

            m_options[ (int)Options.Content ] = new MenuOption( mivaVel.Resources.StringLibrary.ChooseActivities, ImageLibrary.TeacherButtons.Content );
        }

        public MenuOption GetMenuItem( Options option )
        {
            // Passing Options.Count or a value outside the enum range throws
            // IndexOutOfRangeException.
            return m_options[ (int)option ];
        }

        #endregion
    }
}
