// Stand-in for the Steamworks.NET CGameID: the 64-bit game id, read as a ulong.
namespace Steamworks
{
    public struct CGameID
    {
        public ulong m_GameID;

        public static explicit operator ulong(CGameID id)
        {
            return id.m_GameID;
        }
    }
}
