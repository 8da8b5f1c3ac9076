/*
 * Downloads thumbnail images one at a time through a lazily created shared instance. AddRequest
 * sets up a DownloadHandler with delay and timeout settings from Registry, writing into the system
 * temp directory, and adds it to a pending list. StartNextDownload moves the front entry into
 * m_Active and starts it. When that download finishes or fails, its progress callback clears
 * m_Active and starts the next. PutInFront and Remove only touch pending entries, never the active
 * download.
 */
using mivaVel.Web;
using System.Collections.Generic;
using System.Linq;                          // for Linq expressions
using mivaVel.Table.Utilities;  // for Registry
using System.IO;                            // for File IO Module

namespace ActivityCenter.ZALVINEX
{
    /// <summary>
    /// Provides for download of thumbnail images.
    /// </summary>
    class ThumbnailDownloader
    {
        ////////////////////////////////////////////////////////////////
        //////////////// data and types ////////////////////////////////
        ////////////////////////////////////////////////////////////////
        #region -----------public data and types----------

        public delegate void DownloadFinishedHandler(string location);

        #endregion

        #region -----------private data and types----------

        private const int MaxItems = 65;       // See data dictionary - simultaneous images.

        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static ThumbnailDownloader theInstance;
        /// <summary>
        /// Pending downloads. Index 0 starts next.
        /// </summary>
        private List<DownloadHandler> m_Queue;
        /// <summary>
        /// The running download, or null when idle. It has already been taken off m_Queue.
        /// </summary>
        private DownloadHandler m_Active;

        #endregion

        ////////////////////////////////////////////////////////////////
        //////////////// properites ////////////////////////////////////
        ////////////////////////////////////////////////////////////////
        #region -----------public properties----------

        public static ThumbnailDownloader Instance
        {
            get
            {
                if (ThumbnailDownloader.theInstance == null)
                {
                    ThumbnailDownloader.theInstance = new ThumbnailDownloader();
                }
                return ThumbnailDownloader.theInstance;
            }

        }

        #endregion

        #region -----------private properties----------

        private bool IsEmpty
        {
            get
            {
                // Counts pending entries only, so this can be true while a download is still
                // running.
                return m_Queue.Count == 0;
            }
        }

        private bool IsFull
        {
            get
            {
                // True only when the pending count is exactly MaxItems.
                return m_Queue.Count == ThumbnailDownloader.MaxItems;
            }
        }

        #endregion

        ////////////////////////////////////////////////////////////////
        //////////////// Constructors //////////////////////////////////
        ////////////////////////////////////////////////////////////////
        #region -----------constructors----------

        private ThumbnailDownloader()
        {
            m_Queue = new List<DownloadHandler>();
            m_Active = null;
        }
        #endregion        

        ////////////////////////////////////////////////////////////////
        //////////////// events ////////////////////////////////////////
        ////////////////////////////////////////////////////////////////
        #region -----------public events----------

        #endregion

        #region -----------private events----------


        #endregion

        ////////////////////////////////////////////////////////////////
        //////////////// methods ///////////////////////////////////////
        ////////////////////////////////////////////////////////////////
        #region -----------public methods----------

        public void AddRequest(string url, DownloadFinishedHandler handler)
        {
            DownloadHandler downloader = new DownloadHandler();
            downloader.MaxDownloadDelay = Registry.Download.MaxThumbnailDelay;
            downloader.CancelTimeout = Registry.Download.CancelTimeout;
            downloader.URL = url;
            downloader.TargetPath = Path.GetTempPath();

            // The callback is attached before the downloader is queued, so every state change of
            // this download reaches it.
            downloader.ProgressUpdated += (o, e) =>
            {
                DownloadHandler owner = o as DownloadHandler;

                // Only on success does the caller's handler get the output file name. m_Active
                // must be cleared before StartNextDownload, or its idle check would block the next
                // download.
                if (e.IsFinished)
                {
                    handler(owner.OutputFilename);      // take a realized image

                    owner.Close();
                    m_Active = null;
                    StartNextDownload();
                }
                else
                {
                    // On error the same cleanup runs, but the caller's handler is never called.
                    if (e.IsError)
                    {
                        owner.Close();
                        m_Active = null;
                        StartNextDownload();
                    }
                }
            };

            m_Queue.Add(downloader);
            // Starts at once only when this is the sole pending entry. If another download is
            // still active, StartNextDownload does nothing, and that download's finish callback
            // will start this one.
            if (m_Queue.Count == 1)
            {
                StartNextDownload();
            }
        }

        /// <summary>
        /// Puts the URL in front of the queue.
        /// </summary>
        /// <param name="url"></param>
        public void PutInFront(string url)
        {
            // Searches pending entries only, so a URL that is already downloading is not moved.
            DownloadHandler handler = Find( url );
            if(handler != null)
            {
                m_Queue.Remove(handler);
                // Moving the entry to index 0 makes it the next to start. It does not interrupt
                // m_Active.
                m_Queue.Insert(0, handler);
            }
        }

        #endregion

        #region -----------private methods----------

        private void StartNextDownload()
        {
            // start the next download

            if (m_Active == null && !IsEmpty)       // only one download at any one time
            {
                m_Active = m_Queue.First();
                m_Queue.Remove(m_Queue.First());
                // Go starts the transfer. Its progress callback later calls StartNextDownload
                // again, which keeps the chain going.
                m_Active.Go();
            }
        }

        private DownloadHandler Find(string url)
        {
            // List.Find returns the first entry with an equal URL, or null if none matches.
            return m_Queue.Find(o => o.URL == url);
        }

        public void Remove(string url)
        {
            DownloadHandler remove = Find( url );
            if(remove != null)
            {
                // Removes only the first matching pending entry. Duplicates of the same URL need
                // one call each.
                m_Queue.Remove( remove );
            }
        }

        #endregion

    }
}
