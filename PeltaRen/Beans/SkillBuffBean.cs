namespace PeltaRen
{
    /// <summary>An active buff of a character or mob (mob buffs use ids &lt; 1000).</summary>
    public class SkillBuffBean
    {
        public int skillId;
        public sbyte skillLevel;
        /// <summary>The hot-fix SkillBuffBeanEx (x, y, speed, jump, prop, ...).</summary>
        public object hotFixEx;
    }
}
