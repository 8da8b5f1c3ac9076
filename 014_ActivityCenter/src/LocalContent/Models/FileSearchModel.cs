/*
 * Keeps one shared instance that walks a directory tree on a BackgroundWorker, caches every
 * FileInfo found, and answers extension and name queries from that cache. Callers are expected to
 * run Initialize, then PopulateFileList, then the content or application searches. A search
 * requested while the scan runs is queued, replayed when the worker completes, and followed by
 * OnWorkerComplete. The GetFilesFrom methods bypass the cache and list a folder tree synchronously
 * on the calling thread. Every result is a list of full paths sorted by file name, leaving out
 * names that start with a dot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Linq;

using CuttingEdge.Logging;

using mivaVel.Table.Utilities;

namespace ActivityCenter.LocalContent.Models
{
    public sealed class FileSearchModel
    {
        #region Member Variables

        /// <summary>
        /// These are compared with FileInfo.Extension, which includes the leading dot, ignoring
        /// case.
        /// </summary>
        private const string CONTENT_EXT = ".tablecontent";
        private const string APPLICATION_EXT = ".tableapplication";

        /// <summary>
        /// Filled on the worker thread and read by the query methods; the Start searches read it
        /// only when the worker is idle.
        /// </summary>
        private List<System.IO.FileInfo> m_fileCollection = new List<System.IO.FileInfo>();

        /// <summary>
        /// Searches requested during a scan, replayed in the order added; the same request queued
        /// twice runs twice.
        /// </summary>
        private List<EventHandler> m_functionQueue = new List<EventHandler>();

        private string m_path = String.Empty;
        private readonly BackgroundWorker m_backgroundWorker = new BackgroundWorker();

        private static volatile FileSearchModel m_Instance;
        private static object m_SyncRoot = new Object();

        #region Exposed Delegates

        public event EventHandler<DataEventArgs<List<string>>> OnUSBContentFileFound;
        public event EventHandler<DataEventArgs<List<string>>> OnUSBApplicationFileFound;
        public event EventHandler OnWorkerComplete;

        #endregion

        #endregion

        #region Properties

        public bool IsUSBFilesReady
        {
            get
            {
                // Reports not ready only while a scan runs with searches waiting; an idle worker,
                // or a busy one with an empty queue, counts as ready.
                if (m_backgroundWorker.IsBusy && m_functionQueue.Count > 0)
                    return false;
                else
                    return true;
            }
        }

        #endregion

        #region Constructor

        private FileSearchModel()
        {
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorkerDoWork);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerRunWorkerCompleted);
            m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorkerProgressChanged);
        }

        public static FileSearchModel Instance
        {
            get
            {
                // Double-checked locking: the volatile field lets the unlocked check see a fully
                // built instance, and the second check under the lock stops two threads from each
                // creating one.
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                            m_Instance = new FileSearchModel();
                    }
                }

                return m_Instance;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Cancels a running search and clears the found files and queued requests
        /// </summary>
        public void Initialize( )
        {
            // Only requests cancellation; the cache and queue are cleared at once either way.
            if( m_backgroundWorker.IsBusy )
                m_backgroundWorker.CancelAsync();

            m_fileCollection.Clear();
            m_functionQueue.Clear();
        }

        public void PopulateFileList( string path )
        {
            try
            {
                m_path = path;

                // A missing folder throws here and is logged by the catch below, so no scan starts
                // and no queued searches or completion handlers run.
                if( !Directory.Exists( m_path ) )
                    throw new DirectoryNotFoundException();

                // While a scan is running no second one starts. Results are appended to the cache,
                // so a later scan without Initialize lists files again.
                if( !m_backgroundWorker.IsBusy )
                    m_backgroundWorker.RunWorkerAsync();
            }
            catch( Exception e )
            {
                Logger.Log( LoggingEventType.Error, "Caught Exception", e, MethodInfo.GetCurrentMethod() );
            }    
        }

        /// <summary>
        /// Find all instances of file folder and files, recursively search its subdirectories 
        /// testing for read access. Directories lacking access will be skipped. Files are then added to
        /// ExtensionFileCollection
        /// </summary>
        /// <param name="path">The ROOT path to start the search</param>
        /// <returns>Files in all subdirectories</returns>
        private List<FileInfo> GetContentsRecursive( String path )
        {
            // Depth-first walk with an explicit stack instead of recursion; 20 is only the
            // starting capacity. The stack is last in, first out, so for subfolders A then B, B is
            // searched first.
            Stack<string> directoryStack = new Stack<string>( 20 );
            List<FileInfo> fileCollection = new List<FileInfo>();

            // Thrown for a missing root and logged by backgroundWorkerDoWork, which leaves the
            // cache unchanged.
            if( !Directory.Exists( path ) )
            {
                throw new ArgumentException();
            }

            directoryStack.Push( path );

            while( directoryStack.Count > 0 )
            {
                String cDirectory = directoryStack.Pop();

                string[] subDirectories;
                try
                {
                    subDirectories = Directory.GetDirectories( cDirectory );
                }
                catch( UnauthorizedAccessException )
                {
                    // A folder whose subfolders cannot be listed is skipped along with everything
                    // below it.
                    continue;
                }
                catch( DirectoryNotFoundException )
                {
                    continue;
                }

                string[] files = null;

                try
                {
                    files = Directory.GetFiles( cDirectory );
                }
                catch( UnauthorizedAccessException )
                {
                    // Skipping here also drops the subfolders already read, since they are pushed
                    // only after the files.
                    continue;
                }
                catch( DirectoryNotFoundException )
                {
                    continue;
                }
                catch( ArgumentException )
                {
                    continue;
                }

                foreach( string file in files )
                {
                    FileInfo fi;
                    try
                    {
                        fi = new FileInfo( file );
                        fileCollection.Add( fi );
                    }
                    catch( FileNotFoundException )
                    {
                        // If file was deleted by a separate application
                        //  or thread in the meantime
                        // then just continue.
                        continue;
                    }
                }

                // Push the subdirectories onto the stack for traversal.
                foreach( string str in subDirectories )
                    directoryStack.Push( str );
            }

            return fileCollection;
        }

        /// <summary>
        /// Actual work done in the background worker
        /// </summary>
        private void backgroundWorkerDoWork( object sender, DoWorkEventArgs unused )
        {
            try
            {
                Stopwatch sw = new Stopwatch(); sw.Start();

                // Any exception is logged and swallowed, so the worker completes without an Error
                // and queued searches still run on whatever the cache holds.
                List<FileInfo> files = GetContentsRecursive( m_path );
                m_fileCollection.AddRange( files );

                sw.Stop();
            }
            catch( Exception ex )
            {
                Logger.Log( LoggingEventType.Error, "Caught Exception", ex, MethodInfo.GetCurrentMethod() );
            }
        }

        /// <summary>
        /// user state is a List of files found
        /// </summary>
        private void backgroundWorkerProgressChanged( object sender, ProgressChangedEventArgs e )
        {
            List<string> files = ( List<string> )e.UserState;
        }

        /// <summary>
        /// Called when the background worker is done with its task
        /// </summary>
        private void backgroundWorkerRunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            try
            {
                // IsBusy is already false when RunWorkerCompleted fires, so each replayed search
                // runs at once instead of queueing itself again. A handler that throws stops the
                // rest and OnWorkerComplete, and the finally clears the queue either way.
                foreach( EventHandler item in m_functionQueue )
                    item( sender, e );

                if( OnWorkerComplete != null )
                    OnWorkerComplete( sender, e );
            }
            catch( Exception ex )
            {
                Logger.Log( LoggingEventType.Error, "Caught Exception", ex, MethodInfo.GetCurrentMethod() );
            }
            finally
            {
                m_functionQueue.Clear();
            }
        }

        #region USB Files
        /// <summary>
        /// Get a list of files with the target name from the given folder below the application root.
        /// </summary>
        public List<string> GetFilesFromApplicationRootFolder( string target, string folder )
        {
            string path = System.IO.Path.Combine( FileSystem.ApplicationRootPath, folder );
            List<string> foundFiles = GetFilesFromFolder( target, path );

            return foundFiles;
        }

        /// <summary>
        /// Get a list of files with the target name from the application root.
        /// </summary>
        public List<string> GetFilesFromApplicationRoot( string target )
        {
            string path = FileSystem.ApplicationRootPath;
            List<string> foundFiles = GetFilesFromFolder( target, path );

            return foundFiles;
        }

        public List<string> GetFilesFromContentRoot( string target )
        {
            string path = FileSystem.ContentRootPath;
            List<string> foundFiles = GetFilesFromFolder( target, path );

            return foundFiles;
        }

        public List<string> GetFilesFromContentTempRoot( string target )
        {
            string path = FileSystem.ContentTempPath;
            List<string> foundFiles = GetFilesFromFolder( target, path );

            return foundFiles;
        }

        /// <summary>
        /// Gets the full paths of files with the target name in the folder and its subfolders.
        /// </summary>
        public List<string> GetFilesFromFolder( string target, string folder )
        {
            List<FileInfo> matchCollection = GetAllFilesFromLocation( folder );
                                
            // Only the file name is compared, ignoring case under the current culture, so
            // same-named files in different subfolders are all returned.
            return ConvertFileStringList( matchCollection.Where( file => file.Name.Equals( target, StringComparison.CurrentCultureIgnoreCase ) ).OrderBy( file => file.Name ) );
        }

        private List<FileInfo> GetAllFilesFromLocation( string path )
        {
            List<FileInfo> collection = new List<FileInfo>();
            string[] files = null;

            // Unlike GetContentsRecursive, this does not skip unreadable or missing folders: the
            // exception from Directory.GetFiles reaches the caller.
            files = Directory.GetFiles( path, "*.*", SearchOption.AllDirectories );

            foreach( string file in files )
                collection.Add( new FileInfo( file ) );

            return collection;
        }
        #endregion USB Files

        #region Local Files

        public void StartContentFilesSearch( object sender, EventArgs e )
        {
            // While a scan runs the request is queued, and the event is raised later from the
            // completion handler.
            if( !m_backgroundWorker.IsBusy )
            {
                // Reads the cache, so this finds files only after a scan has filled it.
                List<string> foundFiles = QueryExtension( CONTENT_EXT );

                if( OnUSBContentFileFound != null )
                    OnUSBContentFileFound( this, new DataEventArgs<List<string>>( foundFiles ) );
            }
            else
                m_functionQueue.Add( StartContentFilesSearch );
        }

        public void StartApplicationFilesSearch( object sender, EventArgs e )
        {
            if( !m_backgroundWorker.IsBusy )
            {
                List<string> foundFiles = QueryExtension( APPLICATION_EXT );

                if( OnUSBApplicationFileFound != null )
                    OnUSBApplicationFileFound( this, new DataEventArgs<List<string>>( foundFiles ) );
            }
            else
                m_functionQueue.Add( StartApplicationFilesSearch );
        }

        /// <summary>
        /// Unlike the Start searches, this is not deferred during a scan; it returns what the cache
        /// holds at the moment of the call.
        /// </summary>
        public List<string> GetFileByName( string targetName)
        {
            List<string> foundFiles = QueryFileName( targetName );
            return foundFiles;
        }

        //Call ONLY after PopulateFilesList()
        private List<string> QueryExtension( string target )
        {
            // Both "x.tablecontent" and "Y.TableContent" match, while "x.tablecontent.bak" has
            // extension .bak and does not.
            return ConvertFileStringList( m_fileCollection.Where( file => file.Extension.Equals( target, StringComparison.CurrentCultureIgnoreCase ) ).OrderBy( file => file.Name ) );
        }

        private List<string> QueryFileName( string target )
        {
            return ConvertFileStringList( m_fileCollection.Where( file => file.Name.Equals( target, StringComparison.CurrentCultureIgnoreCase ) ).OrderBy( file => file.Name ) );
        }


        #endregion LocalFiles

        /// <summary>
        /// Returns a collection of strings from files that also pass the filter.
        /// </summary>
        private List<string> ConvertFileStringList( IEnumerable<FileInfo> iEnumerable )
        {
            List<string> list = new List<string>();

            foreach( FileInfo file in iEnumerable )
            {
                // Names starting with a dot are dropped, so ".hidden.tablecontent" is filtered out
                // even though it passed the extension test.
                if( '.' != file.Name[ 0 ] )
                    list.Add( file.FullName );
            }

            return list;
        }

        #endregion
    }
}
