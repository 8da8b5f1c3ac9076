using System;
using System.Windows;
using System.Windows.Controls;
using mivaVel.Controls;

namespace ImageReveal
{
    public partial class AnswerButtons : TouchButton
    {
        public AnswerButtons()
        {
            InitializeComponent();
        }

        private void OptionsAvailable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox currentList = (ListBox)sender;
            ListBoxItem currentItem = (ListBoxItem)currentList.SelectedItem;
            // The same selected index picks both the audio mode and its content, so the two arrays
            // must line up with the answer order A, B, C.
            int selectionIndex;

            //If user selected answer
            if(currentList.SelectedIndex >= 0)
            {
                //If has audio
                if((int)GlobalVariables.audioModes[currentList.SelectedIndex] != 0)
                {
                    //Play the audio
                    mivaVel.Table.TableManager.PlayAudio(GlobalVariables.audioModes[currentList.SelectedIndex], GlobalVariables.audioContents[currentList.SelectedIndex]);
                }

                //Get the question index
                selectionIndex = Convert.ToInt16(this.Tag.ToString());

                //If no response already drawn
                if(GlobalVariables.playerRespond[selectionIndex - 1] == 0)
                {
                    //Keep track of the response count
                    GlobalVariables.numberOfResponses++;
                }
                
                //Set the players response
                GlobalVariables.playerRespond[selectionIndex - 1] = Convert.ToInt16(currentItem.Tag.ToString());
            }

            //Refreshes the playing base when the user selects an answer, also useful to refresh the game when its just test mode not in game
            Button playingBase = (System.Windows.Controls.Button)currentList.Parent;
            // A new value every time forces the parent's bindings to refresh.
            playingBase.DataContext = GlobalVariables.endlessCounter.ToString();
            GlobalVariables.endlessCounter++;
        }
    }
}
