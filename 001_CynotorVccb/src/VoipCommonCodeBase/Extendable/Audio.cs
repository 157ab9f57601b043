using System.Collections.Generic;
using Cynotor.Ng.Codecs;
using Cynotor.Vccb;

namespace VoipCommonCodeBase.Extendable;

/// <summary>
/// Contract a platform implements for call audio: capture, render, codec setup, encryption and
/// RTP/RTCP traffic.
/// </summary>
public interface Audio
{

    /// <summary>
    /// true if currently muted, false otherwise
    /// </summary>
    bool Mute { get; set; }

    /// <summary>
    /// Platform setup for call audio.
    /// </summary>
    void Init();

    /// <summary>
    /// Start capturing and rendering audio (VOIP)
    /// </summary>
    bool StartCallAudio(
        IMediaOut captureInterface,
        ECodec codec,
        byte payloadType,
        uint   frameSize,
        uint   sampleRate,
        int    dataRate,
        string renderDeviceId,
        string captureDeviceId);

    /// <summary>
    /// Stop all call audio functionality, used when call ends
    /// </summary>
    void StopCallAudio();

    /// <summary>
    /// Switches render and capture devices during a call.
    /// </summary>
    void ChangeCallAudioDevices( string renderDeviceId, string captureDeviceId );

    /// <summary>
    /// connectionIdx is the same index passed to the RTP/RTCP methods.
    /// </summary>
    void SetPreferredMediaConnection( int connectionIdx );

    /// <summary>
    /// Master key and salt go with the chosen authentication and cipher.
    /// </summary>
    void SetEncryption(
        Messages.AdditionalCallControlVoipBearerMessage.EncryptionV2.EAuthentication Authentication,
        Messages.AdditionalCallControlVoipBearerMessage.EncryptionV2.ECipher         Cipher,
        byte[]                                                                       MasterKey,
        byte[]                                                                       MasterSalt );

    /// <summary>
    /// Codecs this platform can offer, each with payload type, frame size and rates.
    /// </summary>
    IEnumerable<TCodec> GetSupportedCodecs();

    /// <summary>
    /// Only the first dataLength bytes of data are meaningful.
    /// </summary>
    void RtpDataReceived( int connectionIdx, byte[] data, int dataLength );

    void RtcpDataReceived( int connectionIdx, byte[] data, int dataLength );

    /// <summary>
    /// numberOfPackets is applied to the given connection.
    /// </summary>
    void RtcpSetFastMode( int connectionIdx, uint numberOfPackets );
}

/// <summary>
/// Where call audio is routed.
/// </summary>
public enum AudioOutput
{
    Unknown = 0,
    Bluetooth,
    BluetoothWithNoiseAndEchoCancellation,
    Default,
    Earpiece,
    Speakerphone,
    WiredHeadset,
    WiredHeadsetSpeakerOnly
}


/// <summary>
/// Kinds of call. Numbering starts at 1.
/// </summary>
public enum ECallType
{
    VoipCall = 1,
    CallbackCall,
    LocalAccess,
    Sms
}


/// <summary>
/// 1 is a VoIP contact and 10 is unknown, leaving a gap between them.
/// </summary>
public enum EOtherPartyType
{
    VoipContact = 1,
    Unknown = 10
}


/// <summary>
/// One codec entry, as returned by GetSupportedCodecs.
/// </summary>
public struct TCodec
{
    public byte PayloadType;

    public ECodec Codec;

    public uint FrameSize;

    public uint SampleRate;

    /// <summary>
    /// Datarate in bits per second
    /// </summary>
    public uint DataRate;

    /// <summary>
    /// Null when the payload size is not fixed.
    /// </summary>
    public int? FixedPayloadSize;
}


/// <summary>
/// Dropout, shrink/stretch and concealment counts that map to quality scores 0 and 10.
/// </summary>
public struct TPlayoutQuality
{
    /// <summary>
    /// We count the number of dropouts in a window of the last X milliseconds (decimal for rounding protection)
    ///
    /// This is the amount of dropouts for qualityscore 0
    /// </summary>
    public int dropout0Value;

    /// <summary>
    /// This is the amount of dropouts for qualityscore 10
    /// </summary>
    public int dropout10Value;

    public int shrinkStretch0Value;

    public int shrinkStretch10Value;

    public int conceal0Value;

    public int conceal10Value;
}


/// <summary>
/// Playout counters and the time of the last report.
/// </summary>
public struct TPlayoutStatistics
{
    /// <summary>
    /// Unix epoch in ms
    /// </summary>
    public long lastReportTime;

    /// <summary>
    /// int has a range of 2 billion, which is in this case 2 billion milliseconds, which is about a month worth of
    /// dropouts. So timers for this shouldn't be in here for long ;)
    /// </summary>
    public int[] dropoutCountWindow;
}
