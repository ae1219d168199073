/*
 * Keeps an entity's hit points as two pools, base and bonus, each with its own maximum; Amount and
 * Max are their sums. Add sends negative values to Deduct, which drains base first and spills the
 * rest into bonus, while positive values fill base and overflow into bonus, each clamped. A health
 * bar exists only when the constructor's condition holds, so Initialize and DisplayHealthbar skip
 * it when absent.
 */
using UnityEngine;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

public class EntityHealth
{
	float baseMax;
	float baseAmount;
	float bonusMax;
	float bonusAmount;

	UIHealthbar healthBar;
	bool IsEnemy;
	bool IsBuilding;
	
	public EntityHealth(Entity parent, GameObject healthBarTemplate)
	{
        // && binds tighter than ||, so the bar is made when a world exists in a non-NORMAL mode,
        // or when the tutorial is incomplete.
        if (World.Instance != null && World.Instance.mode != World.eMode.NORMAL || !Player.Instance.UserState.IsTutorialComplete())
		{
			GameObject obj = Object.Instantiate(healthBarTemplate) as GameObject;
			healthBar = obj.GetComponent<UIHealthbar>();
			healthBar.transform.parent = parent.Representation.transform;
		}

		// Height
		float height = 0;
		if (eEntityAssetIdEnums.IsBuildings(parent.assetId))
		{
			height = parent.mGroundSizeX * Isometric.Max3DTileToUnityTile * 0.5f ;
			IsBuilding = true;
		}
		else
		{
			height = parent.Representation.exSprite.height;
			IsBuilding = false;
		}

		// Check whether we are the enemy
		IsEnemy = Player.Instance.GetPlayerBattleId(Player.Instance.UserState) != parent.OwnerId;

		if (null != healthBar)
			healthBar.transform.localPosition = Vector3.up * height;
	}

	public float Amount 
	{ 
		get { return baseAmount + bonusAmount; }
	}

	public bool IsFull { get { return Max == Amount; } }

	public float Max 
	{ 
		get { return baseMax + bonusMax; }
	}
	
	public void Initialize()
	{
		if (null != healthBar)
			healthBar.Initialize(IsEnemy, IsBuilding);
	}

	/// <summary>
	/// Limit at zero
	/// </summary>
	public void SetZero()
	{
		baseAmount = bonusAmount = 0;
	}

	/// <summary>
	/// Limit at max
	/// </summary>
	public void SetMax()
	{
		baseAmount = baseMax;
		bonusAmount = bonusMax;
	}

	public void DisplayHealthbar()
	{
		if (null != healthBar)
			healthBar.Show(Amount / Max, false);
	}

	private void Deduct(float amount)
	{
		// Deduct but limit at zero
		if (this.Amount < amount)
		{
			this.baseAmount = this.bonusAmount = 0;
			return;
		}

		// add the amount.  does not exceed max
		float newBase = this.baseAmount + amount;
		// Loss spills from base into bonus: base 10, bonus 5, amount -12 gives newBase -2, base 0,
		// bonus 3.
		this.baseAmount = Mathf.Clamp(this.baseAmount + amount, 0, this.baseMax);
		
		if (newBase < 0)
			this.bonusAmount = Mathf.Clamp(this.bonusAmount + newBase, 0, this.bonusMax);
	}

	public void Add(float amount)
	{
		if (amount < 0)
		{
			Deduct(amount);
			DisplayHealthbar();
			return;
		}

		// add the amount.  does not exceed max
		float oldBase = this.baseAmount + amount;
		// Overflow past baseMax goes to bonus: baseMax 100, base 90, bonus 0, adding 15 gives base
		// 100 and bonus 5.
		float amountLeft = oldBase - this.baseMax;
		this.baseAmount = Mathf.Clamp(oldBase, 0, this.baseMax);
		
		if (amountLeft > 0)
			this.bonusAmount = Mathf.Clamp(this.bonusAmount + amountLeft, 0, this.bonusMax);

		DisplayHealthbar();
	}

	public void SetMin()
	{
		baseAmount = 1;
		bonusAmount = 0;
	}

	/// <summary>
	/// This method set both the maximum and the current health
	/// </summary>
	public void Set(float baseHealth, float bonusHealth, bool onlymax)
	{
		this.baseMax = baseHealth;
		this.bonusMax = bonusHealth;

		// With onlymax, current amounts are left as they are, even if they are above the new
		// maximums.
		if (onlymax)
			return;

		this.baseAmount = baseHealth;
		this.bonusAmount = bonusHealth;
	}

	/// <summary>
	/// This method sets the current health, limited to the maximum
	/// </summary>
	public void SetCurrent(float newAmount, float bonusHealth)
	{
		this.baseAmount = Mathf.Clamp(newAmount, 0, this.baseMax);
		this.bonusAmount = Mathf.Clamp(bonusHealth, 0, this.bonusMax);		
	}
	
	public void AppendBonusMultiplier(float multiplierToBase)
	{
		if (multiplierToBase == 1.0f) { return; }
		
		// Extra max from scaling baseMax goes to both bonus max and bonus amount: multiplier 1.5
		// with baseMax 100 adds 50 to each.
		var amountChange = multiplierToBase * baseMax - baseMax;
		bonusMax += amountChange;
		bonusAmount += amountChange;
	}

}
