/*
 * Builds the login scene: it loads map -1, attaches CameraMove to the game camera and
 * GlobalClickHandler to the Init object, fills the account and password fields from saved
 * settings, then requests the announcement log.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System;

namespace HotFix_Project
{
    public class StartLaunch
    {
        public static void LoadLoginMap()
        {
            // Map id -1 is the negative id that the animation handlers treat as the login map.
            MapLoader mapLoader = new MapLoader(-1);

            mapLoader.LoadAll(null);
            GameObject cameraGameObject = GameObject.Find("GameCamera");
            cameraGameObject.AddComponent<CameraMove>();

            GameObject init = GameObject.Find("Init");
            init.AddComponent<GlobalClickHandler>();
            LoadAccount();
            Announcement.UpdateLog(); // 请求公告板
        }

        private static void LoadAccount()
        {
            GameObject uiCanvas = GameObject.Find("/UICanvas/UIPanel/Account");
            // Each field is filled only if its object exists under /UICanvas/UIPanel.
            if (null != uiCanvas) // 登录界面账号需要手动输入, 不然无法点击进入游戏
            {
                InputField accountInputField = uiCanvas.GetComponent<InputField>();
                accountInputField.text = PeltaRen.IniFile.account;
            }

            GameObject passwordGameObject = GameObject.Find("/UICanvas/UIPanel/Password");
            if (null != passwordGameObject)
            {
                InputField passwordInputField = passwordGameObject.GetComponent<InputField>();

                PeltaRen.IniFile.ReadOrWrite(delegate (INIParser iniParser)
                {
                    string password = iniParser.ReadValue("Game", "password", string.Empty);
                    // A missing or empty stored value leaves the password field unchanged.
                    if (string.IsNullOrEmpty(password))
                    {
                        return;
                    }
                    // The stored password is Base64 of its UTF-8 bytes and is decoded back to text
                    // here.
                    passwordInputField.text = Encoding.UTF8.GetString(Convert.FromBase64String(password));
                });
            }
        }
    }
}
