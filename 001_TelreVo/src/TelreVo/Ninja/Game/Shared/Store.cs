/*
 * Defines shared enums for achievements, achievement categories, message kinds, guild roles, guild
 * join types and daily login rewards. Most start with a null member at 0, list the real values,
 * then add COUNT and NULL after them. COUNT is then the number of entries including the zero one,
 * and NULL falls outside the valid range. MessageType and LoginRewardId do not follow this
 * pattern.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    public enum PlayerAchievementBaseId
    {
        PBS_NULL = 0,

        PBS_TREEOFLIFE_STORAGE_ENHANCE,
        PBS_GOLDDUST_STORAGE_ENHANCE,
        PBS_ESSENCE_PUMP_ENHANCE,
        PBS_RAINBOW_ESSENCE_PUMP_ENHANCE,
        PBS_OBSTACLE_REMOVE,
        PBS_SPECTRE_REMOVE,
        PBS_TRAININGSHED_UNLOCK_UNIT,
        PBS_ARMYFORT_ENHANCE,
        PBS_RESEARCHLAB_ENHANCE,
        PBS_SPELLFORGE_UNLOCK_ORB,
        PBS_HEROPORTAL_ENHANCE,
        PBS_TRAPS_BUILD,
        PBS_ORBS_MAELSTROM_MAKE_AND_USE,
        PBS_ORBS_TRANQUILITY_MAKE_AND_USE,
        PBS_ORBS_FURY_MAKE_AND_USE,
        PBS_ORBS_LEVITATE_MAKE_AND_USE,
        PBS_SINGA_KING_BUILD_AND_SPELL,
        PBS_MAMAKI_KING_BUILD_AND_SPELL,
        PBS_RANGER_QUEEN_BUILD_AND_SPELL,

        PBS_CAMPAIGN_NORMAL_WIN_TROPHY,
        PBS_CAMPAIGN_HEROIC_WIN_TROPHY,
        PBS_CAMPAIGN_LEGENDARY_WIN_TROPHY,
        PBS_CAMPAIGN_RELIC_GET,
        PBS_CAMPAIGN_DAILY_RELIC_GET,

        PBS_PVP_CONQUEST_TROPHY,
        PBS_PVP_GOLD_DUST,
        PBS_PVP_ESSENCE,
        PBS_PVP_RAINBOW_ESSENCE,
        PBS_PVP_RAID_WIN,
        PBS_PVP_DEFEND_RAID_WIN,
        PBS_PVP_RELIC_GET,
        PBS_PVP_TREEOFLIFE_DESTROY,
        PBS_PVP_BARRIER_DESTROY,
        PBS_PVP_BARRIER_LV_DESTROY,
        PBS_PVP_BOULDERTHROWER_DESTROY,
        PBS_PVP_FAIRYNEST_DESTROY,

        PBS_GUILD_FORT_ENHANCE,
        PBS_GUILD_TROOP_DONATE,

        /// <summary>
        /// COUNT comes out as 39, since PBS_NULL takes 0 and the 38 ids above run from 1 to 38.
        /// NULL is then 40, a different value from PBS_NULL.
        /// </summary>
        COUNT,
        NULL
    }

    public enum PlayerAchievementCategoryId
    {
        PAC_NULL = 0,

        PAC_GENERAL,
        PAC_ARMY,
        PAC_CAMPAIGN,
        PAC_MULTIPLAYER,
        PAC_GUILD,

        /// <summary>
        /// COUNT is 6 here and NULL is 7.
        /// </summary>
        COUNT,
        NULL
    } 

    /// <summary>
    /// Values are set explicitly from 1 to 20 and no member is 0, so a default or unset MessageType
    /// matches no name.
    /// </summary>
    public enum MessageType
    {
        PublicMessage = 1,
        InboxMessage = 2,
        Resource = 3,
        RequestTroops = 4,
        SendTroops = 5,
        GuildMessage = 6,
        GuildInvite = 7,
        GuildJoin = 8,
        GuildLeave = 9,
        GuildPromote = 10,
        GuildDemote = 11,
        GuildInviteReply = 12,
        GuildJoinRequest = 13,
        GuildJoinRequestReply = 14,
        GuildCrestUpdate = 15,
        GuildRemoveTroops = 16,
        InboxMessageMultiLang = 17,
        ResourceMultiLang = 18,
        GuildMasterLeave = 19,
        LoginReward = 20
    }

    public enum GuildRoleType
    {
        GRT_NULL = 0,
        GRT_ELDER = 1,
        GRT_LEADER = 2,
        GRT_MEMBER = 3,

        /// <summary>
        /// COUNT is 4 and NULL is 5, following GRT_MEMBER at 3.
        /// </summary>
        COUNT,
        NULL
    }

    public enum GuildType
    {
        GLT_NULL = 0,
        GLT_ANYONE = 1,
        GLT_INV_ONLY = 2,
        GLT_CLOSED = 3,

        /// <summary>
        /// COUNT is 4 and NULL is 5. The aliases below reuse 1 to 3, so turning 2 into text may
        /// give either GLT_INV_ONLY or RequestToJoin.
        /// </summary>
        COUNT,
        NULL,

        // The names the guild search uses for the same types, in FillType order.
        Public = GLT_ANYONE,
        RequestToJoin = GLT_INV_ONLY,
        InviteOnly = GLT_CLOSED
    }
    
    /// <summary>
    /// Fifteen rewards are numbered 0 to 14 and there is no null member, so the default value 0 is
    /// GLR_DAILY_REWARD_1.
    /// </summary>
    public enum LoginRewardId
    {
        GLR_DAILY_REWARD_1 = 0,
        GLR_DAILY_REWARD_2 = 1,
        GLR_DAILY_REWARD_3 = 2,
        GLR_DAILY_REWARD_4 = 3,
        GLR_DAILY_REWARD_5 = 4,
        GLR_DAILY_REWARD_6 = 5,
        GLR_DAILY_REWARD_7 = 6,
        GLR_DAILY_REWARD_8 = 7,
        GLR_DAILY_REWARD_9 = 8,
        GLR_DAILY_REWARD_10 = 9,
        GLR_DAILY_REWARD_11 = 10,
        GLR_DAILY_REWARD_12 = 11,
        GLR_DAILY_REWARD_13 = 12,
        GLR_DAILY_REWARD_14 = 13,
        GLR_DAILY_REWARD_15 = 14,

        COUNT,
        NULL,
        /// <summary>
        /// MAX equals COUNT, which is 15, one past the last valid id 14; NULL is 16.
        /// </summary>
        MAX = COUNT
    }
}
