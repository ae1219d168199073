/*
 * Plays the end-of-battle result panel as a timed sequence. Show hides every section, then fills
 * the splash, trophies, loot, damage percent, rating change, deployed units and optional relic
 * reward from the BattleResult and sets the state to Result. Update reveals one section per state
 * and parks in Wait while a DelaySetState coroutine advances to the next. The order is result,
 * trophies, loot, units, then the relic reward only when one was granted, and finally the OK
 * button sliding up.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class UIBattleResult : UIEntity
{     
    const float ShowInterval = 0.8f;    

    public UIBattleText resultSplash;
    public UIScaleCurve resultObject;

    public UITextMeshShadow lootLabel;
    public UITextMeshShadow lootGold;
    public UITextMeshShadow lootEssence;
    public UITextMeshShadow lootRainbowEssence;
    public UIScaleCurve lootObject;

    public UITextMeshShadow pDestroyedLabel;
    public UITextMeshShadow pDestroyed;
    
    public UIScaleCurve rewards;
    public UIRewardIcon rewardIcon;
    public UIRelicIcon relic;
    /// <summary>
    /// Length of the relic bounce in curve time; BounceRelic advances by deltaTime / 1.333, so it
    /// lasts about 1.33 seconds.
    /// </summary>
    float relicBounceTime = 1.0f;
    public Transform relicGroup;
    public UITextMeshShadow rewardsLabel;
    public UITextMeshShadow relicLabel;
    public GameObject ratingGroup;
    public UITextMeshShadow ratingAmount;

    public UITextMeshShadow unitsLabel;
    public UIScaleCurve unitsObject;
    public UIAlignHorizontal unitsGroup;
    public GameObject unitsMedalTemplate;    
    public GameObject[] trophiesOn;
    public GameObject[] trophiesOff;
    public UIScaleCurve trophiesObject;

    public UIButton ok;

    /// <summary>
    /// Update acts once on each state other than Wait and then sets Wait, so each section plays
    /// once per Show.
    /// </summary>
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

    bool hasReward;
    eShowState state;

    /// <summary>
    /// After the delay, shows the relic and moves it from its starting position by the X curve
    /// times 300 and the Y curve times 350, frame by frame, until relicBounceTime is reached.
    /// </summary>
    IEnumerator BounceRelic(float delay)
    {
        yield return new WaitForSeconds(delay);

        relicGroup.gameObject.SetActive(true);
        AnimationCurve curveX = CurveHelper.Instance.RelicBounceX;
        AnimationCurve curveY = CurveHelper.Instance.RelicBounceY;
        Vector3 oldPos = relicGroup.localPosition;
        Vector3 pos = Vector3.zero;

        float time = 0f;
        while (time < relicBounceTime)
        {
            pos.x = curveX.Evaluate(time) * 300f;
            pos.y = curveY.Evaluate(time) * 350f;
            relicGroup.localPosition = oldPos + pos;
            time += Time.deltaTime / 1.333f;
            yield return null;
        }
    }

    IEnumerator PlaySound(MasterAudio.SoundType sound, float delay, Vector3 pos)
    {
        yield return new WaitForSeconds(delay);
        MasterAudio.PlaySound(sound, pos);
    }

    public void Show(BattleResult result, List<RewardPackItem> rewards)
    {
        // An open modal popup is closed first so it does not cover the result.
        UIMessageBox modal = GUIController.Instance.ModalPopup;
        if (modal != null && modal.activeSelf())
            modal.Close(); 

        lootObject.gameObject.SetActive(false);
        this.rewards.gameObject.SetActive(false);
        trophiesObject.gameObject.SetActive(false);
        unitsObject.gameObject.SetActive(false);
        unitsLabel.gameObject.SetActive(false);
        ratingGroup.SetActive(false);

        state = eShowState.Result;
        gameObject.SetActive(true);

        if (IsVictory(result))
        {
            SetVictory(result.Stars);
        }
        else
        {
            SetDefeat();
        }        

        // A reward counts only when the first item is a relic with a positive count; later list
        // items are not looked at.
        hasReward = rewards != null && rewards.Count > 0 && rewards[0].itemType == eItemTypeId.ITY_RELIC && rewards[0].itemNum > 0;
        if (hasReward)        
        {
            rewardIcon.SetRewardIcon(result.MapId, result.MapMode);
            relic.Set(rewards[0].relicRewardId);
            relicLabel.SetText(GameData.Instance.data.Localization.Get( "MSG_NAME_" + rewards[0].relicRewardId.ToString() ));
        }

        // The rating row appears only for attacks on player bases with a non-zero change; a loss
        // is tinted red, a gain white.
        if (result.MapId == eMapId.LBS_PLAYER_BASE_000 && result.RatingDelta != 0)
        {
            ratingGroup.SetActive(true);

            if (result.RatingDelta < 0)
            {
                ratingAmount.SetSkinColor(UITextMeshShadow.SkinColor.Red);
            }
            else
            {
                ratingAmount.SetSkinColor(UITextMeshShadow.SkinColor.White);
            }

            ratingAmount.SetText(result.RatingDelta.ToString());
        }

        CreateUnitsDeployedIcon(result.DeployInfos);
        lootGold.SetText( result.StolenGoldDustInt.ToString());
        lootEssence.SetText( result.StolenEssenceInt.ToString());
        lootRainbowEssence.SetText( result.StolenREssenceInt.ToString());

        pDestroyedLabel.SetText(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TOTAL_DAMAGE));
        // F0 rounds to a whole percent, so 66.6 shows 67%.
        string pText = string.Format("{0:F0}%", result.GetWorldPercentageDestroyed());
        pDestroyed.SetText(pText);
        
        unitsLabel.SetText(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TROOPS_USED));
        lootLabel.SetText(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_WHAT_YOU_GOT));
    }

    /// <summary>
    /// The icons of an earlier result are taken off before this one's are added.
    /// </summary>
    private void CreateUnitsDeployedIcon(List<DeployInfoDto> deployment)
    {
        ResearchStateDto researchState = Player.Instance.UserState.Dto.Inventory.ResearchState;
        unitsGroup.Clear();

        // Each deployment gets a fresh medal from the template; heroes take their level from the
        // hero inventory, other characters and spells from research, and buildings show the guild
        // fort. Other types are added with the medal as instantiated.
        foreach (var deploy in deployment)
        {
            eItemTypeId type = (eItemTypeId)deploy.Type;
            GameObject medalObj = Instantiate(unitsMedalTemplate) as GameObject;
            UIUnitDeployedIcon unitDep = medalObj.GetComponent<UIUnitDeployedIcon>();    

            switch (type)
            {
                case eItemTypeId.ITY_CHAR:
                    {
                        eEntityAssetId assetId = (eEntityAssetId)deploy.Id;
                        InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
                        int level = eEntityAssetIdEnums.IsHeroes(assetId) ? HeroHelper.GetHero(inv, assetId).Level : ResearchHelper.GetCharLevel(assetId, researchState);
                        unitDep.SetChar(assetId, deploy.Count, level);
                    }
                    break;
                case eItemTypeId.ITY_SPELL:
                    {
                        eSpellId spellId = (eSpellId)deploy.Id;
                        int level = ResearchHelper.GetAvailableSpellLevel((eSpellId)deploy.Id, researchState);
                        unitDep.SetOrb(spellId, deploy.Count, level);
                    }
                    break;
                case eItemTypeId.ITY_BUILD:
                    {
                        unitDep.SetGuildFort();
                    }
                    break;
            }

            unitsGroup.Add(medalObj);
        }
        unitsGroup.Arrange();
    }

    /// <summary>
    /// Sets the state after the delay; Update acts on the new state in its next frame.
    /// </summary>
    IEnumerator DelaySetState(float time, eShowState state)
    {
        yield return new WaitForSeconds(time);
        this.state = state;
    }


    /// <summary>
    /// With these delays, trophies appear about 0.3 s after the splash, loot at 0.5 s, units at 0.7
    /// s and either the reward or the button at 1.7 s; a reward pushes the button to 3.2 s, plus
    /// about a frame per step.
    /// </summary>
    public void Update()
    {        
        switch (state)
        {
            case eShowState.Result:
                resultObject.gameObject.SetActive(true);
                resultObject.Play();
                state = eShowState.Wait;
                StartCoroutine(DelaySetState(0.3f, eShowState.Trophies));
                break;

            case eShowState.Trophies:
                trophiesObject.gameObject.SetActive(true);
                trophiesObject.Play();
                state = eShowState.Wait;
                StartCoroutine(DelaySetState(0.2f, eShowState.Loot));
                break;
            
            case eShowState.Loot:
                lootObject.gameObject.SetActive(true);
                lootObject.Play();
                state = eShowState.Wait;
                StartCoroutine(DelaySetState(0.2f, eShowState.Units));
                break;

            case eShowState.Units:
                unitsObject.gameObject.SetActive(true);
                unitsLabel.gameObject.SetActive(true);
                unitsObject.Play();
                state = eShowState.Wait;
                StartCoroutine(DelaySetState(1.0f, (hasReward) ? eShowState.Reward : eShowState.ShowButton));
                break;

            case eShowState.Reward:
                // The relic starts bouncing 0.4 s into this step, and the sound plays at 0.9 s at
                // the camera listener position.
                StartCoroutine(BounceRelic(0.4f));
                StartCoroutine(PlaySound(MasterAudio.SoundType.DEFAULT_GetXp, 0.9f, World.Instance.MainCamera.ListenerPosition()));
                rewards.gameObject.SetActive(true);
                rewards.Play();
                state = eShowState.Wait;
                StartCoroutine(DelaySetState(1.5f, eShowState.ShowButton));
                break;

            case eShowState.ShowButton:
                StartCoroutine(ButtonSlideUp());
                state = eShowState.Wait;
                break;
        }
    }

    /// <summary>
    /// Drops the OK button 200 units, shows it, and moves it back up linearly over 0.333 s, so
    /// halfway through it is 100 units low; the final assignment puts it exactly at its start
    /// position.
    /// </summary>
    IEnumerator ButtonSlideUp()
    {
        Transform t = ok.transform;
        Vector3 pos = t.localPosition;
        float dt = 0f;
        float dist = 200f;
        float duration = 0.333f;
 
        t.localPosition -= Vector3.up * dist;
        ok.SetActive(true);

        while (dt < duration)
        {
            dt += Time.deltaTime;
            t.localPosition = pos - Vector3.up * (1f - (dt / duration)) * dist;
            yield return null;
        }

        t.localPosition = pos;        
        
        yield return null;
    }


    /// <summary>
    /// Any positive star count is a victory; zero stars is a defeat.
    /// </summary>
    private bool IsVictory(BattleResult result) 
    {
        return result.Stars > 0;
    }

    private void SetVictory(int stars)
    {
        resultSplash.Set(UIBattleText.eResource.RaidResultWin);

        // Slot i is lit when i + 1 <= stars, so 2 stars light the first two of three; counts above
        // 3 light all three.
        for (int i = 0; i < 3; i++)
        {
            if (i + 1 <= stars)
            {
                trophiesOn[i].SetActive(true);
                trophiesOff[i].SetActive(false);
            }
            else
            {
                trophiesOn[i].SetActive(false);
                trophiesOff[i].SetActive(true);
            }
        }
    }

    private void SetDefeat()
    {
        resultSplash.Set(UIBattleText.eResource.RaidResultLose);        
        foreach (var obj in trophiesOn)
            obj.SetActive(false);
        foreach (var obj in trophiesOff)
            obj.SetActive(true);
    }
}
