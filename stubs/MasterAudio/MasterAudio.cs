// Stands in for the Master Audio plug-in: calls are accepted and nothing is played.
using System.Collections.Generic;
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
    /// <summary>
    /// The sounds the game names, and every "DEFAULT_" name SFXResource builds from animation and
    /// event names (and from the orb spells with the Target event). None is the default.
    /// </summary>
    public enum SoundType
    {
        None,
        SFX_Null,

        // DEFAULT_ + eAnimation
        DEFAULT_Idle,
        DEFAULT_Idle2,
        DEFAULT_Busy,
        DEFAULT_Salute,
        DEFAULT_Att,
        DEFAULT_Att2,
        DEFAULT_Walk,
        DEFAULT_Rest,
        DEFAULT_Trigg,
        DEFAULT_Dmg,

        // DEFAULT_ + SFXResource.eEvent
        DEFAULT_UnitDeploy,
        DEFAULT_UnitDeath,
        DEFAULT_AttHit,
        DEFAULT_Collect,
        DEFAULT_Steal,
        DEFAULT_Pick,
        DEFAULT_Place,
        DEFAULT_Build,
        DEFAULT_Upgrade,
        DEFAULT_CollectGold,
        DEFAULT_StealGold,
        DEFAULT_CollectEssence,
        DEFAULT_StealEssence,
        DEFAULT_CollectRainbowEssence,
        DEFAULT_StealRainbowEssence,
        DEFAULT_CollectCrystal,
        DEFAULT_Target,
        DEFAULT_Empty,
        DEFAULT_Load,
        DEFAULT_Full,
        DEFAULT_TrainComp,
        DEFAULT_Explode,
        DEFAULT_Hit,
        DEFAULT_AchieveClear,
        DEFAULT_BuildBoost,
        DEFAULT_ClearSpectre,
        DEFAULT_CompRelic,
        DEFAULT_GetRating,
        DEFAULT_GetRelic,
        DEFAULT_GetXp,
        DEFAULT_LvUp,
        DEFAULT_MoveItem,
        DEFAULT_MoveItemError,
        DEFAULT_SellItem,
        DEFAULT_DetectEnemyHero,
        DEFAULT_FullHeroHealth,
        DEFAULT_PatrolHero,
        DEFAULT_SleepHero,

        // DEFAULT_ + eSpellId + _Target, for the spells cast through OrbSpellCaster
        DEFAULT_SPB_ORB_MAELSTROM00_Target,
        DEFAULT_SPB_ORB_TRANQUILITY00_Target,
        DEFAULT_SPB_ORB_FURY00_Target,
        DEFAULT_SPB_ORB_LEVITATE00_Target,
        DEFAULT_SPB_RATING_AOI_EFFECT00_CHAMPION_Target,
        DEFAULT_SPB_RATING_AOI_EFFECT00_WARLORD_Target,
        DEFAULT_SPB_RATING_AOI_EFFECT00_HIGHWARLORD_Target,

        // named by the game
        DEFAULT_ChainLightning,
        DEFAULT_ClearObstacle,
        DEFAULT_TrophyGet,
        ITY_GOLD_DUST_Collect,
        ITY_GOLD_DUST_Steal,
        ITY_ESSENCE_Collect,
        ITY_ESSENCE_Steal,
        ITY_RAINBOWESSENCE_Collect,
        ITY_RAINBOWESSENCE_Steal,
        ITY_CRYSTAL_Collect,
        TUT_AvatarHappy,
        TUT_AvatarHey,
        TUT_AvatarRelief,
        TUT_AvatarUrgent,
        TUT_EnemyTalk
    }

    /// <summary>
    /// How the playlist runs, as set on the Master Audio object.
    /// </summary>
    public class PlaylistControls
    {
        public bool _shuffle;
        public bool _autoAdvance;
        public bool _loopClips;
        public bool _startPlaylistOnAwake;
    }

    private static readonly PlaylistControls playlistControl = new PlaylistControls();
    private static readonly List<object> playlistSettings = new List<object>();

    public static PlaylistControls PlaylistControl
    {
        get { return playlistControl; }
    }

    /// <summary>
    /// The playlist's songs (the game's MusicSetting); there are none. Typed dynamic because
    /// MusicSetting lives in the game's assembly, which this one can't name.
    /// </summary>
    public static dynamic PlaylistSettings
    {
        get { return playlistSettings; }
    }

    public static void PlaySound(SoundType soundType)
    {
    }

    public static void PlaySound(SoundType soundType, Vector3 position)
    {
    }

    public static void MuteAllGroup(bool mute)
    {
    }

    public static void TriggerPlaylistClip(string clipName)
    {
    }

    public static void TriggerPlaylistClip(string clipName, bool crossFade)
    {
    }

    public static void StopPlaylist()
    {
    }
}
