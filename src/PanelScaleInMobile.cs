/*
 * At start, scales this object to 1.5 on every axis on mobile platforms and in the editor.
 */
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 手机上放大视窗(同仓库视窗 1.5 倍)
    /// </summary>
    public class PanelScaleInMobile : MonoBehaviour
    {
        void Start()
        {
            if (Application.isMobilePlatform || Application.isEditor)
            {
                transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            }
        }
    }
}
