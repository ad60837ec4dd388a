/*
 * Buttons for the monster book. The arrows step MobBookPanel.leftPageIndex within 0 to
 * leftPageIndexMax and have the panel redraw its left page, and the close button destroys the
 * book.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public class MobBookBtnArrowLeft : BaseButton
    {
        public MobBookPanel mobBookPanel;
        public override void OnClick()
        {
            if (mobBookPanel.leftPageIndex <= 0)
            {
                return;
            }
            mobBookPanel.leftPageIndex--;
            mobBookPanel.LeftCardPageChange();
        }
    }
    
    public class MobBookBtnArrowRight : BaseButton
    {
        public MobBookPanel mobBookPanel;
        public override void OnClick()
        {
            // Only equality with the maximum blocks the step, so the index has to start at or
            // below leftPageIndexMax.
            if (mobBookPanel.leftPageIndex== mobBookPanel.leftPageIndexMax)
            {
                return;
            }
            mobBookPanel.leftPageIndex++;
            mobBookPanel.LeftCardPageChange();
        }
    }
    
    public class MobBookBtnClose : BaseButton
    {
        public override void OnClick()
        {
            Destroy(transform.parent.gameObject);
        }
    }
}
