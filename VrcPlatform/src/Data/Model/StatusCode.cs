namespace Vrc.Platform.Data.Model
{
    /// <summary>
    /// Result of a client call, kept in Response.Status. OK to AlreadyExists mirror the status
    /// strings the services send (see Constants.RES_STATUS_*); ParameterError is a failed input
    /// check; the rest come from Utils.HandleException.
    /// </summary>
    public enum StatusCode
    {
        OK,
        Completed,
        Pending,
        Ready,
        Failed,
        NotFound,
        AlreadyExists,
        ParameterError,
        WebException,
        SystemException,
        InternalServerError,
        BadRequest
    }
}
