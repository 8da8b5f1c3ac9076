/*
 * Works out which table board is attached by polling the board SDK's COM wrapper, and exposes the
 * result as a table type through a lazily created singleton. CheckTableModel retries every half
 * second until a board model is recognised, a full pass finds no unrecognised-but-unready board,
 * or a timeout runs out. The timeout is 90 seconds unless a registry value overrides it.
 * HardwareConfiguration reads Is442iTable when it picks presets, so the table type should be
 * settled, by CheckTableModel or SetTableType, before that class is first used.
 */
using System;
using SBSDKComWrapperLib;
using Microsoft.Win32;

namespace Table_Service.Model
{
    public sealed class SBSDKHelper
    {
        static volatile SBSDKHelper m_Instance;
        static private object        m_SyncRoot = new Object();

        /// <summary>
        /// Board model numbers as returned by SBSDKGetBoardModelNumber; two different numbers both
        /// mean a 442i.
        /// </summary>
        private const int SB_MODEL_TABLE_230I = 68;
        private const int SB_MODEL_TABLE_442I = 169;
        private const int SB_MODEL_TABLE_442I_SYSTEM = 170;

        public enum TableType
        {
            None,
            Table230i,
            Table442i
        };

        /// <summary>
        /// Measured in seconds and compared against TickCount divided by 1000.
        /// </summary>
        private const int SBSDK_TIMEOUT = 90;

        /// <summary>
        /// Stays None until CheckTableModel or SetTableType changes it.
        /// </summary>
        private TableType m_tableType = TableType.None;

        private SBSDKComWrapperLib.ISBSDKBaseClass2_4_Private sbsdkPrivate = null;

        //****************************************************************************
        // SBSDK public helper methods
        //****************************************************************************

        private ISBSDKBaseClass2_4 m_sbsdk = null;

        

        public bool Is442iTable
        {
            get
            {
                return (m_tableType == TableType.Table442i);
            }
        }

        /// <summary>
        /// A detected 442i always gives false. Only when the type is None does it fall back to
        /// HardwareConfiguration, requiring both the PC prefix check and the camera value check to
        /// match.
        /// </summary>
        public bool Is230iTable
        {
            get
            {
                return (m_tableType == TableType.Table230i || (m_tableType == TableType.None && HardwareConfiguration.Is230iPCModel() && HardwareConfiguration.IsPointGreyCamera()));
            }
        }

        /// <summary>
        /// Sets the type without querying any board, replacing whatever was detected.
        /// </summary>
        public void SetTableType(TableType tableModel)
        {
            m_tableType = tableModel;
        }

        //****************************************************************************
        // Ctor of this singleton class.
        //****************************************************************************
        private SBSDKHelper()
        {
        }
        
        //****************************************************************************
        // Lazily instantiate an instance. 
        //****************************************************************************
        public static SBSDKHelper Instance
        {
            get 
            {
                if (m_Instance == null) 
                {
                    lock (m_SyncRoot) 
                    {
                        if (m_Instance == null) 
                        {
                            m_Instance = new SBSDKHelper();
                        }
                    }
                }
               
                return m_Instance;
            }
        }

        //****************************************************************************
        // Detect the table model by querying the connected boards.
        //****************************************************************************
        public void CheckTableModel()
        {
            LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", "Checking Table Model...");
            // waiting until either all the boards are found or timeout
            int sTime = System.Environment.TickCount / 1000;
            // Whole seconds are compared, so the wait can be almost a second shorter than the
            // timeout. For example, starting at 1.9 s gives sTime 1, and with a timeout of 90 the
            // loop ends when TickCount reaches 91 s, after 89.1 s.
            int timeout = SBSDK_TIMEOUT;
            object regValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\SMART Technologies\\SMART Table", "BoardQueryTimeoutOverride", null);
            // A registry DWORD replaces the default; a value of any other type is ignored.
            if (regValue != null && regValue is Int32)
            {
                timeout = (int)regValue;
            }
            while ((System.Environment.TickCount / 1000 - sTime) < timeout)
            {
                try
                {
                    // try to load SBSDK
                    m_sbsdk = new SBSDKComWrapperLib.SBSDKBaseClass2_4Class();
                    // Only a result above zero continues this pass. Otherwise the loop sleeps and
                    // tries again with a newly created COM object.
                    if (m_sbsdk != null && m_sbsdk.SBSDKGetCurrentBoard() > 0)
                    {
                        // The private interface comes from casting the same COM object, and it is
                        // unlocked before the model-number reads below.
                        sbsdkPrivate = (ISBSDKBaseClass2_4_Private)m_sbsdk;
                        sbsdkPrivate.UnlockAPI("<SBSDK-UNLOCK-KEY>");

                        // get the number of boards available and need to be queried
                        int nQueryBoards = m_sbsdk.SBSDKGetBoardCount();
                        if (nQueryBoards > 2)
                        {
                            LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", nQueryBoards + " boards were found.");
                        }

                        byte boardModel = 0;

                        SBSDKComWrapperLib._SBCSDK_BOARD_STATUS status;

                        // Set when a board reports model 0 or no response, or when a 442i board
                        // has a non-zero status. It makes the whole pass retry instead of settling
                        // on None.
                        bool zeroModelNumberFound = false;
                        for (int count = 0; count < nQueryBoards; count++)
                        {
                            sbsdkPrivate.SBSDKGetBoardModelNumber(count, ref boardModel);
                            status = m_sbsdk.SBSDKGetBoardStatus(count);

                            LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", "Board #" + count + " model number: 0x" + boardModel.ToString("X") + " (status: " + status.ToString() + ")");

                            // A 442i board counts only with status 0. For example, model 169 with
                            // a non-zero status is treated as not ready, and the scan moves on to
                            // the next board.
                            if ((boardModel == SB_MODEL_TABLE_442I) ||
                                (boardModel == SB_MODEL_TABLE_442I_SYSTEM))
                            {
                                if (status != 0)
                                {
                                    zeroModelNumberFound = true;
                                    continue;
                                }
                                // it's a 442i table
                                m_tableType = TableType.Table442i;
                                LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", "Table type is 442i");
                                return;

                            }
                            else if (boardModel == SB_MODEL_TABLE_230I)
                            {
                                // it's a 230i table
                                m_tableType = TableType.Table230i;
                                // Unlike the 442i case, the status is not checked here. The first
                                // recognised board in index order decides the type.
                                LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", "Table type is 230i");
                                return;
                            }
                            else if(boardModel == 0 || status == SBSDKComWrapperLib._SBCSDK_BOARD_STATUS.SB_BOARD_MODEL_NO_RESPONSE)
                            {
                                zeroModelNumberFound = true;
                            }
                        }
                        // if we get here we either didn't find the model number or it wasn't one we recognised
                        if (zeroModelNumberFound)
                        {
                            LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", "Encountered board model number 0x0. Trying again...");
                        }
                        else
                        {
                            // Reached when every board gave a non-zero model that is neither type,
                            // or when there were no boards. None is then final, with no retry.
                            m_tableType = TableType.None;
                            LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", "SMART Board 230i or 442i not detected. Table type is None");
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    // SBSDK is not properly installed. 230i and 442i hardwares do not work w/o SBSDK
                    LogModel.Instance.Entry("SBSDKModel", "InitializeSBSDK", "Error. SBSDK error.");
                }

                // Reached after an exception, a current board of zero or less, or a pass that was
                // marked for retry.
                System.Threading.Thread.Sleep(500);
            }


            // Reached only when the timeout ran out, since every conclusive result returns from
            // inside the loop.
            LogModel.Instance.Entry("SBSDKHelper", "InitializeSBSDK", "SBSDK is not connected");

            // m_sbsdk keeps the last object that was created, so it is null here only if creation
            // never succeeded.
            if (m_sbsdk == null)
            {
                LogModel.Instance.Entry("SBSDKModel", "InitializeSBSDK", "Error - SBSDK is null");
            }

            // couldn't find the SBSDK module or a board
            m_tableType = TableType.None;
        }
    }
}
