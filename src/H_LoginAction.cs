/*
 * Login button handler: ButtonEffect calls PointerDownAction on press, and only the object whose
 * name contains "pressed" acts. It trims the account and password, then alerts and stops on an
 * empty field or a closed login socket. Otherwise it disables the button and sends ENTER_GAME with
 * account, password and an empty security code over the login websocket.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class LoginAction : MonoBehaviour
    {
        void Start()
        {
            gameObject.GetComponent<ButtonEffect>().PointerDownAction = new System.Action<PointerEventData>(PointerDownAction);
        }
        public void PointerDownAction(PointerEventData eventData)
        {
            if (!name.Contains("pressed")) return;
            string username = GameObject.Find("Account").GetComponent<InputField>().text.Trim();
            string password = GameObject.Find("Password").GetComponent<InputField>().text.Trim();
            string securityCode = "";
            if ("".Equals(username))
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("请输入帐号"));
                return;
            }
            if ("".Equals(password))
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("请输入密码"));
                return;
            }

            // Checked after the field checks, so empty input is reported even while disconnected.
            if (!WebSocketLoginClient.Ws.IsOpen)
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("连接失败, 请3秒后重新点击登录按钮"));
                return;
            }

            // Disabled before sending so repeated presses send nothing more; nothing in this
            // script enables it again.
            GetComponent<ButtonEffect>().NotAllowClick();

            DataOutputStream dos = new DataOutputStream();
            dos.WriteShort(ChannelCommandConstants.ENTER_GAME);   //指令: 登录
            dos.WriteUTF(username);  //账号
            dos.WriteUTF(password);  //密码
            // Always empty here, but still written so the message keeps its four-field layout.
            dos.WriteUTF(securityCode);   //密保
            byte[] sendData = dos.ToByteArray();
            WebSocketLoginClient.Ws.Send(sendData);
        }
    }
}
