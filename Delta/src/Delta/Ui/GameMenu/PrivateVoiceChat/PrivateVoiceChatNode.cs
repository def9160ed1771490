using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.PrivateVoiceChat
{
    /// <summary>
    /// One row in the private voice chat list. The uuid identifies the member; the name is only for
    /// display.
    /// </summary>
    public class PrivateVoiceChatNode : MonoBehaviour
    {
        [SerializeField]
        private Text textHead;
        [SerializeField]
        private Text textName;
        public string uuid = "";
        public string name = "";

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Only the name label is set; textHead is left unchanged.
        /// </summary>
        public void Setup(string uuid, string name)
        {
            this.uuid = uuid;
            this.name = name;
            textName.text = name;
        }
    }
}
