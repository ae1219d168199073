/*
 * Reads a named locator position for the current frame of a sprite animation. It blends linearly
 * between the previous and current frames' stored locators by how far playback time lies between
 * their frame times.
 */
using UnityEngine;

using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Ninja.Animation
{
	public static class AnimationUtils
	{
		public static Vector3 GetLocatorInterp(exSpriteAnimation exSAnim, GameAnimationMeta animMeta, eEntityAssetId assetId, string animId, string locatorId, float angle)
		{
			exSpriteAnimState animState = exSAnim.GetCurrentAnimation();
			if (animState == null || animState.frameTimes.Count == 0)
				return Vector3.zero;

			float animTime = animState.clip.WrapSeconds(animState.time, animState.wrapMode);
			int frameIndex = exSAnim.GetCurFrameIndex();
			
			// base case
			if (frameIndex == 0 || animState.frameTimes.Count == 1)
			{
				Vector3 temp = Vector3.zero;
				animMeta.GetLocator(assetId, animId, locatorId, frameIndex, angle, out temp);
				
				return temp;
			}
			
			float prevTime = animState.frameTimes[frameIndex - 1];
			float nextTime = animState.frameTimes[frameIndex];
			
			// calculate difference factor
			float factor = (animTime - prevTime) / (nextTime - prevTime);
			
			Vector3 prevLocator = Vector3.zero;
			Vector3 nextLocator = Vector3.zero;
			animMeta.GetLocator(assetId, animId, locatorId, frameIndex - 1, angle, out prevLocator);
			animMeta.GetLocator(assetId, animId, locatorId, frameIndex, angle, out nextLocator);
			
			return Vector3.Lerp(prevLocator, nextLocator, factor);
		}
		
		/// <summary>
		/// Sums the first frameIndex entries of frameTimes. A frameIndex of 0 gives 0.
		/// </summary>
		public static float GetCumulativeTime(exSpriteAnimState animState, int frameIndex)
		{
			float time = 0f;
			for (int i = 0; i < frameIndex; i++)
				time += animState.frameTimes[i];
			
			return time;
		}
	}
}
