// Stand-in for the Steamworks.NET user-stats callback structs: the fields the game reads; never delivered without Steam.
namespace Steamworks
{
    public struct UserStatsReceived_t
    {
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }
}
