/*
 * Constructs a player: it sets its volume and delay values, hooks the media player's state-change
 * and error events, starts in the Stopped state and registers itself on the shared stack.
 */
using System.Collections.Generic;
using System.Threading;
using WMPLib;

namespace TTSServiceNamespace
{
    public partial class MP3Player
    {
        public MP3Player(Stack<MP3Player> parent)
        {
            MEDIA_VOLUME = 100;
            OVERLAY_DEFAULT_DELAY = 5000;
            m_parent = parent;
            m_done = new AutoResetEvent(false);

            m_player = new WindowsMediaPlayerClass();
            m_player.settings.volume = MEDIA_VOLUME;
            m_player.PlayStateChange += m_player_PlayStateChange;
            m_player.MediaError += m_player_MediaError;

            State = PlayerState.Stopped;
            // Any other code that shares the stack must lock it as well.
            lock (m_parent)
            {
                m_parent.Push(this);
            }
        }
    }
}
