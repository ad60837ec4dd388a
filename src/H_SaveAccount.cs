/*
 * On press, reads and trims the Account and Password input fields, and rejects an empty account
 * with an error alert. Otherwise it stores the account on IniFile and writes the password,
 * Base64-encoded from its UTF-8 bytes, under Game/password. It then confirms with a blue alert.
 */
using System;
using System.Text;
using PeltaRen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 保存账号 (替换 PeltaRen.SaveAccount): 把输入的账号和密码写入 ini, 下次由 StartLaunch.LoadAccount 填入
    /// </summary>
    public class SaveAccount : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            string username = GameObject.Find("Account").GetComponent<InputField>().text.Trim();
            string password = GameObject.Find("Password").GetComponent<InputField>().text.Trim();
            // Only the account has to be non-empty; an empty password is still written.
            if ("".Equals(username))
            {
                GyUtils.Instance.AlertError(GyUtils.S2T("请输入帐号"));
                return;
            }

            IniFile.account = username;
            IniFile.ReadOrWrite(delegate (INIParser iniParser)
            {
                iniParser.WriteValue("Game", "password", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
            });
            GyUtils.Instance.AlertBlueOK(GyUtils.S2T("帐号已保存"));
        }
    }
}
