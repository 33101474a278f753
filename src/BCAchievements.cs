/*
 * Tracks game achievements in a static table and marks them ready to unlock when their condition
 * is met. OnEnable fills each entry's typeID with its enum name, which is the key used everywhere
 * else. Every frame, Update runs CheckAvailableAchievements, which tests each entry not yet
 * achieved against the counter thresholds in IsMechanicalAchievReady and against a Globals flag of
 * the same name, and passes any hit to TryUnlockAchievement. That method only sets
 * isReadyToAchieve; OnAchievementStored logs the Steam callback for this game's ID.
 */
using UnityEngine;
using Steamworks;

// Achievements and stats using the Steamworks API

internal class BCAchievements : MonoBehaviour
{
    /// <summary>
    /// Thresholds for tiers 1 to 3, indexed 0 to 2; ticketThresholds pairs with the "achv_ticket"
    /// global, bribeThresholds with "achv_bribe", and arrestThresholds with "achv_arrest" for the
    /// robber achievements.
    /// </summary>
    private int[] ticketThresholds = {50, 100, 250};
    private int[] bribeThresholds = {10, 20, 50};
    private int[] arrestThresholds = {10, 20, 50};

    /// <summary>
    /// Static, so the table and its flags are shared by all instances and outlive any one
    /// component. Each entry's name matches its Type's enum name.
    /// </summary>
    private static BCAchievement[] achievements = new BCAchievement[] {
        new BCAchievement(Type.achievement_mafia_win, "achievement_mafia_win", "achievement_mafia_win collected!"),
        new BCAchievement(Type.achievement_gang_win, "achievement_gang_win", "achievement_gang_win collected!"),
        new BCAchievement(Type.achievement_police, "achievement_police", "achievement_police collected!"),
        new BCAchievement(Type.achievement_mexico, "achievement_mexico", "achievement_mexico collected!"),
        new BCAchievement(Type.achievement_cat, "achievement_cat", "achievement_cat collected!"),
        new BCAchievement(Type.achievement_sesam, "achievement_sesam", "achievement_sesam collected!"),

        new BCAchievement(Type.achievement_igor, "achievement_igor", "achievement_igor collected!"),
        new BCAchievement(Type.achievement_fridge, "achievement_fridge", "achievement_fridge collected!"),
        new BCAchievement(Type.achievement_cockroach_alive, "achievement_cockroach_alive", "achievement_cockroach_alive collected!"),
        new BCAchievement(Type.achievement_cockroach_dead, "achievement_cockroach_dead", "achievement_cockroach_dead collected!"),
        new BCAchievement(Type.achievement_mushroom, "achievement_mushroom", "achievement_mushroom collected!"),
        new BCAchievement(Type.achievement_canary, "achievement_canary", "achievement_canary collected!"),

        new BCAchievement(Type.achievement_writer, "achievement_writer", "achievement_writer collected!"),
        new BCAchievement(Type.achievement_devito, "achievement_devito", "achievement_devito collected!"),
        new BCAchievement(Type.achievement_sect, "achievement_sect", "achievement_sect collected!"),
        new BCAchievement(Type.achievement_dirk, "achievement_dirk", "achievement_dirk collected!"),
        new BCAchievement(Type.achievement_dog, "achievement_dog", "achievement_dog collected!"),
        new BCAchievement(Type.achievement_argentina, "achievement_argentina", "achievement_argentina collected!"),
        new BCAchievement(Type.achievement_krank, "achievement_krank", "achievement_krank collected!"),
        new BCAchievement(Type.achievement_platoon, "achievement_platoon", "achievement_platoon collected!"),
        new BCAchievement(Type.achievement_topgun, "achievement_topgun", "achievement_topgun collected!"),
        new BCAchievement(Type.achievement_earhart, "achievement_earhart", "achievement_earhart collected!"),
        new BCAchievement(Type.achievement_end, "achievement_end", "achievement_end collected!"),

        new BCAchievement(Type.achievement_ticket_1, "achievement_ticket_1", "achievement_ticket_1 collected!"),
        new BCAchievement(Type.achievement_ticket_2, "achievement_ticket_2", "achievement_ticket_2 collected!"),
        new BCAchievement(Type.achievement_ticket_3, "achievement_ticket_3", "achievement_ticket_3 collected!"),

        new BCAchievement(Type.achievement_robber_1, "achievement_robber_1", "achievement_robber_1 collected!"),
        new BCAchievement(Type.achievement_robber_2, "achievement_robber_2", "achievement_robber_2 collected!"),
        new BCAchievement(Type.achievement_robber_3, "achievement_robber_3", "achievement_robber_3 collected!"),

        new BCAchievement(Type.achievement_bribe_1, "achievement_bribe_1", "achievement_bribe_1 collected!"),
        new BCAchievement(Type.achievement_bribe_2, "achievement_bribe_2", "achievement_bribe_2 collected!"),
        new BCAchievement(Type.achievement_bribe_3, "achievement_bribe_3", "achievement_bribe_3 collected!"),
    };

    /// <summary>
    /// One table entry: isAchieved makes the checks skip it, isReadyToAchieve is set by
    /// TryUnlockAchievement, and typeID holds the lookup key filled in by SetAchievementTypes.
    /// </summary>
    private class BCAchievement
    {
        public Type type;
        public string name;
        public string description;
        public bool isAchieved;
        public bool isReadyToAchieve;
        public string typeID;

        public BCAchievement(Type type, string name, string description)
        {
            this.type = type;
            this.name = name;
            this.description = description;
            this.isAchieved = false;
            typeID = string.Empty;
        }
    }

    /// <summary>
    /// Matches entries by typeID, which SetAchievementTypes fills in, rather than by name. For an
    /// entry already achieved it only logs, and the loop stops there; otherwise the entry is
    /// flagged ready. Calling it again for an entry that is already ready sets the same flag and
    /// has no further effect.
    /// </summary>
    public static void TryUnlockAchievement(string achievID)
    {
        foreach (BCAchievement achieve in achievements)
        {
            if (achieve.typeID != achievID)
            {
                continue;
            }
            if (achieve.isAchieved)
            {
                Debug.LogFormat("[BCAchievements] Achievement {0} is already achieved", achieve.name);
                break;
            }
            achieve.isReadyToAchieve = true;
        }
    }

    /// <summary>
    /// Enum names become the typeID strings that CheckAvailableAchievements passes to
    /// Globals.FlagIsSet, so renaming a member changes which flag unlocks it.
    /// </summary>
    public enum Type
    {
        achievement_mafia_win,
        achievement_gang_win,
        achievement_police,
        achievement_mexico,
        achievement_cat,
        achievement_sesam,
        achievement_igor,
        achievement_fridge,
        achievement_cockroach_alive,
        achievement_cockroach_dead,
        achievement_mushroom,
        achievement_canary,
        achievement_writer,
        achievement_devito,
        achievement_sect,
        achievement_dirk,
        achievement_dog,
        achievement_argentina,
        achievement_krank,
        achievement_platoon,
        achievement_topgun,
        achievement_earhart,
        achievement_end,
        achievement_ticket_1,
        achievement_ticket_2,
        achievement_ticket_3,
        achievement_robber_1,
        achievement_robber_2,
        achievement_robber_3,
        achievement_bribe_1,
        achievement_bribe_2,
        achievement_bribe_3,
    }

    // Our GameID
    private CGameID m_GameID;

    // Did we get the stats from Steam?
    private bool m_bRequestedStats;
    private bool m_bStatsValid;

    // Should we store stats this frame?
    private bool m_bStoreStats;

    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;

    /// <summary>
    /// Holds the typeID of the entry being checked in CheckAvailableAchievements.
    /// </summary>
    private string achievID = string.Empty;

    private void OnEnable()
    {
        SetAchievementTypes();
    }

    /// <summary>
    /// Must run before any lookup by typeID; OnEnable calls it, and it rewrites every entry each
    /// time the component is enabled.
    /// </summary>
    private void SetAchievementTypes()
    {
        string str = string.Empty;
        for (int i = 0; i < achievements.Length; ++i)
        {
            str = achievements[i].type.ToString();
            achievements[i].typeID = str;
        }
    }

    private void OnDisable()
    {
    }

    private void CheckAvailableAchievements()
    {
        for (int i = 0; i < achievements.Length; ++i)
        {
            achievID = achievements[i].typeID;
            if (achievements[i].isAchieved)
            {
                continue;
            }
            // An entry can pass both the counter test and the flag test in one frame; the second
            // TryUnlockAchievement call then just sets the same flag again.
            if (IsMechanicalAchievReady(achievements[i].type))
            {
                TryUnlockAchievement(achievID);
            }
            // Types without a counter can only be reached here through a Globals flag named after
            // the enum member.
            if (Globals.FlagIsSet(achievID))
            {
                TryUnlockAchievement(achievID);
            }
        }
        
    }

    /// <summary>
    /// Maps each counter achievement to its global counter and tier threshold, and returns true
    /// once the counter has reached it; every other type returns false. For example, with
    /// "achv_ticket" at 120, ticket_1 (50) and ticket_2 (100) are ready but ticket_3 (250) is not.
    /// </summary>
    private bool IsMechanicalAchievReady(Type type)
    {
        int count;

        if (type == Type.achievement_ticket_1)
        {
            count = Globals.GetGlobals("achv_ticket");
            if (count >= ticketThresholds[0])
            {
                return true;
            }
        }
        else if (type == Type.achievement_ticket_2)
        {
            count = Globals.GetGlobals("achv_ticket");
            if (count >= ticketThresholds[1])
            {
                return true;
            }
        }
        else if (type == Type.achievement_ticket_3)
        {
            count = Globals.GetGlobals("achv_ticket");
            if (count >= ticketThresholds[2])
            {
                return true;
            }
        }
        else if (type == Type.achievement_bribe_1)
        {
            count = Globals.GetGlobals("achv_bribe");
            if (count >= bribeThresholds[0])
            {
                return true;
            }
        }
        else if (type == Type.achievement_bribe_2)
        {
            count = Globals.GetGlobals("achv_bribe");
            if (count >= bribeThresholds[1])
            {
                return true;
            }
        }
        else if (type == Type.achievement_bribe_3)
        {
            count = Globals.GetGlobals("achv_bribe");
            if (count >= bribeThresholds[2])
            {
                return true;
            }
        }
        else if (type == Type.achievement_robber_1)
        {
            count = Globals.GetGlobals("achv_arrest");
            if (count >= arrestThresholds[0])
            {
                return true;
            }
        }
        else if (type == Type.achievement_robber_2)
        {
            count = Globals.GetGlobals("achv_arrest");
            if (count >= arrestThresholds[1])
            {
                return true;
            }
        }
        else if (type == Type.achievement_robber_3)
        {
            count = Globals.GetGlobals("achv_arrest");
            if (count >= arrestThresholds[2])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the full scan each frame, reading Globals for every entry not yet achieved.
    /// </summary>
    private void Update()
    {
        CheckAvailableAchievements();
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
    }

    private void ResetAllAchievements()
    {
    }

    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // Callbacks for other game IDs are ignored. A max progress of zero marks a full unlock;
        // otherwise the callback reports progress toward the achievement.
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }
}
