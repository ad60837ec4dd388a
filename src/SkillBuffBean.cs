/*
 * Plain data for one skill buff, all int fields with no behaviour.
 */
namespace HotFix_Project
{
    public class SkillBuffBeanEx
    {
        public int x;
        public int y;
        public int speed;
        public int jump;
        public int prop;
        public int time;
        public int mastery;
        public int str;
    }
}
