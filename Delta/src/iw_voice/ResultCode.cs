namespace iw_voice {
/// <summary>
/// Result of a request to the voice server, as the voice results in ClientReceiver carry it.
/// </summary>
public enum ResultCode {
    RESULTCODE_SUCCESS = 0,
}
}
