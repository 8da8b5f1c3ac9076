/*
 * Builds the teacher's radial menu: one round button for each menu option except Volume, plus a
 * volume dial with its controller. Show places them in a RadialPanel, and button clicks go to
 * ActivityCenterController actions. Handlers for locale and display-mode changes rebuild the model
 * and refresh the button text or the Settings icon. The touch-contact count taken at Show and
 * checked on the next About click decides whether credits or the About box appear.
 */
using System;
using System.Collections.Generic;
using mivaVel.Controls;
using mivaVel.Table;
using mivaVel.Input;
using mivaVel.Table.Utilities;
using System.Windows.Media.Imaging;
using ActivityCenter.Controllers;
using System.Reflection;
using CuttingEdge.Logging;


namespace ActivityCenter
{
	public class TeacherMenu
	{
		TeacherMenuModel m_model;
		List<RoundImageButton> m_buttons;
		VolumeDial m_volumeDial;
		VolumeController m_volumeController;
		/// <summary>
		/// Number of touch contacts when Show last ran; cleared after each handled click.
		/// </summary>
		int m_contactCount;

		public TeacherMenu()
		{
			ActivityCenterModel.Instance.LocaleChanged += OnLocaleChanged;
			ActivityCenterModel.Instance.DisplayModeChanged += OnDisplayModeChanged;

			m_model = new TeacherMenuModel();
			m_buttons = new List<RoundImageButton>();
			// Option values 0 through 5 become buttons, except Volume, which gets the dial. Tag
			// keeps the integer so the handlers can cast it back to an option.
			for (int i = 0; i < 6; i++)
			{
				TeacherMenuModel.Options option = (TeacherMenuModel.Options)i;
				if (option != TeacherMenuModel.Options.Volume)
				{
					TeacherMenuModel.MenuOption changed = m_model.GetMenuItem(option);
					RoundImageButton btn = new RoundImageButton();
					btn.Text = changed.Text;
					btn.Source = new BitmapImage(changed.Icon);
					btn.Tag = i;
					btn.Click += OnButtonClick;
					m_buttons.Add(btn);
				}
			}


			m_volumeDial = new VolumeDial();
			m_volumeDial.Text = (m_model.GetMenuItem(TeacherMenuModel.Options.Volume)).Text;
			m_volumeController = new VolumeController(m_volumeDial);

		}

		private void OnButtonClick(object sender, TouchContactEventArgs e)
		{
			try
			{
				// Any exception is logged and passed to HandleExceptionInDebug instead of reaching
				// the caller. In that case m_contactCount is not cleared.
				TeacherMenuModel.Options menuOption = (TeacherMenuModel.Options)(sender as RoundImageButton).Tag;
				if (menuOption == TeacherMenuModel.Options.Content)
				{
					ActivityCenterController.Instance.ShowContentDialog();
				}
				else if (menuOption == TeacherMenuModel.Options.Settings)
				{
					ActivityCenterController.Instance.ShowSettingsOptions();
				}
				else if (menuOption == TeacherMenuModel.Options.About)
				{
                    // Credits appear only when Show saw 5 contacts and exactly 3 are down now.
                    // Because the count is cleared after every click, this can only hold on the
                    // first click after Show.
                    if (m_contactCount == 5 && TouchInputManager.GetAllTouchContacts().Count == 3)
					{
						ActivityCenterController.Instance.ShowCredits();
					}
					else
					{
						ActivityCenterController.Instance.ShowAboutBox();
					}

					
				}
				else if (menuOption == TeacherMenuModel.Options.Learners)
				{
					RoundImageButton btn = (sender as RoundImageButton);
					// The touch point is turned into button coordinates. The upper half adds a
					// learner and the lower half removes one.
					if (btn.PointFromScreen(e.TouchContact.Position).Y < btn.Height / 2)
					{
						Utilities.TotalLearners++;
					}
					else
					{
						Utilities.TotalLearners--;
					}

					btn.InnerText = Utilities.TotalLearners.ToString();
				}
				else if (menuOption == TeacherMenuModel.Options.Calibrate)
				{
					ActivityCenterController.Instance.LaunchCalibration();
				}
			
				m_contactCount = 0;
			}
			catch (Exception ex)
			{
				Logger.Log(LoggingEventType.Error, "Caught Exception", ex, MethodInfo.GetCurrentMethod());
				ActivityCenterModel.Instance.HandleExceptionInDebug(ex);
			}
		}

		public void Show(RadialPanel panel)
		{
			// Buttons keep their order from the constructor. The Learners button shows its count
			// inside it, and the Content button becomes the panel's center.
			panel.Clear();
			TeacherMenuModel.Options option;
			foreach (RoundImageButton button in m_buttons)
			{
				panel.Children.Add(button);

				option = (TeacherMenuModel.Options)(button.Tag);
				if (option == TeacherMenuModel.Options.Learners)
				{
					button.InnerTextVisbility = System.Windows.Visibility.Visible;
					button.InnerText = Utilities.TotalLearners.ToString();
				}
				else if (option == TeacherMenuModel.Options.Content)
				{
					panel.CenterElement = button;
				}
			}
			m_volumeDial.ApplyTranslation();
			// The dial goes in at child index 3, so at least three buttons must already be in the
			// panel.
			panel.Children.Insert(3, m_volumeDial);

			try
			{
                // If reading the contacts fails, the count falls back to 0, so the credits check
                // cannot pass.
                m_contactCount = TouchInputManager.GetAllTouchContacts().Count;
			}
			catch
			{
				m_contactCount = 0;
			}

		}

		/// <summary>
		/// Only the Settings icon changes with display mode. Other buttons keep their images.
		/// </summary>
		private void OnDisplayModeChanged(object sender, DataEventArgs<TableManager.DisplayType> e)
		{
			m_model.RebuildMenuOptions();
			TeacherMenuModel.Options option;
			foreach (RoundImageButton button in m_buttons)
			{
				option = (TeacherMenuModel.Options)(button.Tag);

				if (option == TeacherMenuModel.Options.Settings)
				{
					button.Source = new BitmapImage((m_model.GetMenuItem(option)).Icon);
				}
			}
		}

		/// <summary>
		/// Every button label and the dial text are fetched again from the rebuilt model.
		/// </summary>
		private void OnLocaleChanged(object sender, DataEventArgs<string> e)
		{
			m_model.RebuildMenuOptions();
			foreach (RoundImageButton button in m_buttons)
			{
				button.Text = (m_model.GetMenuItem((TeacherMenuModel.Options)button.Tag)).Text;
			}

			m_volumeDial.Text = (m_model.GetMenuItem(TeacherMenuModel.Options.Volume)).Text;
		}
	}
}
