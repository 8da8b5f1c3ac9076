// Stand-in for SBSDKComWrapperLib, the touch-board SDK's COM wrapper (a device): no board answers, no contact comes, no event is raised.
namespace SBSDKComWrapperLib
{
    public enum _SBCSDK_BOARD_STATUS
    {
        SB_BOARD_MODEL_NO_RESPONSE = 1
    }

    public enum _SBCSDK_CONTACT_STATE
    {
        _SBCSDK_CONTACT_STATE_NONE = 0,
        _SBCSDK_CONTACT_STATE_EXTEND = 1
    }

    public enum _SBCSDK_MOUSE_EVENT_FLAG
    {
        MOUSE_TRANSMIT_RADIUS_FROM_TIP = 1
    }

    public enum _SBCSDK_BUBBLE_NOTIFICATION_TYPE
    {
        SB_NOTIFICATION_CRITICAL_OVERHEAT = 1,
        SB_NOTIFICATION_HIGH_TEMPERATURE,
        SB_NOTIFICATION_CALIBRATION,
        SB_NOTIFICATION_CAMERA_MALFUNCTION,
        SB_NOTIFICATION_FAN_MALFUNCTION
    }

    /// <summary>Raised when contact data is ready; numContacts is read with SBSDKGetContactData(0..numContacts-1).</summary>
    public delegate void _ISBSDKBaseClass2_4Events_OnMultiPointContactEventHandler(int numContacts);

    /// <summary>Raised when a board reports a notification (overheat, calibration, camera or fan fault) at a position.</summary>
    public delegate void _ISBSDKBaseClass2_4PrivateEvents_OnBubbleNotificationEventHandler(int iBoardNumber, _SBCSDK_BUBBLE_NOTIFICATION_TYPE iNotification, int lXPos, int lYPos);

    public interface ISBSDKBaseClass2_2
    {
        /// <summary>Attaches the SDK to a window; SDK data messages are posted to hwndProcessData.</summary>
        void SBSDKAttachWithMsgWnd(int hwnd, bool sendXmlAnnotations, int hwndProcessData);

        void SBSDKSetSendMouseEvents(int hwnd, _SBCSDK_MOUSE_EVENT_FLAG flags, int boardNumber);
    }

    public interface ISBSDKBaseClass2_4 : ISBSDKBaseClass2_2
    {
        /// <summary>Handles the data message the SDK posted to the attached window, raising the SDK's events.</summary>
        void SBSDKProcessData();

        void SBSDKGetContactData(int index, ref int pnStatus, ref _SBCSDK_CONTACT_STATE peState, ref int pnDeviceId, ref int pnId,
                                 ref float x, ref float y, ref float pnVelocityX, ref float pnVelocityY,
                                 ref float pnAxisAlignedSizeCX, ref float pnAxisAlignedSizeCY, ref float pnAngle,
                                 ref float pnIntensity, ref float pnSizeCX, ref float pnSizeCY);

        bool SBSDKIsConnected();

        bool SBSDKIsABoardConnected();

        int SBSDKGetBoardCount();

        int SBSDKGetCurrentBoard();

        _SBCSDK_BOARD_STATUS SBSDKGetBoardStatus(int boardNumber);
    }

    /// <summary>The SDK's private interface; its calls answer only once UnlockAPI has accepted the SDK's key.</summary>
    public interface ISBSDKBaseClass2_4_Private
    {
        void UnlockAPI(string key);

        void SBSDKGetBoardModelNumber(int boardNumber, ref byte model);
    }

    public interface _ISBSDKBaseClass2_4Events_Event
    {
        event _ISBSDKBaseClass2_4Events_OnMultiPointContactEventHandler OnMultiPointContact;
    }

    public interface _ISBSDKBaseClass2_4PrivateEvents_Event
    {
        event _ISBSDKBaseClass2_4PrivateEvents_OnBubbleNotificationEventHandler OnBubbleNotification;
    }

    /// <summary>The SDK object: attaches to a window, finds no board and sees no contact.</summary>
    public class SBSDKBaseClass2_2Class : ISBSDKBaseClass2_2
    {
        /// <summary>No board will send data, so no message is ever posted to the window.</summary>
        public void SBSDKAttachWithMsgWnd(int hwnd, bool sendXmlAnnotations, int hwndProcessData)
        {
        }

        /// <summary>No board sends touches, so there are no mouse events to send or hold back.</summary>
        public void SBSDKSetSendMouseEvents(int hwnd, _SBCSDK_MOUSE_EVENT_FLAG flags, int boardNumber)
        {
        }
    }

    public class SBSDKBaseClass2_4Class : SBSDKBaseClass2_2Class, ISBSDKBaseClass2_4, ISBSDKBaseClass2_4_Private,
                                          _ISBSDKBaseClass2_4Events_Event, _ISBSDKBaseClass2_4PrivateEvents_Event
    {
        public event _ISBSDKBaseClass2_4Events_OnMultiPointContactEventHandler OnMultiPointContact;

        public event _ISBSDKBaseClass2_4PrivateEvents_OnBubbleNotificationEventHandler OnBubbleNotification;

        /// <summary>No board sends data, so there is nothing to process and no event to raise.</summary>
        public void SBSDKProcessData()
        {
        }

        /// <summary>There are no contacts: every reading is empty.</summary>
        public void SBSDKGetContactData(int index, ref int pnStatus, ref _SBCSDK_CONTACT_STATE peState, ref int pnDeviceId, ref int pnId,
                                        ref float x, ref float y, ref float pnVelocityX, ref float pnVelocityY,
                                        ref float pnAxisAlignedSizeCX, ref float pnAxisAlignedSizeCY, ref float pnAngle,
                                        ref float pnIntensity, ref float pnSizeCX, ref float pnSizeCY)
        {
            pnStatus = pnDeviceId = pnId = 0;
            peState = _SBCSDK_CONTACT_STATE._SBCSDK_CONTACT_STATE_NONE;
            x = y = pnVelocityX = pnVelocityY = pnAxisAlignedSizeCX = pnAxisAlignedSizeCY = pnAngle = pnIntensity = pnSizeCX = pnSizeCY = 0;
        }

        /// <summary>No SDK service runs here.</summary>
        public bool SBSDKIsConnected()
        {
            return false;
        }

        public bool SBSDKIsABoardConnected()
        {
            return SBSDKGetBoardCount() > 0;
        }

        public int SBSDKGetBoardCount()
        {
            return 0;
        }

        public int SBSDKGetCurrentBoard()
        {
            return 0;
        }

        public _SBCSDK_BOARD_STATUS SBSDKGetBoardStatus(int boardNumber)
        {
            return _SBCSDK_BOARD_STATUS.SB_BOARD_MODEL_NO_RESPONSE;
        }

        /// <summary>The SDK's own key check. No key unlocks this stand-in, so the private calls stay locked.</summary>
        public void UnlockAPI(string key)
        {
        }

        /// <summary>Locked (and with no board answering) the model number is 0.</summary>
        public void SBSDKGetBoardModelNumber(int boardNumber, ref byte model)
        {
            model = 0;
        }
    }
}
