using UnityEngine;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>The chat input; hosts HotFix_Project.PlayerChat, which sends the text when the input is submitted.</summary>
    public class PlayerChat : MonoBehaviour
    {
        public object hotFixEx;
        public InputField inputField;

        private void Awake()
        {
            hotFixEx = HotFix.New("HotFix_Project.PlayerChat", this);
        }

        private void Start()
        {
            HotFix.Call(hotFixEx, "Start");
            inputField ??= GetComponent<InputField>();
            inputField?.onEndEdit.AddListener(text => SendChatContent());
        }

        /// <summary>Sends the input's text as a chat line (or runs its @command).</summary>
        public void SendChatContent() => HotFix.Call(hotFixEx, "SendChatContent");
    }
}
