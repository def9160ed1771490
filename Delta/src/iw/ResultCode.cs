namespace iw {
/// <summary>
/// Result of a request to the realtime server. On the wire it is a 4-byte little-endian value
/// (see Defs).
/// </summary>
public enum ResultCode {
    RESULTCODE_SUCCESS = 0,
    RESULTCODE_NOT_ALLOWED = 1,
    RESULTCODE_WORLD_NOT_FOUND = 2,
}
}
