/*
 * Shows a replay's result screen. Show closes any modal popup and hides the animated sections. It
 * fills the trophies, nameplates, deployed units, loot, rating and damage from the BattleResult,
 * then sets the state to Trophies. Update then walks through a staged reveal: each stage plays one
 * section's scale curve, parks the state in Wait and lets DelaySetState move to the next stage
 * after a short delay. The last stage slides the ok and play-again buttons in, and play again
 * reloads the replay by replayId.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIReplayResult : UIEntity
{
	private const float ShowInterval = 0.8f;

	public UITextMeshShadow attackerName;
	public UITextMeshShadow attackerGuildName;
	public exSprite		attackerGuildCrest;
	
	public UITextMeshShadow defenderName;
	public UITextMeshShadow defenderGuildName;
	public exSprite		defenderGuildCrest;
	
	public UITextMeshShadow lootLabel;
	
	public UITextMeshShadow lootGold;
	public UITextMeshShadow lootEssence;
	public UITextMeshShadow lootRainbowEssence;
	public UITextMeshShadow lootValor;
	public UITextMeshShadow lootGoldAttacker;
	public UITextMeshShadow lootEssenceAttacker;
	public UITextMeshShadow lootRainbowEssenceAttacker;
	public UITextMeshShadow lootValorAttacker;
	
	public UIScaleCurve lootObject;
	public UIScaleCurve nameplates;
	
	public UIRatingIcon defenderRatingIcon;
	public UIRatingIcon attackerRatingIcon;
	
	
	public UITextMeshShadow pDestroyedLabel;
	public UITextMeshShadow pDestroyed;
	
	public UITextMeshShadow unitsLabel;
	public UIScaleCurve unitsObject;
	public UIAlignHorizontal unitsGroup;
	public GameObject	unitsMedalTemplate;
	
	public GameObject[] trophiesOn;
	public GameObject[] trophiesOff;
	public UIScaleCurve trophiesObject;

	public UIButton ok;
	public UIButton playAgain;
	
	public int replayId;
	
	private IEnumerator PlaySound( MasterAudio.SoundType sound, float delay, Vector3 pos )
	{
		yield return new WaitForSeconds( delay );
		MasterAudio.PlaySound( sound, pos );
	}
	
	private void PlayAgain( UIButton sender )
	{
		GameStateManager.Instance.LoadReplayTransition( replayId );
	}
	
	public void Show( BattleResult result )
	{
		// close modal popup
		UIMessageBox msgBox = GUIController.Instance.ModalPopup;
		if(null != msgBox && msgBox.activeSelf())
			msgBox.Close();
		
		// Keep a single subscription of this handler across Show calls.
		playAgain.AddUniqueEventHandler(PlayAgain);
		
		lootObject.gameObject.SetActive( false );
		trophiesObject.gameObject.SetActive( false );
		unitsObject.gameObject.SetActive( false );
		
		unitsLabel.gameObject.SetActive( false );
		
		// Starting at Trophies makes the next Update begin the reveal from its first stage.
		state = eShowState.Trophies;
		
		gameObject.SetActive( true );
		
		if( IsVictory( result ) )
		{
			SetVictory( result.Stars );
		}
		else
		{
			SetDefeat();
		}
		
		// The local player is shown as the attacker and the map owner as the defender.
		SetNameplates( Player.Instance.UserState.Summary, Player.Instance.MapState.Summary );
		
		CreateUnitsDeployedIcon( result.DeployInfos );
		
		// The attacker fields show what was stolen, and the others show what was available on the
		// map.
		lootGoldAttacker.SetText( result.StolenGoldDustInt.ToString() );
		lootEssenceAttacker.SetText( result.StolenEssenceInt.ToString() );
		lootRainbowEssenceAttacker.SetText( result.StolenREssenceInt.ToString() );
		lootGold.SetText( result.AvailGoldDust.ToString() );
		lootEssence.SetText( result.AvailEssence.ToString() );
		lootRainbowEssence.SetText( result.AvailREssence.ToString() );
		
		SetRating( result );
		
		pDestroyedLabel.SetText( GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_TOTAL_DAMAGE ) );
						
		// F0 rounds to a whole number, so 67.6 shows as 68%.
		string percentage = string.Format( "{0:F0}%", result.GetWorldPercentageDestroyed() );
		pDestroyed.SetText( percentage );
		
		unitsLabel.SetText( GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_TROOPS_USED ) );

		lootLabel.SetText( GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_WHAT_YOU_GOT ) );
	}
	
	private void SetRating( BattleResult result )
	{
		// A negative delta turns the attacker's number red; otherwise the defender's number is
		// red.
		if( result.RatingDelta < 0 )
		{
			lootValorAttacker.SetSkinColor( UITextMeshShadow.SkinColor.Red );
			lootValor.SetSkinColor( UITextMeshShadow.SkinColor.Valor );
		} 
		else 
		{
			lootValorAttacker.SetSkinColor( UITextMeshShadow.SkinColor.White );
			lootValor.SetSkinColor( UITextMeshShadow.SkinColor.Red );
		}
		
		lootValorAttacker.SetText( result.RatingDelta.ToString() );
		// The defender shows the negated delta, so a delta of 12 shows 12 for the attacker and -12
		// for the defender.
		lootValor.SetText( (-result.RatingDelta).ToString() );
	}
	
	private void SetGuildIcon( exSprite guildIcon, PlayerSummaryDto summary )
	{
		// Without a crest sprite there is nothing to show or hide.
		if( guildIcon == null )
			return;
		
		// A missing summary or an empty guild id hides the crest instead of setting it.
		if( summary == null )
		{
			guildIcon.gameObject.SetActive( false );
			return;	
		}
		
		if( string.IsNullOrEmpty( summary.GuildId ) )
		{
			guildIcon.gameObject.SetActive( false );
			return;	
		}
		
		guildIcon.gameObject.SetActive( true );
		
		UIGuildCrest.Set( guildIcon, summary.GuildCrest );
	}
	
	private void SetNameplates( PlayerSummaryDto attackerSummary, PlayerSummaryDto defenderSummary )
	{
		attackerName.SetText( attackerSummary.Name );
		attackerGuildName.SetText( attackerSummary.GuildName );
		SetGuildIcon( attackerGuildCrest, attackerSummary );
		defenderRatingIcon.Set( defenderSummary.Rating );
		
		defenderName.SetText( defenderSummary.Name );
		defenderGuildName.SetText( defenderSummary.GuildName );
		SetGuildIcon( defenderGuildCrest, defenderSummary );
		attackerRatingIcon.Set( attackerSummary.Rating );
	}

	/// <summary>
	/// Adds one medal per deploy entry, in place of an earlier replay's. Levels come from the
	/// current inventory and research, not from the battle. Types other than char, spell and build
	/// keep the template's look.
	/// </summary>
	private void CreateUnitsDeployedIcon( List<DeployInfoDto> deployment )
	{
		ResearchStateDto research = Player.Instance.UserState.Dto.Inventory.ResearchState;
		unitsGroup.Clear();
		
		foreach( DeployInfoDto deployed in deployment )
		{
			eItemTypeId type = (eItemTypeId)deployed.Type;
					
			// Each medal is a fresh copy of the template, and the switch below sets it up.
			GameObject obj = Instantiate( unitsMedalTemplate ) as GameObject;
			UIUnitDeployedIcon uiMedal = obj.GetComponent<UIUnitDeployedIcon>();
			
			switch( type )
			{
			case eItemTypeId.ITY_CHAR:
				{
					eEntityAssetId charId = (eEntityAssetId)deployed.Id;
					
					var dto = Player.Instance.UserState.Dto.Inventory;
					// Heroes take their level from their hero entry in the inventory, and other
					// characters take it from research.
					int level = eEntityAssetIdEnums.IsHeroes( charId ) ? 
								TelreVo.Ninja.Game.Shared.HeroHelper.GetHero( dto, charId ).Level : ResearchHelper.GetCharLevel( charId, research );
					
					uiMedal.SetChar( charId, deployed.Count, level );
				}
				break;
			case eItemTypeId.ITY_SPELL:
				{
					eSpellId orbId = (eSpellId)deployed.Id;
					int level = ResearchHelper.GetAvailableSpellLevel( orbId, research );
					
					uiMedal.SetOrb( orbId, deployed.Count, level );
				}
				break;
			case eItemTypeId.ITY_BUILD:
				uiMedal.SetGuildFort();
				break;
			}
			
			unitsGroup.Add( obj );
		}
		
		unitsGroup.Arrange();
	}
	
	/// <summary>
	/// Runs after the given number of seconds and moves the state out of Wait to the given stage.
	/// </summary>
	private IEnumerator DelaySetState( float time, eShowState state )
	{
		yield return new WaitForSeconds( time );
		
		this.state = state;
	}

	public void Update()
	{
		// Each stage runs for a single frame: it starts its section, parks the state in Wait and
		// schedules the next stage. Counting from Show, the sections appear at about 0, 0.4, 0.6
		// and 0.8 seconds, and the buttons at 1.3 seconds.
		switch( state )
		{
		case eShowState.Trophies:
			trophiesObject.gameObject.SetActive( true );
			trophiesObject.Play();
			
			state = eShowState.Wait;
			StartCoroutine( DelaySetState( 0.4f, eShowState.Result ) );
			break;
			
		case eShowState.Result:
			nameplates.gameObject.SetActive( true );
			nameplates.Play();
			
			state = eShowState.Wait;
			StartCoroutine( DelaySetState( 0.2f, eShowState.Loot ) );
			break;
		
		case eShowState.Loot:
			lootObject.gameObject.SetActive( true );
			lootObject.Play();
			
			state = eShowState.Wait;
			StartCoroutine( DelaySetState( 0.2f, eShowState.Units ) );
			break;
		
		case eShowState.Units:
			unitsObject.gameObject.SetActive( true );
			unitsLabel.gameObject.SetActive( true );
			
			unitsObject.Play();

			state = eShowState.Wait;
			StartCoroutine( DelaySetState( 0.5f, eShowState.ShowButton ) );
			break;
			
		case eShowState.ShowButton:
			ok.SetActive( true );
			playAgain.SetActive( true );
			// ok starts 200 units below its place and rises, while play again starts above its
			// place and drops.
			StartCoroutine( ButtonSlide( ok.transform, Vector3.up, 200 ) );
			StartCoroutine( ButtonSlide( playAgain.transform, Vector3.down, 200 ) );
			// Wait has no case, so the reveal stays idle until Show sets Trophies again.
			state = eShowState.Wait;
			break;
		}
	}
	
	/// <summary>
	/// Moves t by dist units against dir, then eases it linearly back to its start over 0.333
	/// seconds; with a dist of 200, at a dt of 0.1665 it sits 100 units short.
	/// </summary>
	private IEnumerator ButtonSlide( Transform t, Vector3 dir, float dist )
	{
		Vector3 pos = t.localPosition;
		
		float dt = 0;
		float duration = 0.333f;
		
		t.localPosition -= dir * dist;
		ok.SetActive( true );
		
		while( dt < duration )
		{
			dt += Time.deltaTime;
			t.localPosition = pos - dir* (1f - dt/duration) * dist;
			
			yield return null;
		}
		
		// The last step can overshoot duration, so the position is snapped back exactly.
		t.localPosition = pos;
		
		yield return null;
	}
	
	private eShowState state;
	
	private enum eShowState
	{
		Result,
		Trophies,
		Loot,
		Reward,
		Units,
		ShowButton,
		Wait,
	}
	
	/// <summary>
	/// Any star counts as a win, and zero stars is a defeat.
	/// </summary>
	private bool IsVictory( BattleResult result )
	{
		return ( result.Stars > 0 );
	}
	
	private void SetVictory( int stars )
	{
		// Slots below the star count light up, so 2 stars turns on slots 0 and 1 and leaves slot 2
		// off; both arrays need at least three entries.
		for( int i = 0; i < 3; i++ )
		{
			if( ( i + 1 ) <= stars )
			{
				trophiesOn[i].SetActive( true );
				trophiesOff[i].SetActive( false );
			}
			else
			{
				trophiesOn[i].SetActive( false );
				trophiesOff[i].SetActive( true );
			}
		}
	}
	
	private void SetDefeat()
	{
		// A defeat shows every slot as unearned.
		foreach( GameObject go in trophiesOn )
			go.SetActive( false );

		foreach( GameObject go in trophiesOff )
			go.SetActive( true );
	}
}
