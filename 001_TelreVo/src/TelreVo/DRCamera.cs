/*
 * Isometric orthographic camera controller. Each Update runs three effects: a pan toward a target
 * set by Move or LookAt, an eased zoom toward a size set by AutoZoom, and a shake added to the
 * orthographic size once the intro zoom has enabled it. Every position change passes through
 * Constrain, which measures the camera and its viewport corners in the space of a hidden
 * CameraConstraint transform made in Awake and pulls the camera back toward the box given to
 * SetConstraint. Init must run before ListenerPosition or UpdateAudioListener, since it finds the
 * listener and sets the ground plane.
 */
namespace TelreVo
{
	using UnityEngine;
	using System.Collections;

	public class DRCamera : MonoBehaviour {
		public AnimationCurve YShake;
		/// <summary>
		/// shakeTimer starts equal to DurationSec so no shake plays until Shake resets it to zero.
		/// </summary>
		public float DurationSec = 0.5f;
		public float shakeTimer;
		private float intensity;
		public Camera cacheCamera;
		private Transform cacheTransform;
		public float MoveSpeed = 7f;

		private bool enable = false;
		private Plane raycastPlane;
		private Transform audioListenerTransform;
		public Transform constraintTransform;
		private Vector3 maxConstrainPoint;
		private Vector3 minConstrainPoint;
		private Vector3 moveStartPos;
		private Vector3 moveDirection;
		private float moveDist;
		private float currentMoveDist;
		private float zoomTarget;
		private float zoomTimer;
		private float zoomDuration;
		/// <summary>
		/// Lets SetZoom go this far below MinOrthoSize, so with MinOrthoSize 455 the smallest size
		/// is 255.
		/// </summary>
		private float zoomBuffer = 200f;

		/// <summary>
		/// Base size that the shake oscillates around and that AutoZoom eases away from.
		/// </summary>
		public float TargetOrthoSize { get; set; }
		public float MaxOrthoSize { get; private set; }
		public float MinOrthoSize { get; private set; }

		public void SetConstraint(Vector3 min, Vector3 max){
			minConstrainPoint = min;
			maxConstrainPoint = max;
		}

		public Vector3 ListenerPosition() {
			return audioListenerTransform.position - Vector3.up * 103f;	//HACK just to sink background music sound source under ground level
		}

		public void SetPosition(Vector3 pos, out bool wasContrained) {
			Constrain(pos, out wasContrained);
		}

		/// <summary>
		/// Adds delta, clamps to the range from MinOrthoSize minus zoomBuffer up to MaxOrthoSize,
		/// records the result as the target, and re-constrains, because a new size moves the
		/// viewport corners.
		/// </summary>
		public void SetZoom(float delta, out bool wasContrained) {
			cacheCamera.orthographicSize += delta;
			cacheCamera.orthographicSize = Mathf.Clamp(
				cacheCamera.orthographicSize, 
				MinOrthoSize - zoomBuffer, 
				MaxOrthoSize);
			TargetOrthoSize = cacheCamera.orthographicSize;

			Constrain(cacheTransform.position, out wasContrained);
		}

		private void Awake() {
			shakeTimer = DurationSec;

			cacheCamera = camera;
			cacheTransform = cacheCamera.transform;
			cacheTransform.position = new Vector3(4284.453f, 3904.144f, -2203.016f);
			TargetOrthoSize = cacheCamera.orthographicSize;
			// Screens wider than 16:10 or narrower than 5:8 get the smaller maximum size.
			if(cacheCamera.aspect > 16f/10f || cacheCamera.aspect < 5f/8f) {
				MaxOrthoSize = 1000f;
			} else {
				MaxOrthoSize = 1090f;
			}
			if (Environment.IsSmallScreen()) {
				MinOrthoSize = 300f;
			} else {
				MinOrthoSize = 455f;
			}

			intensity = 0;
			enable = false;

			// The constraint box is measured in this object's local space; Init later sets its
			// scale per world mode.
			GameObject go = new GameObject();
			go.name = "CameraConstraint";
			go.hideFlags = HideFlags.HideInHierarchy;
			constraintTransform = go.transform;
			constraintTransform.localPosition = new Vector3(343.2504f, -821.4869f, 1717.248f);
			constraintTransform.localRotation = Quaternion.Euler(50f, 135f, 0);
		}

		private void Start() {
			// Runs from Start, after Awake has set MaxOrthoSize, which the intro starts from.
			StartCoroutine(IntroZoomIn(2f));
		}

		public void Init() {
			audioListenerTransform = GameObject.Find("AudioListener").transform;
			raycastPlane = new Plane(Vector3.up, Vector3.zero);

      // Scaling the frame changes how far the min/max constraint points reach in world space.
      if(World.Instance.mode == World.eMode.PVE)
      {
        constraintTransform.localScale = new Vector3(41.5f, 41.5f, 35f);
      }
      else
      {
        constraintTransform.localScale = new Vector3(36.5f, 41.5f, 30f);
      }
		}

		public void SaveUserZoom() {
			if(cacheCamera != null) {
				Preferences.Instance.Set(Preferences.ePreferences.cameraZoom, cacheCamera.orthographicSize.ToString());
			}
		}

		private void Update() {
			// pushback
			if (currentMoveDist < moveDist) {
				// Distance travelled grows by MoveSpeed times GridX per second; the pan stops once
				// it reaches moveDist.
				currentMoveDist += MoveSpeed * TelreVo.Math.Isometric.GridX * Time.deltaTime;

				// The progress ratio is halved, so only the first half of the curve's domain is
				// used: with moveDist 100 and 50 travelled, the curve is read at 0.25, and the
				// result scales the full distance along moveDirection.
				float pushBackPct = CurveHelper.Instance.PushBackSpeed.Evaluate(currentMoveDist / moveDist * 0.5f);
				Vector3 newPos = moveStartPos + pushBackPct * moveDist * moveDirection;

				bool newPosIsOkay;
				Constrain(newPos, out newPosIsOkay);
			}

			// zoom
			if (zoomTimer < zoomDuration) {
				// Each frame closes half of the remaining gap, because SetZoom writes the new size
				// back into TargetOrthoSize: from 700 toward 500 the sizes run 600, 550, 525, for
				// one second, after which TargetOrthoSize is set to zoomTarget. SetZoom's clamp
				// still applies on each step.
				float diff = zoomTarget - TargetOrthoSize;
				float zoomAmount = diff * 0.5f;

				bool notUsed;
				SetZoom(zoomAmount, out notUsed);

				zoomTimer += Time.deltaTime;
				if (zoomTimer >= zoomDuration) {
					TargetOrthoSize = zoomTarget;
				}
			}

			// camera shake
			if (!enable) {
				return;
			}

			// Idle once the timer reaches the duration, which is also its state before any Shake
			// call.
			if (shakeTimer >= DurationSec) {
				return;
			}

			shakeTimer += Time.deltaTime;
			// Size is the target plus the curve value times intensity; on the last frame it is set
			// back to exactly the target.
			cacheCamera.orthographicSize = TargetOrthoSize + (YShake.Evaluate(shakeTimer) * intensity);

			if (shakeTimer >= DurationSec) {
				cacheCamera.orthographicSize = TargetOrthoSize;
				shakeTimer = DurationSec;
			}
		}

		public void LookAt(Entity e) {
			// relative to the camera plane
			Point2 camGridPos = World.Instance.GetCameraGridPosition();
			Vector3 currentPos = TelreVo.Math.Isometric.GridToWorld(camGridPos.x, camGridPos.y);
			Vector3 targetPos = e.WorldCentre;
			Vector3 diff = targetPos - currentPos;

			Move(diff);
		}

		public void Shake(float intensity) {
			shakeTimer = 0f;
			this.intensity = intensity;
		}

		private IEnumerator IntroZoomIn(float seconds) {
			float t = 0;

			// Intro eases from the maximum size to the saved zoom, or to 450 on small screens and
			// 700 otherwise.
			float fromOrthoSize = MaxOrthoSize;
			float toOrthoSize;
      if (Preferences.Instance.HasKey(Preferences.ePreferences.cameraZoom))
      {
				// The stored value is the string written by SaveUserZoom.
				toOrthoSize = float.Parse(Preferences.Instance.Get(Preferences.ePreferences.cameraZoom));
			} else {
        toOrthoSize = (Environment.IsSmallScreen()) ? 450f : 700f;
      }

			// t gains smoothDeltaTime divided by seconds each frame and SmoothStep eases both
			// ends, so a 2 second intro covers t from 0 to 1 over about two seconds.
			while (t <= 1f) {
				cacheCamera.orthographicSize = Mathf.Lerp(fromOrthoSize, toOrthoSize, Mathf.SmoothStep(0f, 1f, t));
				t += Time.smoothDeltaTime / seconds;
				yield return null;
			}

			OnCameraAnimEnd();
		}

		/// <summary>
		/// After the intro, shaking is enabled, the final size becomes the target, and the listener
		/// is placed.
		/// </summary>
		private void OnCameraAnimEnd() {
			enable = true;
			TargetOrthoSize = cacheCamera.orthographicSize;

			UpdateAudioListener();
		}

		public void AutoZoom(float targetSize) {
			zoomTarget = targetSize;
			zoomDuration = 1f;
			zoomTimer = 0f;
		}

		/// <summary>
		/// Only horizontal panning is kept, and resetting currentMoveDist starts the pan in the
		/// next Update.
		/// </summary>
		public void Move(Vector3 offset) {
			offset.y = 0;

			moveStartPos = cacheTransform.position;
			moveDirection = offset.normalized;
			moveDist = offset.magnitude;
			currentMoveDist = 0f;
		}

		private void Constrain(Vector3 newPos, out bool wasConstrained) {
			Constrain(newPos, out wasConstrained, true);
		}
		/// <summary>
		/// The camera is moved to newPos first, so ViewportToWorldPoint reports the corners for the
		/// new position. An axis is corrected only when the whole viewport lies past a box edge on
		/// it: left-bottom beyond max, or right-top before min. The camera is then placed half the
		/// corner span (diff) from that edge.
		/// </summary>
		private void Constrain(Vector3 newPos, out bool wasConstrained, bool updatePos) {
			Vector3 currentPos = cacheTransform.position;
			cacheTransform.position = newPos;
			Vector3 inversedNewPos = constraintTransform.InverseTransformPoint(newPos);

			Vector3 rightTop = cacheCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
			Vector3 inversedRightTop = constraintTransform.InverseTransformPoint(rightTop);

			Vector3 leftBottom = cacheCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
			Vector3 inversedLeftBottom = constraintTransform.InverseTransformPoint(leftBottom);

			Vector3 diff = (inversedLeftBottom - inversedRightTop) * 0.5f;

			wasConstrained = false;
      if (inversedLeftBottom.x > maxConstrainPoint.x) {
				inversedNewPos.x = maxConstrainPoint.x - diff.x;
				wasConstrained = true;
			}
      else if (inversedRightTop.x < minConstrainPoint.x) {
				inversedNewPos.x = minConstrainPoint.x + diff.x;
				wasConstrained = true;
			}

      if (inversedLeftBottom.z > maxConstrainPoint.z) {
				inversedNewPos.z = maxConstrainPoint.z - diff.z;
				wasConstrained = true;
			}
      else if (inversedRightTop.z < minConstrainPoint.z) {
				inversedNewPos.z = minConstrainPoint.z + diff.z;
				wasConstrained = true;
			}

			// With updatePos false, only the x and z tests run and the camera returns to where it
			// was, so the call only reports.
			if(updatePos) {
				// Local height is kept between 126 and 211.
				if (inversedLeftBottom.y > 211f) {
					inversedNewPos.y = 211f;
					wasConstrained = true;
				} else if (inversedRightTop.y < 126f) {
					inversedNewPos.y = 126f;
					wasConstrained = true;
				}


				if (wasConstrained) {
					cacheTransform.position = constraintTransform.TransformPoint(inversedNewPos);
				}
			} else {
				cacheTransform.position = currentPos;
			}
		}

		/// <summary>
		/// Dry run: reports whether newPos would be corrected without moving the camera.
		/// </summary>
		public bool WasConstrained(Vector3 newPos) {
			bool wasConstrained;
			Constrain(newPos, out wasConstrained, false);
			return wasConstrained;
		}

		public void UpdateAudioListener() {
			Vector3 screenCenter = Vector3.one * 0.5f;
			Ray ray = cacheCamera.ViewportPointToRay(screenCenter);

			// A ray from the viewport centre hits the y=0 plane. The listener goes above the hit
			// point, higher as the view zooms out: size 910 with MinOrthoSize 455 puts it 206
			// units up.
			float enter = Mathf.Infinity;
			if (raycastPlane.Raycast(ray, out enter)) {
				audioListenerTransform.position = ray.GetPoint(enter) + Vector3.up * (103f * cacheCamera.orthographicSize / MinOrthoSize);	//HACK just to sink background music sound source under ground level
			}
		}

	}
}
