namespace IwSdk.Common
{
    /// <summary>
    /// What a caller hands to an asynchronous file or crypt job and gets back, unchanged, in the
    /// job's done callback. Callers derive their own contexts from it.
    /// </summary>
    public class CallbackContext
    {
    }
}
