/*
 * Keeps an update address set by SetUpdateURL and opens it through Unity's Application.OpenURL
 * when SendUpdateURL runs; Start initializes the assigned UI collider, if any, once.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Delta.Ui.Common;
namespace Delta.Ui.Common
{
    public class UpdatePopup : SingletonMonoBehaviour<UpdatePopup>
    {
        [SerializeField] UiColliderBase ui;

        /// <summary>
        /// Null until SetUpdateURL runs, so it must be called before SendUpdateURL.
        /// </summary>
        string updateURL;

        void Start()
        {
            if (ui != null) ui.Initialize();
        }

        public void SendUpdateURL()
        {
            // Opens the address last given to SetUpdateURL, normally the store page for the
            // update.
            Application.OpenURL(updateURL);
        }

        public void SetUpdateURL(string url)
        {
            updateURL = url;
        }
    }
}
