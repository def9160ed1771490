using System;
using UnityEngine;

namespace ImaginationOverflow.UniversalDeepLinking
{
    /// <summary>
    /// Implement this interface if you're going to provide custom deep links for your current platform
    /// </summary>
    public interface ILinkProvider
    {
        /// <summary>
        /// This method will be called by the universal deep links system to initialize the link handler
        /// </summary>
        /// <returns></returns>
        bool Initialize();

        /// <summary>
        /// If you do not invoke the <see cref="LinkReceived"/> event it will never receive anything. Since no one will be notified that you got a deep link. You need to
        /// invoke it every time you get a link.
        /// </summary>
        event Action<string> LinkReceived;

        /// <summary>
        /// If you need to call a server or send anything to analytics every time
        /// the game is unpaused you can do it in this method.
        /// </summary>
        void PollInfoAfterPause();
    }
}
