/*
 * Fills the upgrade screen's weapon lists by category, one list per weapon type. Each list holds
 * every weapon defined in the local DB that has a weapon table entry and is either revealed by run
 * count or already owned. It also makes the base scroll view pass null instead of the hero model
 * to the category bar.
 */
using System.Collections.Generic;
using UnityEngine;
using Evnonex;

namespace Evnonex
{
    public class HomeWeaponUpgradeScrollUI : HomeWeaponVScrollUI<HomeWeaponUpgradeCellUI>
    {
        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake and before Start runs Init, so every category change calls
            // SelectCategory with null.
            mastertyWeaponOnly = false;
        }

        protected override void BuildWeaponList()
        {
            celldataTable = new Dictionary<WeaponTypes, List<HomeWeaponVScrollCellData>>();

            UserGameData uData = VKGameSystem.Shared.userData;
            WeaponInstanceDbModel[] instanceModels = uData.GetInstancedWeaponModels();

            var wTypes = new WeaponTypes[]
            {
                WeaponTypes.AXE,
                WeaponTypes.DAGGER,
                WeaponTypes.FIST,
                WeaponTypes.GREATSWORD,
                WeaponTypes.REAPER,
                WeaponTypes.SPEAR,
                WeaponTypes.STAFF,
                WeaponTypes.SWORD,
            };
            // Every listed type gets a list up front, even an empty one, so a category switch
            // finds its key in celldataTable.
            for(int i = 0; i < wTypes.Length; ++i)
            {
                var datas = new List<HomeWeaponVScrollCellData>();
                var wt    = wTypes[i];
                celldataTable.Add(wt, datas);
            }


            // Weapon별 리스트 추가
            foreach(var item in LocalDB.Shared.GetModels<WeaponModel>())
            {
                // Pairs the base weapon with the owned instance whose base key matches, or with
                // null if none does.
                WeaponInstanceDbModel imodel = instanceModels.FindIfFast(item, (WeaponInstanceDbModel inst, WeaponModel b) => inst.BaseModelKey == b.GetDbKey());

                // A weapon stays hidden until the run count reaches revealRequireRuncount unless
                // it is owned; e.g. a requirement of 3 with 2 runs and no instance skips it.
                if(item.revealRequireRuncount > uData.battleRunCount && imodel == null)
                    continue;

                // Weapons without a weapon table entry are left out, because the build handler
                // looks up their costs there.
                if(!VkDB.weaponTable.defineMap.ContainsKey(item.GetDbKey()))
                    continue;

                KyExtension.DLog($"list item weapon : {item.GetDbKey()}");
                WeaponLiveModel wlivemodel = new WeaponLiveModel
                {
                    instanceModel = imodel,
                    baseModel     = item
                };
                wlivemodel.SetupVars();

                // contains할 리스트 가져오기
                List<HomeWeaponVScrollCellData> datas;
                // Rows are grouped by the weapon type of the live model's arts.
                var wt = wlivemodel.Arts.weaponType;
                celldataTable.TryGetValue(wt, out datas);

                var data = new HomeWeaponVScrollCellData 
                {
                    model = wlivemodel
                };
                datas.Add(data);
            }

        }
    }
}
