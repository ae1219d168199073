/*
 * Stores speed curves and orientation counts for each asset and animation name as a list in a
 * ScriptableObject asset. Both add methods find or create the matching node, so repeated calls
 * update a single entry, and Get reads it back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Ninja.Animation {
	[System.Serializable]
	public class AnimationExtractSpeedMeta : ScriptableObject {
		public List<AnimationExtractSpeedMetaSO> nodes = new List<AnimationExtractSpeedMetaSO>();

		public void AddUpdate( eEntityAssetId name, string animname, float[] speedFrames, float interval ) {
			AnimationExtractSpeedMetaSO node = nodes.Find( delegate( AnimationExtractSpeedMetaSO e ) { return e.name == name && e.animname == animname; });
			if ( node == null ) { node = new AnimationExtractSpeedMetaSO(name, animname); nodes.Add( node ); }
			// Keys are added to the node's existing curve, which is not cleared first.
			node.SetCurve( speedFrames, interval );
		}
		public void AddUpdateOrientationCount( eEntityAssetId name, string animname, int count ) {
			AnimationExtractSpeedMetaSO node = nodes.Find( delegate( AnimationExtractSpeedMetaSO e ) { return e.name == name && e.animname == animname; });
			if ( node == null ) { node = new AnimationExtractSpeedMetaSO(name, animname); nodes.Add( node ); }
			node.orCount = count;
		}
		public AnimationCurve Get( eEntityAssetId name, string anim, out int orientationCount ) {
			AnimationExtractSpeedMetaSO node = nodes.Find( delegate( AnimationExtractSpeedMetaSO e ) { return e.name == name && e.animname == anim; });
			// When no entry matches, the curve is null and the orientation count is 1.
			orientationCount = 1;
			if ( node != null ) {
				orientationCount = node.orCount;
				return node.curve;
			}
			return null;
		}
	}

	[System.Serializable]
	public class AnimationExtractSpeedMetaSO {
		public eEntityAssetId	name;
		public string			animname;
		public AnimationCurve	curve;
		public int				orCount;

		public AnimationExtractSpeedMetaSO(eEntityAssetId name, string animname) {
			this.name = name; this.animname = animname;
			curve = new AnimationCurve();
		}

		/// <summary>
		/// Samples are spaced evenly: [1, 2, 3] with interval 0.1 give keys at 0, 0.1 and 0.2.
		/// </summary>
		public void SetCurve( float[] speedFrames, float interval ) {
			float time = 0;
			foreach( float f in speedFrames ) {
				curve.AddKey( time, f );
				time += interval;
			}
		}
	}
}
