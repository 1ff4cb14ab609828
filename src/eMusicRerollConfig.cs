/*
 * Sets when a new track is drawn: per seed, per combat, or also after each loop.
 */
namespace SimpleCustomCombatMusic
{
    public enum eMusicRerollConfig
    {
        BetweenDrops = 0,
        BeforeCombat = 1,
        BeforeCombatAndAfterLoop = 2
    }
}
