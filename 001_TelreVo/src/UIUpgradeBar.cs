/*
 * Holds the two progress bars, icon and label that UIUpgrade fills for each stat row.
 */
using UnityEngine;

public class UIUpgradeBar : UIEntity {

    // component
    public UIProgressBar pbCurr;
    public UIProgressBar pbNext;
    public exSprite icon;
    public UITextMeshShadow text;

    public override string debugName() { return "UIUpgradeBar"; }
}
