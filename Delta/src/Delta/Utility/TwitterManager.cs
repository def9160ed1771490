using System;
using System.IO;
using UnityEngine;

namespace Delta.Utility {
    /// <summary>
    /// Posting a photo with a message to Twitter through the Twity client, after the user has signed in.
    /// </summary>
    public static class TwitterManager {
        /// <summary>
        /// What to call when a post succeeds, or fails (with the reason).
        /// </summary>
        public class DelFuncs {
            public Action success;
            public Action<string> failed;

            public DelFuncs(Action success, Action<string> failed) {
                this.success = success;
                this.failed = failed;
            }
        }

        /// <summary>
        /// Starts a fresh sign-in: forgets the tokens and the verifier of an earlier one.
        /// </summary>
        public static void Init() {
            Twity.Oauth.requestToken = null;
            Twity.Oauth.oauth_verifier = null;
            Twity.Oauth.accessToken = null;
            Twity.Oauth.accessTokenSecret = null;
            Twity.Oauth.authorizeURL = null;
        }

        /// <summary>
        /// Posts the message with the image file. Without a signed-in user or the image, it fails at once.
        /// The Twity stand-in has no posting call, so a post that passes these checks fails too.
        /// </summary>
        public static void TweetSet(DelFuncs del, string message, string imagePath) {
            if (string.IsNullOrEmpty(Twity.Oauth.accessToken) || string.IsNullOrEmpty(Twity.Oauth.accessTokenSecret)) {
                del?.failed?.Invoke("not signed in to Twitter");
                return;
            }
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) {
                del?.failed?.Invoke("image not found: " + imagePath);
                return;
            }
            Debug.Log("[TwitterManager.TweetSet] " + message.Length + " characters, image " + imagePath);
            del?.failed?.Invoke("posting to Twitter is not available");
        }
    }
}
