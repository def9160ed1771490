using System;
using Caldatra.VroidSdk.Api.DataModel;

namespace Caldatra.VroidSdk
{
    /// <summary>
    /// A model that could not be fetched, parsed or imported. An API failure gives its error message.
    /// </summary>
    public class ModelLoadFailException : Exception
    {
        public ModelLoadFailException(string message) : base(message)
        {
        }

        public ModelLoadFailException(ApiErrorFormat apiError) : base(apiError?.message)
        {
        }
    }
}
