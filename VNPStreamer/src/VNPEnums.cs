namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// Command ID at byte 20 of every VNPHeader. CMD_MOTION_RESET pairs a media, talk or upgrade
    /// socket with the device session; CMD_PTZ_MOVE carries the proprietary messages.
    /// </summary>
    public enum CommandID
    {
        CMD_LOGIN = 1,
        CMD_LOGOUT = 2,
        CMD_HEARTBEAT = 3,
        CMD_MOTION_RESET = 4,
        CMD_MEDIA_REQUEST = 5,
        CMD_MEDIA_CLOSE = 6,
        CMD_SEARCH_CONTROL = 7,
        CMD_DEVICE_EVENT = 8,
        CMD_PTZ = 9,
        CMD_PRESET = 10,
        CMD_AREA_ZOOM = 11,
        CMD_PTZ_MOVE = 12,
        CMD_AUTO_PAN = 13,
        CMD_SCAN = 14,
        CMD_PATTERN = 15
    }

    /// <summary>
    /// Response code at bytes 38-39 of a reply; 0 is success.
    /// </summary>
    public enum ResponseCode
    {
        NONE_ERROR = 0,
        FAILURE_AUTHENTICATION_ = 1,
        FAILURE_EXCEED_USER_ = 2,
        FAILURE_CURRENT_USER_FULL_ = 3,
        FAILURE_CMD_USER_FULL_ = 4
    }

    /// <summary>
    /// Bits of the live media request mode.
    /// </summary>
    public enum PolicyType
    {
        VNP_POLICY_VIDEO = 1,
        VNP_POLICY_AUDIO = 2
    }

    /// <summary>
    /// Media request modes other than the live PolicyType bits; the device echoes the mode in
    /// byte 1 of its reply.
    /// </summary>
    public enum MediaRequestMode
    {
        TALK = 4,
        UPGRADE = 8,
        SEARCH = 48
    }

    public enum MediaType
    {
        MEDIA_VIDEO = 1,
        MEDIA_AUDIO = 2
    }

    public enum CodecType
    {
        CODEC_INVALID = 0,
        CODEC_QUAVILOR_H264 = 1,
        CODEC_QUAVILOR_MJPEG = 2,
        CODEC_G726 = 3
    }

    /// <summary>
    /// Device event types; ALARM_IN1, DISCONNECT (relay on) and CLEAR (relay off) carry a port.
    /// </summary>
    public enum EventType
    {
        MOTION_DETECTION = 0,
        VIDEO_LOSS = 1,
        ALARM_IN1 = 2,
        TAMPERING_DETECTED = 3,
        FACE_DETECTION = 4,
        MULTIPLE_FACES = 5,
        DISCONNECT = 11,
        CLEAR = 267
    }

    /// <summary>
    /// Rule number that an intelligent-video event (type 16) carries in its port field.
    /// </summary>
    public enum IVRule
    {
    }

    /// <summary>
    /// Message IDs of VNPProprietaryMsg.
    /// </summary>
    public enum UpgradeMessage
    {
        DOWNLOAD_ACK = 1,
        CAMERA_TEMPERATURE = 2,
        FWUPGRADE_UPDATING_ISP = 3
    }

    /// <summary>
    /// The message value of VNPProprietaryMsg: a byte count, a temperature or a percentage.
    /// </summary>
    public enum FirmwareType
    {
    }

    public enum PTZCommand
    {
        UP = 1,
        DOWN = 2,
        LEFT = 3,
        RIGHT = 4,
        UP_LEFT = 5,
        UP_RIGHT = 6,
        DOWN_LEFT = 7,
        DOWN_RIGHT = 8,
        ZOOM_IN = 9,
        ZOOM_OUT = 10,
        STOP = 11,
        FOCUS_NEAR = 12,
        FOCUS_FAR = 13
    }

    public enum PresetCommand
    {
        MOVE = 1,
        ADD = 2,
        DELETE = 3,
        DELETE_ALL = 4,
        GETLIST = 5
    }

    /// <summary>
    /// MOVE_AREA asks for a rectangle of the source picture; its reply comes as MOVE_POSITION.
    /// </summary>
    public enum AreazoomCommand
    {
        GET_POSITION = 1,
        MOVE_POSITION = 2,
        MOVE_AREA = 3
    }

    public enum AutoPanCommand
    {
        START = 1,
        STOP = 2
    }

    public enum ScanCommand
    {
        START = 1,
        STOP = 2
    }

    public enum PatternCommand
    {
        START = 1,
        STOP = 2
    }

    public enum SearchControlCommandID
    {
        PLAY = 1,
        PAUSE = 2
    }
}
