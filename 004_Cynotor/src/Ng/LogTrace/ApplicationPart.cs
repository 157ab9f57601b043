namespace Cynotor.Ng.LogTrace
{
    /// <summary>
    /// Who writes a trace line. The order matters: the trace switches are sized by the last one.
    /// </summary>
    public enum ApplicationPart
    {
        Framework,
        Application,
        FrameworkUtilities
    }

    /// <summary>
    /// The framework's trace activities, switched on and off one by one.
    /// </summary>
    public enum Activity
    {
        General,
        Synchronization,
        Timers,
        Dns,
        AsyncResult,
        ConnectionWatchdog,
        Fcr,
        ThreadPool,
        TcpClient,
        TcpConnection,
        TcpServer,
        SslClient,
        SslConnection,
        HttpGet,
        HttpPost,
        Udp,
        Vtp
    }

    /// <summary>
    /// Framework activities as System.Diagnostics trace listeners name them.
    /// </summary>
    public enum EFrameworkActivity
    {
    }

    /// <summary>
    /// Level of an application trace; passed where an activity is expected.
    /// </summary>
    public enum CLogLevel
    {
        Info
    }

    /// <summary>
    /// Application trace activities of the verification and phone-number classes.
    /// </summary>
    public enum ClassScopeIndex
    {
        SetPhoneNumbers,
        SetPhoneNumbersStateNull,
        SetPhoneNumbersStateSendingRequest,
        RequestCode,
        RequestCodeStateNull,
        RequestCodeStateRequestingCode,
        RequestCodeStateInRequestingCode,
        VerifyCode,
        VerifyCodeStateNull,
        VerifyCodeStateVerifyingCode
    }

    /// <summary>
    /// Trace points of the audio extension.
    /// </summary>
    public enum ETracePoints
    {
        UNASSIGNED
    }
}
