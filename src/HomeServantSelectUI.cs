/*
 * Servant list for the home selection scroll. InitSourceDatas builds one unlocked entry for each
 * servant instance the player owns, and each entry's index equals its position in the list. When
 * the player owns none, it raises HasNoData. Clicking an item scrolls the view to that item's
 * data.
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



namespace Evnonex
{
////////////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////
public class HomeServantSelectUI : HomeSelectUI
    <ServantLiveModel, HomeServantScrollItemUI>
{
    protected override void DoClose()
    {
        // Drops every HasNoData subscriber before the base close runs.
        HasNoData = null;
        base.DoClose();
    }



    protected override void InitSourceDatas()
    {
        var d = VKGameSystem.Shared.userData;
        var mhold = d.GetInstancedServantModels();
        KyExtension.DLog($"[SELECT.SV] count:{mhold.Length}");

        // The capacity is the number of servant definitions rather than the owned count, and is
        // only a sizing hint.
        datas = new List<HomeHScrollSelectUiData<ServantLiveModel>>(VkDB.servantTable.defineMap.Count);
        foreach (var mb in mhold)
        {

            var baseModel = mb.GetBaseModel<ServantBaseModel>();
            var data = new HomeHScrollSelectUiData<ServantLiveModel>
            {
                isUnlocked = true,
                liveModel = new ServantLiveModel
                {
                    baseModel = baseModel,
                    instanceModel = mb,
                },
            };
            data.liveModel.SetupVars();
            data.index = datas.Count;
            datas.Add(data);
        }

        if (datas.Count == 0)
        {
            // Raised synchronously inside InitSourceDatas, so only handlers attached before this
            // runs are told.
            HasNoData?.Invoke();
        }
    }



    public event Action HasNoData;



    public override void OnClicked(ISelectUiItem<ServantLiveModel> item)
    {
        ScrollMoveTo(item.Data);
    }
}
}
