// Stand-in for the PeerMedia media engine's managed wrapper (a renderer, device and network server
// that cannot be had here): its enums and constants. The engine's own values are unknown; "no error"
// is 0 and errors are negative, as the program's checks (< 0, != 0) expect. Where the program
// compares two groups with each other, they share values: the feature ids (NSSFeature wire values
// 1 = desktop, 2 = cam), the feature states the PBC delegate receives (PM.OBJECT_STATUS_* and
// PbcFeatureSessionState), and a joiner's FeatureStatus (NssFeatureStatus and NSS_MIRRORINGSTATUS).
// PM and ERROR are used as plain ints, so they are constants; the rest are used through casts.
namespace PeerMedia
{
    public static class PM
    {
        public const int PLAYER_NOERROR = 0;
        public const int OBJECT_STATUS_RUNNING = 1;
        public const int OBJECT_STATUS_STOPPED = 2;
        public const int OBJECT_STATUS_SUSPEND = 3;
    }

    public static class ERROR
    {
        public const int RET_SUCCESS = 0;
        public const int ERROR_UNINIT = -1;
        public const int ERROR_INVALID_REQUEST = -2;
        public const int ERROR_INVALID_JOINERS = -3;
        public const int ERROR_FIRST_AUTH = -4;
    }

    public enum PMPlayerError
    {
        ERR_NOERROR = 0,
        PMPE_NO_ERROR = 0,
        ERR_PMPLAYER_CONNECT_HAS_BEGIN = -1,
        ERR_PMPLAYER_NULL_INPUT_VALUE = -2,
        // Answered by Connect: no peer can be reached here.
        ERR_PMPLAYER_CONNECT_FAILED = -3,
    }

    public enum PbcFeatureSessionState
    {
        PM_FEATURE_RUNNING = PM.OBJECT_STATUS_RUNNING,
        PM_FEATURE_STOPPED = PM.OBJECT_STATUS_STOPPED,
        PM_FEATURE_SUSPEND = PM.OBJECT_STATUS_SUSPEND,
    }

    public enum NssFeatureStatus
    {
        FEATURE_ST_CONNECTED = 0,
        FEATURE_ST_RUNNING = 1,
        FEATURE_ST_SUSPEND = 2,
    }

    public enum NSS_MIRRORINGSTATUS
    {
        MIRRORINGSTATUS_IDLE = NssFeatureStatus.FEATURE_ST_CONNECTED,
        MIRRORINGSTATUS_PLAY = NssFeatureStatus.FEATURE_ST_RUNNING,
        MIRRORINGSTATUS_PAUSE = NssFeatureStatus.FEATURE_ST_SUSPEND,
    }

    public enum FeatureDefinition
    {
        FEATURE_NULL = 0,
        FEATURE_DESKTOP = 1,
        FEATURE_CAM = 2,
    }

    public enum ConferenceFeatureID
    {
        PM_Conf_Desktop = FeatureDefinition.FEATURE_DESKTOP,
        PM_Conf_VideoCapture = FeatureDefinition.FEATURE_CAM,
    }

    public enum INDICATOR
    {
        PM_NSEXECSUCCESS = 0,
        PM_TIMEOUT = -1,
        PM_TVUNSUPPORT = -2,
        PM_NSREMOTENOTFOUND = -3,
        PM_LAYOUTNOTSET = -4,
        PM_PBC_ERROR_JOINER_NOT_FOUND = -5,
        PM_PBC_ERROR_FEATURE_NOT_FOUND = -6,
        VCSEL_VIDEO_1080P_INDEX = 3,
        // Bits of the "Requirement" of a start-feature command.
        VIDEO_ATTACH_REQ = 0x100,
        PM_PBC_SET_EMBEDDED = 0x1000,
    }

    public enum NSS_ERRORCODE
    {
        NSS_OK = 0,
        NSS_GENERAL_ERROR = -1,
        NSS_HOST_JOINER_NOT_FOUND = -2,
        NSS_HOST_JOINER_NO_RESOURCE = -3,
        NSS_HOST_JOINER_OCCUPIED_DISPLAY = -4,
        NSS_HOST_JOINER_OFFER_JOB_STILL_RUNNING = -5,
    }

    public enum NSS_ConferenceControlMode
    {
        NSS_CONFERENCE_CTRLMODE_NORMALMIRROR = 0,
        NSS_CONFERENCE_CTRLMODE_RESTRICTED = 1,
    }

    // DisplayMode 0 is the "default mode" the program asks for, which is the automatic one.
    public enum NSS_DisplayMode
    {
        NSS_DISPLAY_MODE_AUTO = 0,
    }

    public enum PM_PBC_FormatMode
    {
        PBC_LAYOUT_FULL = 1,
        PBC_LAYOUT_EMBEDDED = 2,
    }

    public enum PMConferenceHostNotifyMessage
    {
        PM_PBC_NTFY_JoinerNew = 1,
        PM_PBC_NTFY_JoinerExit = 2,
        PM_PBC_NTFY_JoinerRoleInfo = 3,
    }

    public enum PMJoinerRoleId
    {
        PM_JOINER_ID_NORMAL = 0,
        PM_JOINER_ID_CONFERENCE = 1,
    }

    public enum PM_PBC_EventStream
    {
        PM_PBC_STS_READ_FINISH = 1,
        PM_PBC_STS_HOST_DISCONNECTED,
        PM_PBC_STS_FILE_OPEN_ERROR,
        PM_PBC_STS_WRITE_ERROR,
        PM_PBC_STS_READ_ERROR,
        PM_PBC_STS_FILE_SIZE_ERROR,
        PM_PBC_STS_FILE_OTHER_ERROR,
        PM_PBC_STS_FILE_HEADER_ERROR,
    }

    public enum PMStream_AttributeSet
    {
        kPMStream_VideoDimension = 1,
    }

    public enum PMDomainStatus
    {
        Login = 1,
        Logout,
        LoginFail,
        Timeout,
    }

    public enum BelongingsScanStatus
    {
        Start = 1,
        Progress,
        Stop,
        ProbeDomainStart,
        ProbeDomainInprogress,
        ProbeDomainStop,
    }

    public enum BelongingsState
    {
        Discovered = 1,
        RecordUpdate,
        BS_HoldingDiscovered,
    }

    // Only unboxed from the scan report; no value is named by the program.
    public enum DiscoveryWay
    {
    }
}
