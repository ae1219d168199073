/*
 * Steps through a list of strings with left and right buttons, showing the chosen entry on a label
 * and, if a sprite is wired, a matching atlas sprite. Set fills the list and selects entry 0;
 * every selection path goes through Select(int), which wraps or clamps the index and then raises
 * onSelected.
 */
using UnityEngine;

public class UISelection : UIEntity {

	public UISelection()
	{
        current = 0;
	}

	public override void Start() {
		base.Start();
		// The buttons must be assigned before Start runs, because handlers are added here without
		// a null check.
		btnLeft.evClick += OnLeft;
		btnRight.evClick += OnRight;
	}

    public int Count()
    {
        return list == null ? 0 : list.Length;
    }

	public delegate void OnSelectionHandler(string sel_str);

	public OnSelectionHandler onSelected;

	// UI wire
	public UIButton btnLeft;
	public UIButton btnRight;
	public UITextMeshShadow label;

	public exSprite sprite;

	public bool loop = false; // go back again


	private string[] list;
	
	private exAtlas atlas;
	private string[] spList;

	public int current
	{
		get;
		private set;
	}

	public void Set(string[] ls)
	{
		list = ls;
        
        Select(0);
	}

	public void SetSprite(exAtlas a,string[] ls)
	{
		atlas = a;
		spList = ls;
	}		
	
	public void OnLeft(UIButton sender)
	{
		current--;
		Select(current);
	}
	
	public void OnRight(UIButton sender)
	{
		current++;
		Select(current);
	}

    public void Select(string str){
		if(list == null) return;
        if (list.Length <= 0) return;
        for(int i=0;i<list.Length;i++) {
            // Exact match, first hit wins; an unknown string leaves the selection as it was.
            if(str == list[i]) {
                Select(i);
                return;
            }
        }
    }

	public void Select(int idx)
	{
		if(list == null) return;
        if(list.Length <= 0) return;
		// With loop, any index below zero goes to the last entry and any at or past the end goes
		// to 0. Without it, with 3 entries, OnRight at index 2 clamps back to 2 and still raises
		// onSelected.
		if(loop) {
			if (idx < 0) idx = list.Length - 1;
			else if (idx >= list.Length) idx = 0;
		} else {
	       	idx = Mathf.Clamp(idx,0,list.Length-1);
		}
		
		label.SetText(list[idx]);
		current = idx;

		if (onSelected != null) onSelected(list[idx]);

		if(sprite != null)
		{
			// Needs SetSprite called with a name list parallel to the selection list whenever
			// sprite is assigned; a name missing from the atlas hides the sprite.
			int spIdx = atlas.GetIndexByName(spList[idx]);
			if(spIdx < 0)
			{
				sprite.gameObject.SetActive(false);
			}
			else
			{
				sprite.gameObject.SetActive(true);
				sprite.SetSprite(atlas, spIdx);
			}
		}
	}

    public string GetText()
    {
        // Returns the label's current text, not an entry read from the list.
        return label.GetText();
    }
}
