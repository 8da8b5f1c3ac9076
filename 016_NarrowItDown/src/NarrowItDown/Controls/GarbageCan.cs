/*
 * Touch button that shows a trash can in one of four states, each drawn with its own brush;
 * setting state swaps the background to match. A click moves the can to ClosedConfirmed and raises
 * CanClosed when the can is OpenEnabled, or when it is ClosedEnabled while AllowEmptyDiscard is
 * on. Every click, accepted or not, records a milestone with the state before the click (and the
 * new state when it changes) and passes it to the test manager.
 */
using System;
using mivaVel.Controls;
using NarrowItDown.Resources;
using mivaVel.Extensions;
using System.Windows.Media;
using mivaVel.Testing;
using mivaVel.Table;

namespace NarrowItDown.Controls
{
    public class GarbageCan : SimpleTouchButton
    {
        public enum State 
        { 
            ClosedEnabled=0, OpenEnabled, OpenDisabled, ClosedConfirmed, count 
        }
        
        private State m_state;

        public delegate void CanClosedHandler(object sender);
        public event CanClosedHandler CanClosed;

        private Brush[] m_brushes;

        public GarbageCan()
        {
            m_brushes = new Brush[(int)State.count];
            m_brushes[(int)State.ClosedEnabled] = ImageLibrary.TrashCan.ClosedEnabled.BrushFromBitmap();
            m_brushes[(int)State.OpenEnabled] = ImageLibrary.TrashCan.OpenEnabled.BrushFromBitmap();
            m_brushes[(int)State.OpenDisabled] = ImageLibrary.TrashCan.OpenDisabled2.BrushFromBitmap();
            m_brushes[(int)State.ClosedConfirmed] = ImageLibrary.TrashCan.ClosedConfirmed.BrushFromBitmap();

            state = State.ClosedEnabled;
            Click += new ClickHandler(GarbageCan_Click);
        }

        private void GarbageCan_Click( object sender, EventArgs e ) {
            Milestone garbageMilestone = new Milestone( "Garbage-Can" );
            garbageMilestone.Attach( new MilestoneProperty( "Garbage-State", state ) );
            // OpenDisabled and ClosedConfirmed ignore the click apart from the milestone that is
            // recorded.
            if ( state == State.OpenEnabled || ( state == State.ClosedEnabled && Params.sParams.AllowEmptyDiscard ) ) {
                state = State.ClosedConfirmed;
                garbageMilestone.Attach( new MilestoneProperty( "Change-State", state ) );
                if ( CanClosed != null ) {
                    garbageMilestone.Attach( new MilestoneProperty( "Can-Close", CanClosed.ToString() ) );
                    CanClosed( this );
                }
            }
            
            TableManager.TestManager.ProcessMilestone( garbageMilestone );
        }

        /// <summary>
        /// The setter indexes m_brushes with the enum value, so every State except count needs a
        /// brush.
        /// </summary>
        public State state
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
                Background = m_brushes[(int)m_state];
            }
        }
    }
}
