/*
 * Tab control over a set of UIPanel pages. CreateButton clones the pageButton template once per
 * page, labels each clone with the page's pageName and wires its click to ShowPage. ShowPage
 * activates the chosen page and its border while deactivating the rest. pageButtons is indexed
 * like pages, and any slot whose page or button is missing stays null and is skipped. The preload
 * pair activates every page so each can run its preload hooks, then hides the pages and this
 * object again.
 */
#region Using Statements
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
#endregion

// Simple pagination info
public class UIPage : UIEntity
{
	public UIPageButton		pageButton = null;
	// Pages to control
	public UIPanel[]		pages = null;
	private	UIPageButton[]	pageButtons = null ;
	
	public int currPage { get; private set; }
	public float pageButtonPadding = 10.0f;
	
	// Based on the given pages, it will initial out all buttons for corresponding pages
	// NOTE: ClearButton() MUST BE CALLED before calling this function!
	public void CreateButton ()
	{
		if (pages == null)
			return;
		
		float extendX = 0.0f;
		pageButtons = new UIPageButton[pages.Length];
		
		for (int i = 0; i < pages.Length; i++)
		{
			UIPanel panel = pages[i];
			if (panel == null)
				continue;
			
			GameObject bgo = Instantiate(pageButton.gameObject) as GameObject;
			bgo.SetActive (true);
			bgo.transform.parent = this.gameObject.transform;
			bgo.name = "PageButton_" + panel.pageName;
			
			UIPageButton b = bgo.GetComponent<UIPageButton>();
			if (b == null)
				continue;
			pageButtons [i] = b;
			
			b.locId = panel.pageName;
            b.SetLabelFromLocId();
			b.pageId = i;
			b.evClick += OnClick;
			
			// Clones sit left to right from the template's position, each offset by the previous
			// widths plus pageButtonPadding. For example, a first button 80 wide with padding 10
			// puts the second at +90.
			Vector3 bpos = new Vector3(pageButton.transform.position.x + extendX, pageButton.transform.position.y, pageButton.transform.position.z);
			bgo.transform.position = bpos;
			
			extendX += b.GetSize ().x + pageButtonPadding;
		}
	}
	
	public void ClearButton ()
	{
		if (pageButtons != null)
		{
			for (int i = 0; i < pageButtons.Length; i ++)
			{
				if (pageButtons[i] != null)
					Destroy(pageButtons[i].gameObject);
				pageButtons[i] = null;
			}
			pageButtons = null;		
		}
	}

	public void ClearPages()
	{
		if (pages != null)
		{
			for (int i = 0; i < pages.Length; ++i)
			{
				if (pages[i] != null)
					pages[i].SetActive(false);
			}
			
			// After this, CreateButton and ShowPage return early until pages is set again.
			pages = null;
		}
	}
	
	public override string debugName ()
	{
		return "UIPage";
	}
	
	public override void Start ()
	{
		// Buttons made by an earlier CreateButton call are not duplicated.
		if (pageButtons == null)
			CreateButton();
	}
	
	public void OnClick (UIButton sender)
	{
		// Only buttons wired in CreateButton subscribe here, and they are UIPageButtons.
		UIPageButton button = (UIPageButton) sender;
		ShowPage(button.pageId);
	}

	public void StartPreLoadPages()
	{
        UniversalLogger.LogInfo("[UIPage] StartPreLoadPages");

		this.SetActive(true);

		if (pages == null)
			return;
		
		for (int i = 0; i < pages.Length; i++)
		{
			UIPanel panel = pages[i];
			if (panel == null)
				continue;
			
			panel.gameObject.SetActive(true);
			panel.OnStartPreLoad();
		}
	}
	
	public void EndPreLoadPages()
	{
		if (pageButtons == null)
			return;
		
		if (pages == null)
			return;
		
		for (int i = 0; i < pages.Length; i++)
		{
			UIPanel panel = pages[i];
			if (panel == null)
				continue;
			
			UIPageButton button = pageButtons[i];
			if (button == null)
				continue;
			
			panel.OnEndPreLoad();

			panel.gameObject.SetActive(false);
		}
		
		this.SetActive(false);
	}
	
	public void ShowPage (int pageId)
	{
		if (pageButtons == null)
			return;
		
		if (pages == null)
			return;
		
		// An out-of-range pageId is still stored and leaves every page hidden.
		currPage = pageId;
		
		for (int i = 0; i < pages.Length; i ++)
		{
			UIPanel panel = pages[i];
			if (panel == null)
				continue;
			
			UIPageButton button = pageButtons[i];
			if (button == null)
				continue;
			
			if (i == pageId)
			{
				button.SetBorder(true);
				panel.SetActive(true);
				panel.OnShow ();
			}
			else
			{
				button.SetBorder(false);
				panel.SetActive(false);
			}
		}
	}
}
