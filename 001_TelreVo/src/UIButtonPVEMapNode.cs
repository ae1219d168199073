/*
 * A PvE map node button that looks up its GameObject name in the progression data to get its map
 * id and localized title. Highlight switches between a selected look and a resting look. The
 * selected look plays a scale animation, sits 100 units further along negative z, and shows the
 * attack button and head art when available. The resting look shows trophies and a colored name.
 * Clicking the attack button loads the battle transition for this map.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Ninja.Game.Shared;

public class UIButtonPVEMapNode : UIButton
{
	public enum eMode
	{
		CAVE,
		PIT,
		DAILY,
	}
	public eMode Mode;
	public GameObject Cave;
	public GameObject CaveHead;
	public GameObject Pit;
	public GameObject PitHead;
	public GameObject PadLock;


	public GameObject Daily;
	public GameObject DailyHead;
	public GameObject DailyChallengeLabel;

	public UITextMeshShadow MapName;

	public UIButton AttackButton;
	
	public UITrophies Trophies;

	private static Vector3 NamePosSelected = new Vector3(130, 67, -2);
	private static Vector3 NamePosUnSelected = new Vector3(0, 67, -2);
	
	private float ScrollPos;

	public bool Available { get; set; }
	public int TrophyCount { get; set; }
	public eMapId MapId { get; private set; }
	
	private Vector3 StartLocalPosition;

	public override string debugName()  { return "ButtonPVEMapNode"; }

	// Use this for initialization
	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		// The GameObject's name must be a progression data key; it supplies both MapId and the
		// title.
		SetLabelFromObjectName();
		groupTransform = transform;
		StartLocalPosition = groupTransform.localPosition;
		
		// Any mode other than CAVE, including DAILY before SetDaily runs, shows the pit art.
		if(Mode == eMode.CAVE)
		{
			Pit.SetActive(false);
			Cave.SetActive(true);
		}
		else
		{
			Pit.SetActive(true);
			Cave.SetActive(false);
		}

		AttackButton.gameObject.SetActive(false);
		AttackButton.evClick += OnAttackClick;

		// Runs after StartLocalPosition is recorded, because the resting branch restores that
		// position.
		Highlight(false);
	}

	public void SetLabelFromObjectName()
	{
		var e = GameData.Instance.data.ProgressionData.Get(name);
		var text = GameData.Instance.data.Localization.Get(e.StringId);
		MapId = e.Id;
		
		MapName.SetText(text);
	}

	public void SetDaily()
	{
		Mode = eMode.DAILY;
		Pit.SetActive(false);
		Cave.SetActive(false);
		Daily.SetActive(true);
		DailyChallengeLabel.SetActive(true);
		
		if (!Available)
		{
			PadLock.SetActive(true);
		}
	}

	public void Highlight(bool on)
	{
		PadLock.SetActive(!Available);
		
		if (on)
		{
			StopAllCoroutines();
			StartCoroutine(Animate(CurveHelper.Instance.UIPVEMapNodeSelection));
			AttackButton.gameObject.SetActive(Available);
			Trophies.gameObject.SetActive(false);
			
			if (Available)
			{
				// An available selected node moves its name 130 units right; the resting branch
				// moves it back to x 0.
				MapName.transform.localPosition = NamePosSelected;
			}
			
			if (Mode == eMode.DAILY)
			{
				MapName.SetSkinColor(UITextMeshShadow.SkinColor.DailyYellow);
			}
			else
			{
				MapName.SetSkinColor(UITextMeshShadow.SkinColor.White);
			}
			MapName.SetText(MapName.GetText());
			
			if (Mode == eMode.PIT) PitHead.SetActive(Available);
			else if (Mode == eMode.CAVE) CaveHead.SetActive(Available);
			else DailyHead.SetActive(Available);
				
			// The resting branch puts the node back at exactly StartLocalPosition.
			groupTransform.localPosition = StartLocalPosition + Vector3.forward * -100;
		}
		else
		{
			transform.localScale = Vector3.one;
			AttackButton.gameObject.SetActive(false);

			if (Available)
			{
				MapName.transform.localPosition = NamePosUnSelected;
				MapName.SetSkinColor(UITextMeshShadow.SkinColor.Green);
				
				if (Mode == eMode.DAILY)
				{
					Trophies.gameObject.SetActive(false);
				}
				else
				{
					Trophies.gameObject.SetActive(true);
					Trophies.Set(TrophyCount);
				}
			}
			else
			{
				Trophies.gameObject.SetActive(false);
				MapName.SetSkinColor(UITextMeshShadow.SkinColor.Gray);
			}

			// Applied last, so a daily node's name stays yellow even when it is unavailable and
			// gray was set above.
			if (Mode == eMode.DAILY)
			{
				MapName.SetSkinColor(UITextMeshShadow.SkinColor.DailyYellow);
			}
			
			MapName.SetText(MapName.GetText());
			
			if (Mode == eMode.PIT) PitHead.SetActive(false);
			else if (Mode == eMode.CAVE) CaveHead.SetActive(false);
			else DailyHead.SetActive(false);

			groupTransform.localPosition = StartLocalPosition;
		}
	}

	public override bool OnTap(Vector2 pos)
	{
		return base.OnTap(pos);
	}

	private IEnumerator Animate(AnimationCurve curve)
	{
        float lengthSec = CurveHelper.Instance.GetDuration(curve);
        float t = 0.0f;
        while (t < lengthSec)
		{
            var val = curve.Evaluate(t);
            // Unlike the UIButton animation, this scales z as well.
            groupTransform.localScale = Vector3.one * val;
			
			t += Time.deltaTime;
			
			yield return new WaitForEndOfFrame();
		}

        groupTransform.localScale = Vector3.one * CurveHelper.Instance.GetLastValue(curve);
		
		yield return null;
	}

	private void OnAttackClick(object sender)
	{
		// A failed maintenance check stops the battle from loading.
		if (!UIAttackSelection.CheckMaintenanceWarning())
		{
			return;
		}
		
		GameStateManager.Instance.LoadPvETransition("Battle", false, MapId, UIAttackSelection.MapMode);
	}
}
