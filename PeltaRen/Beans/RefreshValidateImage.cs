using UnityEngine;
using UnityEngine.UI;

namespace PeltaRen
{
    /// <summary>On the login captcha image. Refresh() starts a new captcha round: it clears the typed code.
    /// (This build has no captcha source: the login map hides ValidateImage and ValidateCode.)</summary>
    public class RefreshValidateImage : MonoBehaviour
    {
        static RefreshValidateImage instance;

        void Awake() { instance = this; }

        public static void Refresh()
        {
            if (instance == null || !instance.gameObject.activeInHierarchy) return;
            GameObject code = GameObject.Find("UICanvas/UIPanel/ValidateCode");
            InputField input = code != null ? code.GetComponent<InputField>() : null;
            if (input != null) input.text = "";
        }
    }
}
