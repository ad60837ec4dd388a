/*
 * Shows a consumable's icon on a quick-slot cell and keeps its quantity label in step with the
 * inventory. Start loads the sprite once, asynchronously, and puts it on the Image and, if the
 * cell also has a touch button, on that button's normal and pressed sprites. Update recomputes the
 * total every frame through GetAmount and redraws the label only when the total differs from the
 * cached amount.
 */
using PeltaRen;
using TouchControlsKit;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    /// <summary>
    /// 快捷键格子上的消耗品: 显示图标和背包里的数量(数量变化时刷新)
    /// </summary>
    public class ShowConsumeItemIconAndAmount : MonoBehaviour
    {
        public int itemId;

        /// <summary>
        /// Starts at -1 so the first Update sees a difference from any count of zero or more and
        /// draws the label once.
        /// </summary>
        private int amount = -1;

        void Start()
        {
            Image image = GetComponent<Image>();
            GyUtils.Instance.GetImage(GyUtils.GetImagePath(itemId), delegate (Sprite sprite)
            {
                // The sprite can arrive after this object is gone; Unity then compares the
                // captured Image equal to null, and the sprite is dropped.
                if (null == image)
                {
                    return;
                }
                image.sprite = sprite;
                // White clears any tint so the sprite shows in its own colours.
                image.color = Color.white;

                // 移动端快捷键
                TCKButton button = GetComponent<TCKButton>();
                if (null != button)
                {
                    button.normalSprite = sprite;
                    button.pressedSprite = sprite;
                }
            });
        }

        void Update()
        {
            int count = GetAmount();
            // The label is redrawn only on change: with amount 5, a count of 5 does nothing, while
            // a count of 4 updates both the field and the label.
            if (count != amount)
            {
                amount = count;
                GyUtils.Instance.ShowQuantity(transform, count);
            }
        }

        /// <summary>
        /// 背包里该消耗品的总数(同 GyUtils.HaveItem: 位置 > 0 且不是 30000)
        /// </summary>
        int GetAmount()
        {
            CharacterBean characterBean = GyUtils.Instance.FindMyPlayerData();
            // Before the player's data exists, the cell counts 0.
            if (null == characterBean)
            {
                return 0;
            }
            int count = 0;
            foreach (ItemConsumeBean item in characterBean.itemConsumeList)
            {
                // Quantities of all matching stacks are summed, so stacks of 100 and 20 give 120;
                // stacks at position 0 or below, or at 30000, are not counted.
                if (itemId == item.GetItemId() && item.GetPosition() > 0 && 30000 != item.GetPosition())
                {
                    count += item.GetQuantity();
                }
            }
            return count;
        }
    }
}
