/*
 * Holds per-animation metadata (frame origins, locator tracks, speed samples), animation event
 * times and per-level clip-name tables for entity assets. Every lookup is a linear search. GetMeta
 * matches a node and the node queries build on it; when nothing matches they return null, zero, -1
 * or an empty string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Ninja.Animation {
	[System.Serializable]
	public class AnimationMeta : ScriptableObject {
		public List<AnimationMetaSO> nodes = new List<AnimationMetaSO>();
		public List<AnimationEventSO> events = new List<AnimationEventSO>();
		public List<AnimationResourceMap> resource = new List<AnimationResourceMap>();

		
		public AnimationMetaSO GetMeta( eEntityAssetId name, string anim ) {
			// The asset enum is compared by its ToString name, so stored names must spell the enum
			// members exactly.
			return nodes.Find( delegate( AnimationMetaSO e ) { return e.name == name.ToString() && e.anim == anim; } );
		}
		public AnimationMetaSONode GetMetaNode( eEntityAssetId name, string anim ) {
			AnimationMetaSO node = GetMeta( name, anim );
			if ( node != null ) return node.properties;
			return null;
		}
		public bool GetLocator(eEntityAssetId name, string anim, string locator, int frame, float entityDirAngle, out Vector3 locatorOffset) {
			AnimationMetaSO node = GetMeta( name, anim );
			if ( node != null && node.GetLocator( locator, frame, out locatorOffset ) ) {
				// Rotates the offset about Y by the entity's angle minus the animation's authored
				// angle: authored 90, entity 180 turns it 90 degrees.
				locatorOffset = Quaternion.AngleAxis( entityDirAngle - node.orientation, Vector3.up) * locatorOffset;
				return true;
			}
			locatorOffset = Vector3.zero;
			return false;
		}
		public void GetSpeedExtractInterval(eEntityAssetId name, string anim, out float[] speedExtract, out float interval) {
			AnimationMetaSO node = GetMeta( name, anim );
			if ( node != null ) {
				speedExtract =  node.properties.speedExtract;
				interval =  node.properties.interval;
				return;
			}
			speedExtract = null; 
			interval =  0;
		}
		public Point2f GetSpriteOffset(eEntityAssetId name, string anim) {
			AnimationMetaSO node = GetMeta( name, anim );
			if ( node != null ) {
				// Returns only the first origin point.
				return node.properties.origin[0];
			}			
			return null;
		}
		/// <summary>
		/// Turns normalized origins into pixel offsets centred horizontally. With width 64 and
		/// height 32, the point (0.5, 0.25) becomes (0, -8). A coordinate above 10 is taken as
		/// already scaled and stops the loop.
		/// </summary>
		public void ApplyTextureScaleToOriginOffset( eEntityAssetId name, string anim, int width, int height ) {
			AnimationMetaSO node = GetMeta( name, anim );
			if ( node != null ) {
				foreach( Point2f pt in node.properties.origin ) {
					if ( pt.x > 10f || pt.y > 10f ){
						UniversalLogger.LogError( "Scale seems to already have been applied! Check dirty flag!" );
						return;
					}
					pt.x *= width; pt.y *= -height;
					pt.x -= (float)width/2;
				}
			}			
		}
		public float GetAnimationEventTime( eEntityAssetId name, eAnimation anim, eAnimationEvent eventId ) {
			AnimationEventSO evt = events.Find( delegate( AnimationEventSO e) {
				return e.assetId == name && e.anim == anim && e.eventId == eventId;
			});
			// -1 means there is no such event.
			if ( evt == null ) return -1.0f;
			return evt.time;
		}
		public string GetAnimationClipName( eEntityAssetId assetId, int level, eAnimation animId ) { //animation information
			AnimationResourceMap res = resource.Find( delegate( AnimationResourceMap r ) {
				return r.assetId == assetId && r.level == level;
			});
			if ( res == null ) return string.Empty;
			// The map is indexed by the eAnimation value, within its eleven slots.
			return res.map[ (int)animId ];
		}
	}

	[System.Serializable]
	public class AnimationMetaSO {
		public string name;
		public string anim;
		public AnimationMetaSONode properties;
		public float orientation;
		public bool GetLocator(string locator, int frame, out Vector3 spriteOffset) {
			AnimationMetaSOLocators loc = properties.locators.Find( delegate( AnimationMetaSOLocators e ) { return e.name == locator; });
			if ( loc == null ) {
				spriteOffset = Vector3.zero;
				return false;
			}
			// The frame is clamped into range: with 5 frames, frame 9 reads frame 4.
			frame = Mathf.Clamp( frame, 0, loc.frames.Count-1 );
			Point3f f = loc.frames[ frame ];
			spriteOffset.x = f.x; spriteOffset.y = f.y; spriteOffset.z = f.z;
			return true;
		}
	}

	[System.Serializable]
	public class AnimationMetaSONode {
		public float interval = 0.0f;
		public bool loop;
		public float[] speedExtract = null; //no speedExtract data in meta 
		public List<Point2f> origin = new List<Point2f>();
		public List<AnimationMetaSOLocators> locators = new List<AnimationMetaSOLocators>();
	}
	
	[System.Serializable]
	public class AnimationMetaSOLocators {
		public string name;
		public List<Point3f> frames = new List<Point3f>();
	}
}
