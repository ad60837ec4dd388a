/*
 * Holds a character's HP and MP, their maxima, and four stats.
 */
namespace PeltaRen
{
    public class CharacterStatsBean
    {
        public long hp, mp, maxHp, maxMp;
        public short strength, dexterity, intelligence, luck;
    }
}
