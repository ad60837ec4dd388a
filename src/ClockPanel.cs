/*
 * Counts down from seconds and shows the remaining minutes and seconds as digit images, then hides
 * itself when time is up. Start fixes the end time and looks up the "Minute", "Second" and
 * "Template" children. Update redraws at most once a second: it deletes the old digit children and
 * clones the "Template" child named after each digit.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    class ClockPanel : MonoBehaviour
    {
        public int seconds;
        private float endTime;
        private Transform minuteTransform;
        private Transform secondTransform;
        private Transform templateTransform;
        private float nextTime = 0;

        void Start()
        {
            endTime = Time.time + seconds;
            minuteTransform = this.transform.Find("Minute");
            secondTransform = transform.Find("Second");
            templateTransform = transform.Find("Template");
        }

        private void Update()
        {
            // nextTime limits redraws to one per second of game time.
            if (Time.time < nextTime) return;
            nextTime = Time.time + 1;
            if (Time.time > endTime)
            {
                this.gameObject.SetActive(false);
                return;
            }

            int total = (int) (endTime - Time.time);
            GyUtils.Instance.DeleteAllChildren(minuteTransform, true);
            GyUtils.Instance.DeleteAllChildren(secondTransform, true);
            int minute = total / 60;
            // For example, 125 seconds left gives minute 2 as "02" and remainSecond 5 as "05";
            // PadLeft only adds digits, so 100 minutes or more shows three.
            var allMinute = minute.ToString().PadLeft(2, '0');
            int remainSecond = total % 60;
            var allSecond = remainSecond.ToString().PadLeft(2, '0');
            foreach (var c in allMinute.ToCharArray())
            {
                // Template needs one child per digit, named "0" to "9".
                var child = templateTransform.Find(c.ToString());
                GyUtils.Instance.InstantiateGameObject(child.gameObject, minuteTransform);
            }

            foreach (var c in allSecond.ToCharArray())
            {
                var child = templateTransform.Find(c.ToString());
                GyUtils.Instance.InstantiateGameObject(child.gameObject, secondTransform);
            }
        }
    }
}
