/*
 * Spell effect that draws a LineRenderer beam from the attacker to its target for beamTime
 * seconds. Initialize places the object at the attacker's projectile point and prepares a disabled
 * renderer. The first SimulationUpdate finds the renderer disabled, spawns the hit effect, casts
 * the spell parts once, then enables it. Every later update re-rolls width, color and vertex
 * jitter, and the beam ends when an update returns false after beamTime.
 */
using System.ComponentModel.Design;
using TelreVo.Math;
using UnityEngine;
using TelreVo;
using TelreVo.Ninja.Animation;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    public class BeamSpellEntity : SpellEntity
    {
        public float beamTime = 1;
        public int verts = 4;
        public int beamCount = 1;
        public float width = 25.0f;
        public float startHeight = 0.0f;
        public bool grounded;
        public float chaos;
        public float widthVariation = 0;
        public Material mat;
        /// <summary>
        /// Sampled at time divided by beamTime for the beam's opacity; the default keeps it fully
        /// opaque.
        /// </summary>
        public AnimationCurve alpha = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        public Gradient colors;
        float time = 0.0f;
        public float waveSpeed = 10.0f;
        public float waveChaos = 0.5f;
        public bool wavy = false;
        Vector3 targetHeightOffset;
        Vector3 CastLocation;
        List<SpellPart> Parts { get; set; }
        Entity Target { get; set; }
        Transform CacheTransform { get; set; }
        LineRenderer beam;
        

        public override void Initialize(Entity attacker, Entity target, SpellCaster caster, Spell spell, Vector3 location)
        {
            time = 0.0f;
            // Beams that are not grounded aim half a tile above the target's centre.
            targetHeightOffset = grounded ? Vector3.zero : Vector3.up * Isometric.Max3DTileToUnityTileHalf;
            base.Initialize(attacker, target, caster, spell, location);
            this.Attacker = attacker;
            this.Target   = target;
            this.Parts    = spell.Parts;
            this.CastLocation = location;
            CacheTransform = transform;
            CacheTransform.position = attacker.GetProjectilePoint();
            // The position is lifted by startHeight only when the projectile point is the plain
            // entity centre.
            if (CacheTransform.position == attacker.WorldCentre)
            {
                CacheTransform.position += Vector3.up * startHeight;
            }

            beam = GetComponent<LineRenderer>();
            if (beam == null)
            {
                beam = gameObject.AddComponent<LineRenderer>();
            }
            beam.enabled = false;
            beam.sharedMaterial = mat;
            beam.SetWidth(width, width);
            beam.useWorldSpace = true;
            
            // One strand of verts points per beam, never fewer than two points: verts 4 and
            // beamCount 2 give 8.
            beam.SetVertexCount(Mathf.Max(2, verts * beamCount));
        }

        private void CastSpellParts()
        {
            if (this.CameraShakeIntensityOnImpact > 0)
                World.Instance.MainCamera.Shake(this.CameraShakeIntensityOnImpact);

            // Camera shake has already been applied even when the target is destroyed; only the
            // parts are skipped.
            if (Target.IsDestroyed)
            {
                return;
            }

            foreach (SpellPart part in Parts)
                part.Cast(this.Attacker, this.Target, this.CastLocation);
        }

        Vector3 targetPos;
        Vector3 sourcePos;
        public override bool SimulationUpdate(float dt)
        {
            
            time += dt;
            // Because the beam must also be enabled, expiry is only seen after the beam has been
            // drawn at least once.
            if (time > beamTime && beam.enabled)
            {
                beam.enabled = false;
                return false;
            }
            // Width and color are re-rolled every update, the color being a random point on the
            // gradient.
            float currentWidthVariation = UnityEngine.Random.Range(-widthVariation, widthVariation);
            beam.SetWidth( width + currentWidthVariation , width + currentWidthVariation);
            var color = colors.Evaluate(UnityEngine.Random.Range(0, 1.0f));
            color.a = alpha.Evaluate(time / beamTime);
            beam.SetColors(color, color);

            targetPos = Target.WorldCentre + targetHeightOffset;
            TelreVo.Math.Isometric.WorldToPriorityPosition(ref targetPos);
            sourcePos = CacheTransform.position;
            TelreVo.Math.Isometric.WorldToPriorityPosition(ref sourcePos);
            var diff = targetPos - sourcePos;
            // The renderer is disabled here only on the first update after Initialize, so the
            // impact runs once per beam.
            if (beam.enabled == false)
            {
                if (CameraShakeIntensityOnImpact > 0)
                    World.Instance.MainCamera.Shake(CameraShakeIntensityOnImpact);
                this.Caster.SpawnHitVfx(targetPos + UnityEngine.Random.insideUnitSphere * chaos);
                this.CastSpellParts();
            }

            beam.enabled = true;
            // Each block of verts vertices is one strand: the first sits at the source, the last
            // at the target, and the rest at current/verts along the line, so verts 4 places them
            // at 0, 1/4, 2/4 and the target.
            for (int i = 0; i < verts * beamCount; i++)
            {
                int current = i % verts;
                if (current == 0)
                {
                    beam.SetPosition(i, sourcePos);
                }
                else if (current == verts - 1)
                {
                    beam.SetPosition(i, targetPos);
                }
                else
                {
                    var newPos = sourcePos + (diff * ((float)current / (float)verts));
                    if (wavy )
                    {
                        // In the first strand i equals current, so the quotient is 1 and the
                        // cosine (vertical) branch is taken.
                        if (i / current % 2 == 0)
                        {
                            beam.SetPosition(i, newPos + Vector3.one * Mathf.Sin(-(Time.time * waveSpeed) + current) * chaos + UnityEngine.Random.insideUnitSphere * waveChaos);
                        }
                        else
                        {
                            beam.SetPosition(i, newPos + Vector3.up * Mathf.Cos(-(Time.time * waveSpeed) + current) * chaos + UnityEngine.Random.insideUnitSphere * waveChaos);
                        }
                    }
                    else
                    {
                        beam.SetPosition(i, newPos + UnityEngine.Random.insideUnitSphere * chaos);
                    }
                }
            }

            return true;
        }

    }
}
