/*
 * One login reward tile. PlayAnimation shows the stamp and starts the scale curve. Update then
 * waits for GetTime to return -1, disables the curve, and asks the login reward dialog to send its
 * claim command.
 */
using UnityEngine;

public class UILoginReward_Item : UIEntity
{
    public UIResourceLabel resourceLabel;
    public UITextMeshShadow label;
    public exSprite stamp;
    public UIScaleCurve curve;
    private bool isPlayingAnimation;

    public override string debugName() { return "UILoginReward_Item"; }

    public void Update()
    {
        if (!isPlayingAnimation) 
            return;
        
        if (curve.GetTime() == -1)
        {
            curve.enabled = false;
            isPlayingAnimation = false;
            UIMain.Instance.loginReward.SendClaimCommand();
        }
    }

    public void PlayAnimation()
    {
        stamp.gameObject.SetActive(true);
        curve.enabled = true;
        curve.Play();
        isPlayingAnimation = true;
    }
}
