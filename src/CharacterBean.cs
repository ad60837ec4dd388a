/*
 * Extra character data wrapped around a PeltaRen.CharacterBean. The constructor links both ways by
 * storing itself in the bean's hotFixEx.
 */
using CodeStage.AntiCheat.ObscuredTypes;

namespace HotFix_Project
{
    public class CharacterBeanEx
    {
        /// <summary>
        /// Static, so one gender value is shared by every instance.
        /// </summary>
        public static byte gender;
        public PeltaRen.CharacterBean gyCharacterBean;
        public ObscuredInt cashPoint;
        public ObscuredInt attackPatternId;
        public short index;
        public bool isGreyName;

        public CharacterBeanEx(PeltaRen.CharacterBean gyCharacterBean)
        {
            // A null bean throws on the next line, when hotFixEx is set.
            this.gyCharacterBean = gyCharacterBean;
            gyCharacterBean.hotFixEx = this;
        }
    }
}
