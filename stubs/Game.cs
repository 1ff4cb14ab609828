// Stand-in for the game: the two methods that the plug-in patches, the session seed and the music
// state, which the host sets. NoInlining keeps the patched methods from being inlined past their
// patches.
using System.Runtime.CompilerServices;

namespace CellMenu
{
    public class CM_PageRundown_New
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlaceRundown()
        {
        }
    }
}

namespace LevelGeneration
{
    public class Builder
    {
        public static SessionRandom SessionSeedRandom { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetSessionIDSeed(int seed)
        {
            SessionSeedRandom = new SessionRandom(seed);
        }
    }

    public class SessionRandom
    {
        public SessionRandom(int seed)
        {
            Seed = seed;
        }

        public int Seed { get; }
    }
}

public enum MUS_State
{
    Exploration,
    Combat,
    BossCombat,
    SilentExploration,
    SilentExplorationRemaster,
    EventCounter,
    BlockingCombat
}

public static class MusicManager
{
    public static MUS_State State { get; set; }

    public static MUS_State CurrentState() => State;
}
