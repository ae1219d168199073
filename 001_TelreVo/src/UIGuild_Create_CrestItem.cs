/*
 * One selectable crest button: Set renames the object, paints its sprite when one is present and
 * stores the id the crest list reads on click.
 */
using UnityEngine;


public class UIGuild_Create_CrestItem : UIButton
{

	public override string debugName ()
	{
		return "UIGuild_Create_CrestItem";
	}

	public int CrestId { get; set; }


	public void Set (int cid)
	{
		gameObject.name = "Crest_" + cid;

		exSprite sp = GetComponent<exSprite>();
		if (sp != null) {
			UIGuildCrest.Set(sp, cid);
		}

		CrestId = cid;
	}


}
