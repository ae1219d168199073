/*
 * Draws a short-lived vertical beam from high above down onto the target with a LineRenderer, and
 * flickers its width, color and vertices each frame. Initialize sets up the renderer hidden. The
 * first SimulationUpdate casts the spell parts and shows the beam, and later updates only animate
 * it until beamTime elapses. The renderer's enabled flag doubles as the marker that the cast has
 * happened.
 */
#region

using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

#endregion
namespace TelreVo
{

	public class GodBeamSpellEntity : SpellEntity
	{
		public float  beamTime = 1f;
		/// <summary>
		/// Vertices per beam; the renderer holds verts * beamCount points, at least 2.
		/// </summary>
		public int    verts = 4;
		public float  startHeight = 0f;
		public int    beamCount = 1;

		public float width = 25f;
		public bool  grounded = false;
		public float chaos = 0; //random vertex offset
		public float widthVariation = 0; //max variation from width
		public AnimationCurve alpha = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		public Material mat;
		public Gradient colors;
		private float time = 0;
		public float waveSpeed = 10; //the speed the waves animate at
		public float waveChaos = 0.5f;
		public bool wavy = false; //should the lines be the same or wavy?
		private Vector3 targetHeightOffset = new Vector3();
		public MasterAudio.SoundType castSound;

		private List<SpellPart> Parts { get; set; }
		private Entity Target { get; set; }

		private Transform CacheTransform { get; set; }

		private Vector3 CastLocation = new Vector3();
		private LineRenderer beam;
		private Vector3 targetPos;
		private Vector3 sourcePos;

		public override void Initialize(Entity attacker, Entity target, SpellCaster caster, Spell spell, Vector3 location)
		{
			// Reset so the beam's lifetime counts from zero on each Initialize.
			time = 0f;

			// Grounded beams strike the target's centre; others strike half a tile above it.
			targetHeightOffset = grounded
				? Vector3.zero
				: (Vector3.up * Math.Isometric.Max3DTileToUnityTileHalf);

			base.Initialize(attacker, target, caster, spell, location);
			Attacker = attacker;
			Target = target;
			Parts = spell.Parts;
			CastLocation = location;

			CacheTransform = transform;
			CacheTransform.position = attacker.GetProjectilePoint();

			// create a beam object
			beam = GetComponent<LineRenderer>();
			// Reuses an existing LineRenderer on the object and adds one only if absent.
			if (beam == null)
			{
				beam = gameObject.AddComponent<LineRenderer>();
			}

			// Kept hidden until the first update; SimulationUpdate relies on this to cast exactly
			// once.
			beam.enabled = false;
			beam.sharedMaterial = mat;
			beam.SetWidth(width, width);
			beam.useWorldSpace = true;
			beam.SetVertexCount(Mathf.Max(2, verts * beamCount));
		}

		public override bool SimulationUpdate(float dt)
		{
			time += dt;
			// deleted trigger
			if (time > beamTime)
			{
				beam.enabled = false;
				return false;
			}

			// each update randomize the line width
			var widthChange = UnityEngine.Random.Range(-widthVariation, widthVariation);
			beam.SetWidth(width + widthChange, width + widthChange);

			// each update pick a random gradient color
			Color gradColor = colors.Evaluate(UnityEngine.Random.Range(0f, 1f));
			// Alpha follows the curve over normalized lifetime; e.g. time 0.5 of a beamTime of 1
			// samples alpha at 0.5.
			gradColor.a = alpha.Evaluate(time / beamTime);

			// set color
			beam.SetColors(gradColor, gradColor);

			targetPos = Target.WorldCentre + targetHeightOffset;
			Math.Isometric.WorldToPriorityPosition(ref targetPos);
			// The source is 4000 units straight above the sorted target point, so the beam is
			// vertical.
			sourcePos = targetPos + Vector3.up * 4000;

			Vector3 sub = targetPos - sourcePos;

			// cast once (only occurs the first time)
			if (!beam.enabled)
			{
				if (CameraShakeIntensityOnImpact > 0)
				{
					World.Instance.MainCamera.Shake(CameraShakeIntensityOnImpact);
				}
				Caster.SpawnHitVfx(targetPos + UnityEngine.Random.insideUnitSphere);
				CastSpellParts();
			}

			// activate beam
			beam.enabled = true;

			// loop verts and apply updates
			for (int i = 0; i < verts * beamCount; i++)
			{
				// index restarts at 0 for each beam: the first vertex sits at the source, the last
				// at the target, and the inner ones at index/verts along the way; e.g. verts 4
				// gives fractions 0.25 and 0.5 for indices 1 and 2.
				int index = i % verts;
				if (index == 0)
				{
					beam.SetPosition(i, sourcePos);
				}
				else if (index == (verts - 1))
				{
					beam.SetPosition(i, targetPos);
				}
				else
				{
					Vector3 newPos = sourcePos + sub * ((float)index / (float)verts);

					//make wavey
					if (wavy)
					{
						// The parity of i/index picks a sine offset on all axes or a cosine offset
						// on up only; for the first beam i equals index, so i/index is 1 and the
						// cosine branch runs.
						if ((i / index) % 2 == 0)
						{
							beam.SetPosition(i, newPos + Vector3.one * Mathf.Sin(-(Time.time * waveSpeed) + index) * chaos + UnityEngine.Random.insideUnitSphere * waveChaos);
						}
						else
						{
							beam.SetPosition(i, newPos + Vector3.up * Mathf.Cos(-(Time.time * waveSpeed) + index) * chaos + UnityEngine.Random.insideUnitSphere * waveChaos);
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

		private void CastSpellParts()
		{
			if (CameraShakeIntensityOnImpact > 0)
			{
				World.Instance.MainCamera.Shake(CameraShakeIntensityOnImpact);
			}

			MasterAudio.PlaySound(castSound, CastLocation);

			// Sound and shake still play when the target is gone; only the parts are skipped.
			if (Target.IsDestroyed)
			{
				return;
			}

			foreach (var part in Parts)
			{
				part.Cast(Attacker, Target, CastLocation);
			}
		}
	}
}
