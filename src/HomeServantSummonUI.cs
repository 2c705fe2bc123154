/*
 * Servant summon screen. Clicking summon pays kSUMMON_COST cores, or opens the purchase prompt if
 * the player can't pay. Once paid, a coroutine plays the soul animation for up to three seconds,
 * and a click on the panel cuts it short. It then rolls a servant with Gatcha, spawns it above the
 * canvas, shows its name and skills, and reveals an OK button that asks the layered UI host to
 * close. HomeTopSoulUI's back button is disabled while the roll plays. Init waits for an
 * initializable ancestor before hiding the result view and printing how many kinds are owned out
 * of the total.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System.Threading;
using System.Timers;
using System.Collections.Concurrent;
using Timer = System.Timers.Timer;
using UnityAsync;

using TMPro;

using UnityEngine.Purchasing;
using Sirenix.OdinInspector;

using Keiwando.BigInteger;

namespace Evnonex
{
////////////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////
public class HomeServantSummonUI : SerializedMonoBehaviour
    , IInitializable
    , ILayerableUi
    , UnityEngine.EventSystems.IPointerClickHandler
{
    /// <summary>
    /// Cores taken for each summon.
    /// </summary>
    const int kSUMMON_COST = 3;

    [BoxGroup("main")] public TMP_Text tTitle;

    [BoxGroup("summon")] public GameObject goSummonFrame;
    [BoxGroup("summon")] public UnityEngine.UI.Button btnSummon;
    [BoxGroup("summon")] public GameObject goSoul;
    [BoxGroup("summon")] public GameObject goSoulSummonFx;

    [BoxGroup("servant")] public RectTransform nodeResult;
    [BoxGroup("servant")] public RectTransform nodeHolder;
    [BoxGroup("servant")] public TMP_Text tServantName;
    [BoxGroup("servant")] public HomeServantSkillUI skillUi;
    [BoxGroup("servant")] public UnityEngine.UI.Button btnOk;

    [BoxGroup("info")] public TMP_Text tInfoSubject;
    [BoxGroup("info")] public TMP_Text tInfo;

    public bool IsInitialized { get; protected set; }
    public event Action<LayeredUiReturnTypes, object> RequestUiClose;
    public bool IsBlocked { get; set; }



    void OnDestroy()
    {
        tTitle = null;
        btnSummon = null;
        tInfoSubject = null;
        tInfo = null;
        RequestUiClose = null;
    }



    void Start()
    {
        Init();
    }

    readonly int kSOUL_READY_HASH = "ready".AnimatorHash();
    readonly int kSOUL_SUMMON_HASH = "summon".AnimatorHash();


    async void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        btnSummon.onClick.AddListener(Handle_SummonClicked);
        btnOk.onClick.AddListener(Handle_OkClicked);

        // Self is excluded because this class is itself IInitializable, so it would otherwise wait
        // on its own flag.
        var pre_init = this.transform.GetComponentInParentExcludeSelf<IInitializable>();
        if (pre_init != null)
        {
            await UnityAsync.Await.Until(() => pre_init.IsInitialized);
        }

        nodeResult.gameObject.SetActive(false);
        btnOk.gameObject.SetActive(false);
        goSoulSummonFx.SetActive(false);

        // Summon and OK listeners are attached before the wait, so a click can arrive before the
        // result view is hidden.
        PrintInfo();

        IsInitialized = true;
    }



    void Handle_SummonClicked()
    {
        var ud = VKGameSystem.Shared.userData;
        if (ud.TryPayCores(kSUMMON_COST))
        {
            MonoBehaviourSingleton<HomeTopSoulUI>.Shared.btnBack.enabled = false;
            // Disabling both buttons stops a second payment or leaving the screen while the roll
            // plays.
            btnSummon.enabled = false;
            CO_Summon().StartSchedulerUpdate(ref handleSummon);
        }
        else
        {
            HomePurchaseAskDelegater.ShowAsk();
        }
    }



    void Handle_OkClicked()
    {
        RequestUiClose?.Invoke(
            LayeredUiReturnTypes.CONFIRM, null
        );
    }



    void PrintInfo()
    {
        var ud = VKGameSystem.Shared.userData;
        var mbs = ud.GetInstancedServantModels();
        // Kinds are counted by base key, so duplicates count once: owning A, A and B out of 5
        // definitions shows "2/5".
        var hh = new HashSet<string>();
        foreach (var m in mbs)
        {
            hh.Add(m.BaseModelKey);
        }

        var cnt = hh.Count;
        var total = VkDB.servantTable.defineMap.Count;
        tInfo.text = $"{cnt}/{total}";
    }



    Scheduler.UpdateHandle handleSummon;

    IEnumerator CO_Summon()
    {
        // Reset here so that a click made before this summon does not skip its animation.
        waitSkip = false;
        goSoul.GetComponent<Animator>().SetTrigger(kSOUL_SUMMON_HASH);
        goSoulSummonFx.SetActive(true);

        // Unscaled time keeps the three-second wait real even if the time scale is changed.
        var wait = 3f + Time.unscaledTime;
        while (Time.unscaledTime < wait)
        {
            if (waitSkip) break;
            yield return null;
        }

        goSoul.SetActive(false);
        goSoulSummonFx.SetActive(false);
        goSummonFrame.SetActive(false);

        var lmodel = Gatcha();
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Reward", 1f);
        nodeResult.gameObject.SetActive(true);
        var s = ServantUnit.CreateWithSelectAi(lmodel);
        s.transform.parent = nodeHolder;
        s.transform.Reset();
        var sort = s.gameObject.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>();
        sort.sortingLayerID = CommonConsts.kSORTING_LAYER_ID_UI;
        // Same sorting as the scroll entries: one above the nearest ILayerableUi canvas.
        sort.sortingOrder = this.GetComponentInParent<ILayerableUi>().canvas.sortingOrder + 1;
        s.transform.SetLayerAllChildren(CommonConsts.kLAYER_UI);

        tServantName.text = lmodel.baseModel.nameKey;
        skillUi.gameObject.SetActive(true);
        skillUi.UpdateInfo(lmodel);
        
        btnOk.gameObject.SetActive(true);

        // The back button comes back only once the result and the OK button are shown.
        MonoBehaviourSingleton<HomeTopSoulUI>.Shared.btnBack.enabled = true;
    }



    ServantLiveModel Gatcha()
    {
        string mbdKey = null;

        // A value in [0, 100] above 10 gives roughly a 90% chance of rolling a kind the player
        // lacks, and otherwise one they already own.
        var rd = UnityEngine.Random.Range(0f, 100f) > 10;
        if (rd)
        {
            var ud = VKGameSystem.Shared.userData;
            var mbs = ud.GetInstancedServantModels();
            var hh = new HashSet<string>();
            foreach (var m in mbs)
            {
                hh.Add(m.BaseModelKey);
            }

            var li = new List<string>();
            foreach (var kv in VkDB.servantTable.defineMap)
            {
                if (hh.Contains(kv.Key))
                {
                    continue;
                }
                li.Add(kv.Key);
            }

            mbdKey = li.GetRandom();
        }
        else
        {
            var ud = VKGameSystem.Shared.userData;
            var mbs = ud.GetInstancedServantModels();
            var hh = new HashSet<string>();
            foreach (var m in mbs)
            {
                hh.Add(m.BaseModelKey);
            }

            var list = hh.ToList();
            mbdKey = list.GetRandom();
        }
        // A roll whose list is empty (every kind owned, or none) picks from every kind.
        mbdKey = mbdKey ?? VkDB.servantTable.defineMap.Keys.GetRandom();

        var mb = UserGameData.CreateServantInstance(mbdKey, true);
        var ret = new ServantLiveModel
        {
            baseModel = mb.GetBaseModel<ServantBaseModel>(),
            instanceModel = mb,
        };
        return ret;
    }






    #region ILayerableUi implementations
    /// <summary>
    /// Both are fetched on every access, not cached.
    /// </summary>
    public Canvas canvas => this.GetComponent<Canvas>();
    public CanvasGroup canvasGroup => this.GetComponent<CanvasGroup>();
    GameObject ILayerableUi.gameObject => this.gameObject;
    #endregion



    /// <summary>
    /// Set by any click on this panel and read only by the wait loop in CO_Summon.
    /// </summary>
    bool waitSkip;



    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        this.waitSkip = true;
    }
}
}
