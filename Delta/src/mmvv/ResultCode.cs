namespace mmvv
{
    /// <summary>
    /// Result of a request to the voice server; 4 bytes on the wire (see Client).
    /// </summary>
    public enum ResultCode
    {
        SUCCESS = 0,
    }
}//namespace mmvv
