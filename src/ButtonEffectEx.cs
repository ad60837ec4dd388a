/*
 * Drives a button's hover, press and disabled look by rewriting state words in its GameObject name
 * and loading the sprite with the matching resource name. The wrapped ButtonEffect hands its
 * pointer events here. Each handler checks the current state word, swaps it and calls ChangeImage,
 * which searches fixed resource folders and then stores the new name. The name is therefore the
 * only state shared between calls. For example, a name holding "normal" becomes "mouseOver" on
 * enter, "pressed" on down and "normal" again on up.
 */
using System;
using PeltaRen;
using UnityEngine.UI;
using UnityEngine;
using BestHTTP;
using BestHTTP.WebSocket;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class ButtonEffectEx
    {
        private ButtonEffect gyButtonEffect;

        public ButtonEffectEx(ButtonEffect gyButtonEffect)
        {
            this.gyButtonEffect = gyButtonEffect;
            // Links back so the ButtonEffect can route its events to this object; the constructor
            // then resets the look to normal.
            gyButtonEffect.hotFixEx = this;

            ResetClick();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only a hovered or normal button can be pressed; a name with neither word, such as a
            // disabled one, logs a warning and ignores the press.
            if (!gyButtonEffect.name.Contains("mouseOver") && !gyButtonEffect.name.Contains("normal"))
            {
                Debug.LogWarning("该按钮名称中没有mouseOver或normal, 事件无效");
                return;
            }
            string newName = gyButtonEffect.name.Replace("mouseOver", "pressed").Replace("normal", "pressed");
            ChangeImage(newName);
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseClick");

            gyButtonEffect.PointerDownAction?.Invoke(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!gyButtonEffect.name.Contains("pressed"))
            {
                return;
            }
            string newName = gyButtonEffect.name.Replace("pressed", "normal");
            ChangeImage(newName);
        }

        public void NotAllowClick()
        {
            string newName = gyButtonEffect.name.Replace("pressed", "disabled");
            ChangeImage(newName);
        }

        /// <summary>
        /// Runs ResetClick after delay seconds; the null check skips it if the button was destroyed
        /// in the meantime.
        /// </summary>
        public void DelayResetClick(float delay = 0)
        {
            GyUtils.Instance.StartDelayExecute(delegate
            {
                if (null == gyButtonEffect)
                {
                    return;
                }
                ResetClick();
            }, delay);
        }
        
        public void ResetClick()
        {
            string newName = gyButtonEffect.name.Replace("disabled", "normal").Replace("mouseOver", "normal").Replace("pressed", "normal");
            ChangeImage(newName);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!gyButtonEffect.name.Contains("normal"))
            {
                return;
            }
            string newName = gyButtonEffect.name.Replace("normal", "mouseOver");
            ChangeImage(newName);
            GyUtils.Instance.PlayResourceAudio("UI/BtMouseOver");
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!gyButtonEffect.name.Contains("mouseOver"))
            {
                return;
            }
            string newName = gyButtonEffect.name.Replace("mouseOver", "normal");
            ChangeImage(newName);
        }

        private void ChangeImage(string newName)
        {
            string[] temp = new string[] { "Login", "Basic", "CashShop", "StatusBar", "UIWindow"};
            Sprite sp = null;
            // Tries each folder in order. With isTw set, the UI_tw copy of a folder is tried
            // before its UI copy. If nothing is found, sp stays null and the Image is left without
            // a sprite.
            foreach (string p in temp)
            {
                if (GyUtils.isTw)
                {
                    sp = Resources.Load<Sprite>("UI_tw/" + p + "/" + newName);
                    if (null != sp)
                    {
                        break;
                    }
                }

                sp = Resources.Load<Sprite>("UI/" + p + "/" + newName);
                if (null != sp)
                {
                    break;
                }
            }

            gyButtonEffect.GetComponent<Image>().sprite = sp;
            gyButtonEffect.name = newName;
        }
    }
}
