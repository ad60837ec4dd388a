/*
 * Drives a verification code dialog with a 60-second limit. Start wires the code image so that
 * pressing it asks the server for a new image, and gives the confirm button its handler. It also
 * starts a once-a-second countdown drawn as two digit sprites, and the application quits when the
 * countdown reaches zero. MacorBtnConfirm sends the trimmed input as a MACRO_VERIFY_HANDLE
 * request.
 */
using System.Collections;
using System.Collections.Generic;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    class MacorBtnConfirm : BaseButton
    {
        public override void OnClick()
        {
            var trim = transform.parent.Find("InputField").GetComponent<InputField>().text.Trim();
            // Input that is empty or only whitespace is rejected with an alert and not sent.
            if(string.IsNullOrEmpty(trim))
            {
                GyUtils.Instance.AlertBlueOK("不能为空");
                return;
            }
            DataOutputStream outputStream = new DataOutputStream();
            outputStream.WriteShort(ChannelCommandConstants.MACRO_VERIFY_HANDLE);
            outputStream.WriteUTF(trim);
            WebSocketChannelClient.Send(outputStream.ToByteArray());
        }
    }

    public class MacroPanel : MonoBehaviour
    {
        private int remainTime;
        public sbyte remainCount;
        private Image image_0;
        private Image image_1;

        /// <summary>
        /// The optional BaseEventData parameter lets the same method serve as a pointer event
        /// handler and also be called directly.
        /// </summary>
        public static void RefreshVerificationCodeImage(BaseEventData arg0 = null)
        {
            DataOutputStream outputStream = new DataOutputStream();
            outputStream.WriteShort(ChannelCommandConstants.MACRO_REFRESH_VERIFICATION_CODE_IMAGE);
            WebSocketChannelClient.Send(outputStream.ToByteArray());
        }
        
        
        private void Awake()
        {
            // These are set in Awake so the values are in place before Start begins the countdown.
            remainTime = 60;
            remainCount = 3;
        }

        private void Start()
        {
            image_0 = transform.Find("Time/0").GetComponent<Image>();
            image_1 = transform.Find("Time/1").GetComponent<Image>();
            StartCoroutine(CountDown());
            // The first code image is requested as soon as the panel starts.
            RefreshVerificationCodeImage();
            GyUtils.AddEventTriggerEvent(transform.Find("VerificationCodeImage"), EventTriggerType.PointerDown, RefreshVerificationCodeImage);
            transform.Find("BtnConfirm").gameObject.AddComponent<MacorBtnConfirm>();
        }

        public IEnumerator CountDown()
        {
            // Each step waits one second, then starts a fresh coroutine for the next step instead
            // of looping.
            yield return new WaitForSeconds(1);
            remainTime--;
            // "D2" pads to two digits, so 9 becomes "09" and the chars select the sprites
            // "Time/Numbers/0" and "Time/Numbers/9".
            var all = remainTime.ToString("D2");
            char first = all[0];
            char second = all[1];
            image_0.sprite = transform.Find($"Time/Numbers/{first}").GetComponent<Image>().sprite;
            image_1.sprite = transform.Find($"Time/Numbers/{second}").GetComponent<Image>().sprite;
            if (remainTime > 0)
            {
                StartCoroutine(CountDown());
            }
            else
            {
                // Reaching zero ends the application.
                Application.Quit();
            }
        }
        
        /// <summary>
        /// A Task-based form of the same countdown. image_0 is checked for null because the awaited
        /// delay can finish after the panel is destroyed.
        /// </summary>
        public async void CountDown_1()
        {
            await System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(1));
            remainTime--;
            var all = remainTime.ToString("D2");
            char first = all[0];
            char second = all[1];
            if (null == image_0)
            {
                return;
            }
            image_0.sprite = transform.Find($"Time/Numbers/{first}").GetComponent<Image>().sprite;
            image_1.sprite = transform.Find($"Time/Numbers/{second}").GetComponent<Image>().sprite;
            if (remainTime > 0)
            {
                CountDown_1();
            }
            else
            {
                Application.Quit();
            }
        }
    }
}
