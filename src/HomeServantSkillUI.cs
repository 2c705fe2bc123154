/*
 * Vertical list of skill descriptions built from a template row found under nodeContents. Init
 * takes the first HomeServantSkillItemUI, including inactive ones, as the template, pins it at
 * -contentsMargin and records its size and position. UpdateInfo waits for Init, removes the cloned
 * rows, writes the shot skill into the template and adds one clone for the buff description,
 * growing nodeContents to fit.
 */
using UnityEngine;
using System;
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

namespace Evnonex
{
////////////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////
public class HomeServantSkillUI : SerializedMonoBehaviour
{
    public UnityEngine.UI.ScrollRect scroll;
    public UnityEngine.RectTransform nodeContents;

    HomeServantSkillItemUI srcItemUi;
    Vector2 itemSize;
    Vector2 itemBasePos;
    public float itemGap = 2;
    public float contentsMargin = 1;
    List<HomeServantSkillItemUI> items = new List<HomeServantSkillItemUI>();
    bool isInitialized;



    void Start()
    {
        Init();
    }



    async void Init()
    {
        if (isInitialized)
        {
            return;
        }

        srcItemUi = nodeContents.GetComponentInChildren<HomeServantSkillItemUI>(true);
        itemSize = srcItemUi.rTransform.sizeDelta;
        srcItemUi.rTransform.SetAnchoredY(-contentsMargin);
        itemBasePos = srcItemUi.rTransform.anchoredPosition;
        isInitialized = true;
    }



    void ResetItems()
    {
        var cnt = items.Count;
        // One row means only the template is left. On the first call the list is empty, so the
        // loop is skipped and the template is added.
        if (cnt == 1)
        {
            return;
        }

        for (var u = 1; u < cnt; ++u)
        {
            var it = items[u];
            it.gameObject.SafeDestroy();
        }

        items.Clear();
        items.Add(srcItemUi);
    }



    public async void UpdateInfo(ServantLiveModel model)
    {
        if (!isInitialized)
        {
            // UpdateInfo may be called before Start has run Init, so it polls until the template
            // is recorded.
            await UnityAsync.Await.Until(() => isInitialized);
        }

        ResetItems();

        var baseModel = model.baseModel;
        var str1 = baseModel.servantShot;
        // items[0] is always the template after ResetItems.
        var ui1 = items[0];
        ui1.UpdateInfo(str1.GetDescKey().ToLocalized());

        var data = VkDB.servantTable[baseModel.GetDbKey()];
        // The localization key is the table's buff value followed by ".SV.DESC".
        var str2 = $"{data.buff}.SV.DESC";
        var ui2 = NewItemUi();
        ui2.UpdateInfo(str2.ToLocalized());
    }



    HomeServantSkillItemUI NewItemUi()
    {
        var cnt = items.Count;
        var ins = Instantiate(
            srcItemUi, nodeContents
        );
        // Row n sits (height + gap) × n below the template: with height 20 and gap 2, row 1 sits
        // 22 lower.
        ins.rTransform.anchoredPosition = itemBasePos + new Vector2(0, -(itemSize.y + itemGap) * cnt);
        items.Add(ins);

        // Content height is 2 × margin + rows × (height + gap): 2 rows of height 20 with gap 2 and
        // margin 1 give 46.
        nodeContents.sizeDelta = new Vector2(nodeContents.sizeDelta.x, contentsMargin*2 + (itemSize.y+itemGap) * items.Count);
        return ins;
    }
}
}
