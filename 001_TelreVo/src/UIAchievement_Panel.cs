/// <summary>
/// Builds a flat list of achievement rows from game data, one per valid base achievement and
/// grouped under its category in category-table order, and hands them to the UIVListDynamic base by
/// count and index. Show first measures every localized achievement-type description through the
/// item template into a width dictionary shared by all items, then rebuilds the rows and calls the
/// base Show. Clear empties that shared dictionary before the base clears. RecalcTrophyCount walks
/// the base list's live entries and refreshes the category header on each row that opens a
/// category.
/// </summary>
public class UIAchievement_Panel : UIVListDynamic
{
	/// <summary>
	/// Filled only by Show and read by index in CreateItem, so its order decides both display order
	/// and which row carries isFirst.
	/// </summary>
	public System.Collections.Generic.List<UIAchievement_Panel.AchieveItem>	_items					= new System.Collections.Generic.List<UIAchievement_Panel.AchieveItem>();

	public UIAchievement_Panel() : base()
	{
	}

	/// <summary>
	/// One list row, pairing a base achievement with the category it belongs to.
	/// </summary>
	public class AchieveItem
	{
		public TelreVo.Ninja.Game.Shared.PlayerAchievementCategory	catData;
		public TelreVo.Ninja.Game.Shared.PlayerAchievementBase	baseData;
		/// <summary>
		/// True only for the first base of its category, scanning the base table in order; marks
		/// rows that show the category header.
		/// </summary>
		public bool	isFirst;

		public AchieveItem() : base()
		{
		}
	}


	public override string debugName()
	{
		return "UIAchievement_Panel";
	}

	public override int NumbersOfItem()
	{
		return this._items.Count;
	}

	/// <summary>
	/// idx must be a valid index into _items. The pooled object is reparented under this list and
	/// named after the achievement; if it lacks UIAchievement_Item, no data is set and null is
	/// returned.
	/// </summary>
	public override UIEntity CreateItem(int idx)
	{
		UIAchievement_Panel.AchieveItem achieveItem = this._items[idx];
		UnityEngine.GameObject gameObject = this.GetItemFromPool();
		gameObject.SetActive(true);
		gameObject.transform.parent = base.transform;
		gameObject.name = "Achievement_" + achieveItem.baseData.name;
		UIAchievement_Item component = gameObject.GetComponent<UIAchievement_Item>();
		if (component != null)
		{
			component.SetData(achieveItem.catData, achieveItem.baseData, achieveItem.isFirst);
		}
		return component;
	}

	/// <summary>
	/// Rows without a live entity or without UIAchievement_Item are skipped; only rows flagged as
	/// first of their category are refreshed.
	/// </summary>
	public void RecalcTrophyCount(TelreVo.Ninja.Game.Shared.PlayerAchievementCategoryId catId)
	{
		System.Collections.Generic.List<UIVListDynamic.ListItem>.Enumerator enumerator = this._itemList.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				UIVListDynamic.ListItem current = enumerator.Current;
				if (!(current.entity == null))
				{
					UIAchievement_Item component = current.entity.GetComponent<UIAchievement_Item>();
					if (!(component == null))
					{
						if (component._isFirst)
						{
							component.SetCategoryUIByData();
						}
					}
				}
			}
		}
		finally
		{
			enumerator.Dispose();
		}
	}

	public override void Clear()
	{
		// dictTextDetail is static, so this empties the widths shared by every item; Show fills it
		// again.
		UIAchievement_Item.dictTextDetail.Clear();
		base.Clear();
	}

	public override void Show()
	{
		GameData.Data data = GameData.Instance.data;
		TelreVo.Ninja.Game.Shared.PlayerAchievementCategory[] data2 = data.PlayerAchievementCategoryData.data;
		TelreVo.Ninja.Game.Shared.PlayerAchievementBase[] data3 = data.PlayerAchievementBaseData.data;
		TelreVo.Ninja.Game.Shared.PlayerAchievementType[] data4 = data.PlayerAchievementTypeData.data;
		TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
		// The template is shown only for this font and measuring pass and hidden again once every
		// type description is measured.
		this.itemObject.SetActive(true);
		UIAchievement_Item component = this.itemObject.GetComponent<UIAchievement_Item>();
		if (component != null)
		{
			component.textDetail.ChangeFont();
			for (int i = 0; i < data4.Length; i++)
			{
				TelreVo.Ninja.Game.Shared.PlayerAchievementType playerAchievementType = data4[i];
				component.textDetail.StringWidthToDict(UIAchievement_Item.dictTextDetail, localization.Get(playerAchievementType.desc));
			}
		}
		this.itemObject.SetActive(false);
		// Emptied first so a repeated Show rebuilds rather than appends.
		this._items.Clear();
		for (int j = 0; j < data2.Length; j++)
		{
			TelreVo.Ninja.Game.Shared.PlayerAchievementCategory playerAchievementCategory = data2[j];
			// Categories whose id is NULL or the enum's default value get no rows; base entries
			// are filtered the same way below.
			if (playerAchievementCategory.catId != TelreVo.Ninja.Game.Shared.PlayerAchievementCategoryId.NULL)
			{
				if (playerAchievementCategory.catId != default(TelreVo.Ninja.Game.Shared.PlayerAchievementCategoryId))
				{
					// Reset per category. With categories A, B and bases a1(A), b1(B), a2(A), the
					// rows come out as a1 (first), a2, b1 (first).
					bool isFirst = true;
					for (int k = 0; k < data3.Length; k++)
					{
						TelreVo.Ninja.Game.Shared.PlayerAchievementBase playerAchievementBase = data3[k];
						if (playerAchievementBase.baseId != TelreVo.Ninja.Game.Shared.PlayerAchievementBaseId.NULL)
						{
							if (playerAchievementBase.baseId != default(TelreVo.Ninja.Game.Shared.PlayerAchievementBaseId))
							{
								if (playerAchievementCategory.catId == playerAchievementBase.catId)
								{
									UIAchievement_Panel.AchieveItem achieveItem = new UIAchievement_Panel.AchieveItem();
									achieveItem.catData = playerAchievementCategory;
									achieveItem.baseData = playerAchievementBase;
									achieveItem.isFirst = isFirst;
									this._items.Add(achieveItem);
									isFirst = false;
								}
							}
						}
					}
				}
			}
		}
		// Called after _items is complete, so the base sees the new count.
		base.Show();
	}
}
