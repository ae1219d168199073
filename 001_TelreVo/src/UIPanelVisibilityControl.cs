/*
 * Shows a panel group with a scale-up animation driven by CurveHelper's UIPanelOpen curve. It
 * sends OnPreShow before the animation and OnShow after it; Hide simply deactivates the group.
 */
using UnityEngine;
using System.Collections;

public class UIPanelVisibilityControl : MonoBehaviour
{
    private Transform groupTransform = null;
    private exScreenPosition[] positioners = null;

    void Start()
    {
        EnsureTransform();
    }

    private void EnsureTransform()
    {
        if (groupTransform == null)
            groupTransform = gameObject.transform;

        if (positioners == null)
        {
            positioners = GetComponentsInChildren<exScreenPosition>();
            foreach (exScreenPosition ep in positioners)
            {
                // Each child positioner gets one forced LateUpdate and is then disabled. This
                // happens once per component lifetime because positioners is cached.
                ep.SendMessage("LateUpdate");
                ep.enabled = false;
            }
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Show may run before Start on an inactive object, so the cache is filled here too.
        EnsureTransform();
        // Stops an earlier animation so that two animations never drive the scale at once.
        StopAllCoroutines();
        StartCoroutine(Animate(CurveHelper.Instance.UIPanelOpen));
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    IEnumerator Animate(AnimationCurve curve)
    {
        gameObject.SendMessage("OnPreShow", SendMessageOptions.DontRequireReceiver);

        float lengthSec = CurveHelper.Instance.GetDuration(curve);

        float t = 0;
        while (t < lengthSec)
        {
            groupTransform.localScale = Vector3.one * curve.Evaluate(t);
            t += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Snaps to full scale, because the loop stops at the last sampled time.
        groupTransform.localScale = Vector3.one;
        gameObject.SendMessage("OnShow", SendMessageOptions.DontRequireReceiver);

        yield return null;
    }
}
