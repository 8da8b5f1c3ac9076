/*
 * Acts as a download handler tied to one DownloadPanel and forwards each progress update to that
 * panel. When a download finishes or fails, it is removed from DownloadManager and the next queued
 * download is dequeued.
 */
using System;
using mivaVel.Web;
using mivaVel.Resources;
using ActivityCenter.ZALVINEX.UI;
using ActivityCenter.DialogDomain;
using mivaVel.Input;
using mivaVel.Table.Utilities;
using Microsoft.Win32;
using System.Data.SqlServerCe;
using mivaVel;
using Converters;

namespace ActivityCenter.ZALVINEX
{
    public class ActivityDownload : DownloadHandler
    {
        private DownloadPanel m_Button;

        public DownloadPanel Button { get { return m_Button; } }

        public ActivityDownload()
        {
            ProgressUpdated += new EventHandler<ProgressEventArgs>(CurrentDownload_ProgressUpdated);
        }

        public void CurrentDownload_ProgressUpdated(Object o, ProgressEventArgs args)
        {
            if (args.IsFinished || args.IsError)
            {
                DownloadManager.Instance.RemoveDownload(URL, this);
                DownloadManager.Instance.DequeueNext();
            }
            // m_Button stays null until SyncButton is called, so the panel must be attached before
            // any progress arrives.
            m_Button.ProgressUpdate(args);
        }

        public void SyncButton(DownloadPanel button)
        {
            m_Button = button;
        }
    }
}
