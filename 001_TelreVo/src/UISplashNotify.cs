/*
 * Shows a level-up or crystal-gain popup for a fixed time and then fades it out. ShowXP or
 * ShowCrystal activates the object, resets colours and message scale, restarts the timer and sets
 * the text. Update turns the background slowly and counts the timer down. At zero it starts
 * FadeOut, which lowers alpha and shrinks the message until the object is deactivated.
 */
using System.Collections;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class UISplashNotify : MonoBehaviour
{
    //-----------------------------------------------------------------------------
    private const float ShowDuration = 2f;
    /// <summary>
    /// Update counts this down only while it is non-negative and starts FadeOut when it reaches
    /// zero or below.
    /// </summary>
    private float showDuration;

    public Transform bgSprite;
    public UITextMeshShadow message;
    public exSprite crystal;
    public exSprite xp;
    public exSprite bg;
    public Color bgColor;
    private Transform messageTransform;

    //-----------------------------------------------------------------------------
    private void Start()
    {
        showDuration = ShowDuration;

        messageTransform = message.transform;

        exSpriteBase spriteBase = GetComponent<exSpriteBase>();
        // The sprite renders with the camera found by the name "2DCamera" at start.
        spriteBase.renderCamera = GameObject.Find("2DCamera").camera;
    }

    //-----------------------------------------------------------------------------
    private void Update()
    {
        // Turns 0.15 degrees per second about the view axis, even while the popup is waiting.
        bgSprite.Rotate(Vector3.forward, 0.15f * Time.deltaTime);
        if (gameObject.activeSelf && showDuration >= 0f)
        {
            showDuration -= Time.deltaTime;
            if (showDuration <= 0f)
            {
                StartCoroutine(FadeOut());
            }
        }
    }

    //-----------------------------------------------------------------------------
    public void ShowXP(int level)
    {
        gameObject.SetActive(true);
        bg.color = bgColor;

        xp.gameObject.SetActive(true);
        xp.color = Color.white;
        crystal.gameObject.SetActive(false);
        crystal.color = Color.white;
		message.transform.localScale = Vector3.one;
        showDuration = ShowDuration;
        string msg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_LEVEL_UP);
        message.SetText(msg + "\n" + level);
    }

    //-----------------------------------------------------------------------------
    public void ShowCrystal(int gain)
    {
        gameObject.SetActive(true);
        bg.color = bgColor;

        xp.gameObject.SetActive(false);
        xp.color = Color.white;
        crystal.gameObject.SetActive(true);
        crystal.color = Color.white;
		message.transform.localScale = Vector3.one;
        showDuration = ShowDuration;
        message.SetText("+" + gain);
    }

    IEnumerator FadeOut()
    {
        Color color = bg.color;
        // Alpha drops 0.05 each frame, so from an alpha of 1 the fade takes 20 frames, and the
        // message scale follows the clamped alpha.
        while (color.a > 0f)
        {
            color.a -= 0.05f;
            bg.color = color;
            xp.color = color;
            crystal.color = color;
			messageTransform.localScale = Vector3.one * Mathf.Clamp01(color.a);
            yield return new WaitForEndOfFrame();
        }
        gameObject.SetActive(false);

        yield return null;
    }
};
