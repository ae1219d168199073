/*
 * Extends the health bar with two attack-mode icons; ShowModeIcon keeps exactly one of them
 * active.
 */
using UnityEngine;

public class UIAmmoBar : UIHealthbar
{
    [SerializeField]
    private GameObject iconAttackModeNormal;

    [SerializeField]
    private GameObject iconAttackModeAlt;

	public UIAmmoBar()
	{

	}

	public void ShowModeIcon(bool isAltMode)
	{
        iconAttackModeAlt   .SetActive(isAltMode);
        iconAttackModeNormal.SetActive(!isAltMode);
	}

}
