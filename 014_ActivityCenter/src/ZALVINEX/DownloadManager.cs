using System;
using System.Collections.Generic;
using System.Linq;
using ActivityCenter.ZALVINEX.UI;

namespace ActivityCenter.ZALVINEX
{
    /// <summary>
    /// Handles downloads and queues
    /// </summary>
    public class DownloadManager : IDisposable
    {        
        /// <summary>
        /// Lazy singleton without locking, so the first Instance access must happen on one thread,
        /// normally the UI thread.
        /// </summary>
        static DownloadManager m_Instance;

        Dictionary<string, ActivityDownload> m_ActiveDownloads;
        Queue<ActivityDownload> m_Queued;

        /// <summary>
        /// One download runs at a time, and every other download waits in m_Queued.
        /// </summary>
        const int kMaxConcurrentDownloads = 1;

        /// <summary>
        /// Max Simultaneous Downloads
        /// </summary>
        public int MaxConcurrentDownloads
        {
            get
            {
                return kMaxConcurrentDownloads;
            }
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static DownloadManager Instance
        {
            get
            {
                if (m_Instance == null)
                    CreateInstance();

                return m_Instance;
            }

            private set
            {
                m_Instance = value;
            }
        }

        static void CreateInstance()
        {
            m_Instance = new DownloadManager();
        }

        DownloadManager() 
        {
            m_ActiveDownloads = new Dictionary<string, ActivityDownload>();
            m_Queued = new Queue<ActivityDownload>();
        }

        /// <summary>
        /// Disposable Pattern
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Closes all downloads and clears the Queue
        /// </summary>
        public void Clear()
        {
            // Both active and queued downloads are closed before the collections are emptied, so
            // none is left open.
            foreach (ActivityDownload download in m_ActiveDownloads.Values)
            {
                download.Close();
            }
            m_ActiveDownloads.Clear();
            
            foreach(ActivityDownload download in m_Queued)
            {
                download.Close();
            }
            m_Queued.Clear();
        }
        /// <summary>
        /// Finds out if there is already a download with the same URL
        /// </summary>
        /// <param name="url">URL to check</param>
        /// <param name="existingHandler">The handler in case there is one</param>
        /// <param name="isQueued">Whether it was found in a queue or in the active ones</param>
        /// <returns>True if found</returns>
        public bool TryFind(string url, out ActivityDownload existingHandler, out bool isQueued)
        {
            // When the URL is missing, TryGetValue leaves existingHandler null, which starts the
            // search of the queue.
            bool found = m_ActiveDownloads.TryGetValue(url, out existingHandler);
            isQueued = false;
            if (existingHandler == null)
            {
                //didn't find an active one so check the queued value
                foreach (ActivityDownload download in m_Queued)
                {
                    // The queue search uses ordinal string equality, the same rule as the
                    // dictionary's default comparer.
                    if (download.URL.Equals(url))
                    {
                        existingHandler = download;
                        found = true;
                        isQueued = true;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Adds a new downlaod to the active list
        /// </summary>
        /// <param name="url">The URL</param>
        /// <param name="m_CurrentDownload">The handler object</param>
        public void AddDownload(string url, ActivityDownload m_CurrentDownload)
        {
            // Dictionary.Add throws if the URL is already active, so callers check TryFind first.
            m_ActiveDownloads.Add(url, m_CurrentDownload);
        }

        /// <summary>
        /// Removes download from the Active list.  
        /// </summary>
        /// <param name="url">The URL key</param>
        public void RemoveDownload(string url, ActivityDownload queued)
        {
            // An active download is found by URL. Only when none is active is the queued object
            // searched for, by equality.
            bool removed = m_ActiveDownloads.Remove(url);
            if (!removed)
            {
                if (m_Queued.Contains(queued))
                {
                    //we're removing a queued download, so need to recreate the queue
                    Queue<ActivityDownload> queue = new Queue<ActivityDownload>();
                    // The queue is rebuilt in order, leaving out every entry equal to the one
                    // given. ElementAt walks the queue each time, so this loop is quadratic, which
                    // is acceptable for short queues.
                    for (int i = 0; i < m_Queued.Count; i++ )
                    {
                        if (!queued.Equals(m_Queued.ElementAt(i)))
                            queue.Enqueue(m_Queued.ElementAt(i));
                    }
                    m_Queued.Clear();
                    m_Queued = queue;
                }
            }
        }

        /// <summary>
        /// Adds a download to the queued list
        /// </summary>
        /// <param name="queued">The ActivityDownload to queue</param>
        public void AddQueued(ActivityDownload queued)
        {
            m_Queued.Enqueue(queued);
        }

        /// <summary>
        /// if there are effectively no downloads, we can add one
        /// </summary>
        public bool CanAddDownload
        {
            get
            {
                int dlCount = 0;
                foreach (ActivityDownload download in m_ActiveDownloads.Values)
                {
                    //check for one download in progress
                    if (download.IsDownloading)
                        dlCount++;
                }
                // Only downloads whose IsDownloading is true count, so finished downloads still in
                // the dictionary do not block new ones.
                return dlCount < kMaxConcurrentDownloads;
            }
        }

        /// <summary>
        /// Which spot in line the handler is in
        /// </summary>
        /// <param name="queued">The download that needs a place in line</param>
        /// <returns></returns>
        public int PlaceInQueue(ActivityDownload queued)
        {
            int index = m_Queued.ToList().IndexOf(queued);

            // Positions are 1-based. A download that is not queued gives 0, because IndexOf
            // returns -1.
            return index + 1;
        }

        /// <summary>
        /// if the queue has something to go, dequeue it, set its state, go it, add to active
        /// </summary>
        public void DequeueNext()
        {
            if (m_Queued.Count > 0)
            {
                // At most one download is started per call. Callers invoke this again when a
                // download ends.
                if (CanAddDownload) 
                {
                    //add one
                    ActivityDownload download = m_Queued.Dequeue();
                    download.Go();
                    download.Button.State = ItemState.Downloading;
                    // Add throws if this URL is already active.
                    m_ActiveDownloads.Add(download.URL, download);
                }
                //the queued list state will not have changed
                UpdateQueuePositions();                
            }
        }

        /// <summary>
        /// Loops through the Queued list and updates the UI
        /// </summary>
        void UpdateQueuePositions()
        {
            // Every download that is still waiting is marked Queued again.
            foreach (ActivityDownload download in m_Queued)
            {
                download.Button.State = ItemState.Queued;
            }
        }
    }
}
