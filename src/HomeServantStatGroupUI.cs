/*
 * Stat panel for one servant. UpdateInfo shows attack, a per-second damage figure, and the level
 * against a fixed cap of 10 with a fill gauge. It then shows either the level-up cost or a master
 * marker. The level-up button raises DidClickedLevelup with the model last passed to UpdateInfo.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Threading;
using System.Timers;
using System.Collections.Concurrent;
using Timer = System.Timers.Timer;
using UnityAsync;

using TMPro;

using UnityEngine.Purchasing;

using Sirenix.OdinInspector;



namespace Evnonex
{
////////////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////
public class HomeServantStatGroupUI : SerializedMonoBehaviour
{
    public TMPro.TMP_Text tAtk;
    public TMPro.TMP_Text tDps;
    public TMPro.TMP_Text tLevelStatus;
    public UnityEngine.UI.Image imgLevelGauge;
    public UnityEngine.UI.Button btnLevelupButton;
    public TMPro.TMP_Text tLevelupCost;
    public GameObject goLevelup;
    public GameObject goMaster;

    [HideInInspector]
    public ServantLiveModel Model;

    public event Action<ServantLiveModel> DidClickedLevelup;
    bool IsInitialized;



    void OnDestroy()
    {
        tAtk = null;
        tDps = null;
        tLevelStatus = null;
        imgLevelGauge = null;
        btnLevelupButton = null;
        tLevelupCost = null;
        goMaster = null;
        // Setting the event to null removes all of its subscribers.
        DidClickedLevelup = null;
    }



    void Start()
    {
        Init();
    }



    void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        btnLevelupButton.onClick.AddListener(Handle_ClickedLevelup);

        IsInitialized = true;
    }



    void Handle_ClickedLevelup()
    {
        // Model is null if the button is pressed before any UpdateInfo call.
        DidClickedLevelup?.Invoke(Model);
    }




    public void UpdateInfo(ServantLiveModel model)
    {
        Model = model;

        tAtk.text = $"{(int)model.AttackPower}";
        // Damage per second is attack ÷ recast: attack 50 with recast 0.5 gives 100, and the int
        // cast turns 99.9 into 99.
        float speed = (1f / model.baseModel.servantShot.recast) * model.AttackPower;
        tDps.text = $"{(int)speed}";

        int cur = model.instanceModel.level;
        int max = 10;
        tLevelStatus.text = $"LV {cur}/{max}";
        // Level 3 of 10 fills the gauge to 0.3.
        imgLevelGauge.fillAmount = (float)cur / (float)max;
        KyExtension.DWarning($"[SERVANT][cur {cur}, max:{max}");

        if (cur >= max)
        {
            // At the cap, the Button component is disabled and the level-up block is swapped for
            // the master block.
            btnLevelupButton.enabled = false;
            goLevelup.SetActive(false);
            goMaster.SetActive(true);
        }
        else
        {
            // The cost row is keyed by the current level.
            var costData = VkDB.levelupCostTable[LevelupCostTypes.SERVANT, model.instanceModel.level];
            // "#,##0" groups thousands, so 12345 shows as "12,345".
            tLevelupCost.text = $"{costData.CostScaled:#,##0}";

            btnLevelupButton.enabled = true;
            goLevelup.SetActive(true);
            goMaster.SetActive(false);
        }

    }
}
}
