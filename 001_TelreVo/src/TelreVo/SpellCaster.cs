/*
 * Base Unity component for spell casters. Initialize resolves attack, projectile and hit effect
 * templates from the VFX resource using the names in the chosen level of a SpellResource, and
 * OnCast attaches the attack effect to the target. Subclasses override OnCast to add sounds, parts
 * or spell entities, and Initialize must run before OnCast, or the templates stay null.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class SpellCaster : MonoBehaviour
    {
        public SpellCaster() 
        {

        }
		
		public eSpellId SpellId { get; set; }
        public GameObject AttackTemplate { get; set; }
        public GameObject ProjectileTemplate { get; set; }
        public GameObject HitTemplate { get; set; }
		
		public virtual void Initialize(SpellResource spellRes, int level)
		{
			this.SpellId = spellRes.id;
			
			SpellLevelResource level_res = spellRes.levelResources[level];
			
			VFXResource vfxRes = GameData.Instance.vfxResource;
			this.AttackTemplate = vfxRes.GetAttack(level_res.attackTemplate);
			this.ProjectileTemplate = vfxRes.GetProjectile(level_res.projectileTemplate);
			this.HitTemplate = vfxRes.GetHit(level_res.hitTemplate);
		}
		
		public void SpawnHitVfx(Vector3 position)
		{
			if (this.HitTemplate != null)
                ObjectPool.Instance.SpawnObject(HitTemplate, position, null);
		}
		
        public virtual void OnCast(Entity attacker, Entity target, Spell spell, Vector3 location)
        {
			if (this.AttackTemplate != null)
			{
				// A target already showing this attack effect does not get a second copy.
				if (target.VfxActiveTemplate == this.AttackTemplate)
                    return;
				
				// The location is adjusted in place before spawning, so the effect appears at the
				// priority position rather than the raw cast point.
				Math.Isometric.WorldToPriorityPosition(ref location);
				target.SetActiveVfx(this.AttackTemplate, ObjectPool.Instance.SpawnObject(AttackTemplate, location, null));
			}
        }

        protected GameObject LoadTemplate( string path )
        {
            // A null path yields null without logging; a failed load is logged and also yields
            // null.
            if( null == path )
                return null;

            var res = Resources.Load( path )as GameObject;
            if( null == res )
                UniversalLogger.LogError( "[SpellCaster] Failed to load template prefab=" + path );

            return res;
        }
	}
}
