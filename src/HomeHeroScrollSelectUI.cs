/*
 * Builds and drives the hero list shown in the home screen's scrolling selector. InitSourceDatas
 * fills datas either with the player's unlocked hero instances only or with every defined hero
 * that has a body path and is not hidden. Each entry wraps a freshly set-up live model and carries
 * its list position. Clicking an item that is not selected only scrolls to it. Clicking the
 * selected item opens a soul-payment confirm for a locked hero, or makes an unlocked hero the
 * raid-active one. isConfirmUnlock and tryUnlockItem carry a pending unlock from the click to
 * OnChildUiReturn, and clicks are ignored in between.
 */
using System;
using System.Collections.Generic;




namespace Evnonex {
    public class HomeHeroScrollSelectUI : HomeSelectUI<HeroLiveModel, HomeHeroSelectItem>
                                        , IUiReturnListener {
        /// <summary>
        /// Chooses the source in InitSourceDatas: true lists only unlocked instances, false lists
        /// all defined heroes, including locked ones.
        /// </summary>
        public bool onlyUnlocked = false;
        /// <summary>
        /// True from the moment the unlock popup is pushed until its return has been handled.
        /// </summary>
        private bool isConfirmUnlock = false;




        protected override void InitSourceDatas() {
            if(onlyUnlocked) {
                InternalInitSourceOnlyUnlocked();
            } else {
                InternalInitSourceAll();
            }           
        }

        private void InternalInitSourceOnlyUnlocked() {            
            UserGameData userData = VKGameSystem.Shared.userData;

            datas?.Clear();
            // Capacity is the number of instance keys, an upper bound, since locked instances are
            // skipped.
            datas = new List<HomeHScrollSelectUiData<HeroLiveModel>>(userData.heroInstanceKeys.Count);

            HeroInstanceDbModel[] all_insts = userData.GetInstancedHeroModels();
            foreach(var hero_inst in all_insts) {
                if(hero_inst.isLocked) { continue; }

                HeroBaseModel basemdl = hero_inst.GetBaseModel<HeroBaseModel>();

                var data = new HomeHScrollSelectUiData<HeroLiveModel>() {
                    isUnlocked = true,
                    liveModel = new HeroLiveModel() {
                        baseModel = basemdl,
                        instanceModel = hero_inst,
                    },
                };

                data.liveModel.SetupLiveVars();

                // The index is taken before Add, so it always equals the position in datas;
                // skipped heroes leave no gap. For example, with three instances where the second
                // is locked, the indices are 0 and 1.
                data.index = datas.Count;
                datas.Add(data);
            }
        }

        private void InternalInitSourceAll() {
            UserGameData userData = VKGameSystem.Shared.userData;

            datas?.Clear();
            datas = new List<HomeHScrollSelectUiData<HeroLiveModel>>(VkDB.heroTable.defineMap.Count);

            foreach(var kvp in VkDB.heroTable.defineMap) {
                HeroBaseModel bmodel = kvp.Key.GetKeyedModel<HeroBaseModel>();
                // Defined heroes without a body path are left out of the list.
                if(bmodel.pathBody == null) { continue; }


                HeroInstanceDbModel inst_model = userData.GetHeroInstance(kvp.Key);
                // Locked heroes are still listed, with isUnlocked false; only hidden ones are
                // skipped.
                if(inst_model.isHidden) { continue; }


                var data = new HomeHScrollSelectUiData<HeroLiveModel>() {
                    isUnlocked = !inst_model.isLocked,
                    liveModel = new HeroLiveModel() {
                        baseModel = bmodel,
                        instanceModel = inst_model,
                    },
                };

                data.liveModel.SetupLiveVars();

                data.index = datas.Count;
                datas.Add(data);
            }
        }






        protected override void OnDidEnterItem(HomeHScrollSelectUiData<HeroLiveModel> data) {
            base.OnDidEnterItem(data);
        }


        protected override void OnDidExitItem(HomeHScrollSelectUiData<HeroLiveModel> data) {
            base.OnDidExitItem(data);
        }









        #region Listeners

        public void OnEquippedWeaponChanged() {
            // Re-reads the equipped weapons of every listed hero, not just the one that changed.
            for(int ix = datas.Count, zero = 0; zero < ix; ++zero) {
                HomeHScrollSelectUiData<HeroLiveModel> data = datas[zero];
                data.liveModel.GrabEquippedWeaponLiveModels();
            }
        }

        #endregion Listeners






        #region Implement ISelectUiItemListener

        ISelectUiItem<HeroLiveModel>? tryUnlockItem;


        public override void OnClicked(ISelectUiItem<HeroLiveModel>? item) {            
            var pdata = item?.Data;
            // Ignores empty items and any click while an unlock confirmation is pending.
            if( pdata == null || isConfirmUnlock) { return; }

            // The first click on an item only scrolls it to the selection point; it must be
            // clicked again once selected to act.
            if(CurrentSelectedData != pdata) { ScrollMoveTo(pdata); return; }

            if(pdata.liveModel.instanceModel.isLocked) {
                /// check if locked.
                HeroBaseModel base_hero = pdata.liveModel.baseModel;

                HomeSoulPayConfirmUI popup_confirm = HomeSoulPayConfirmUI.Create();
                popup_confirm.SetInfo("HOME.UI.HERO.UNLOCK".ToLocalized(),
                                      (string)base_hero.nameKey,
                                      base_hero.summonCost);
                // OnChildUiReturn reads the hero to unlock from the return value as a
                // HeroInstanceDbModel.
                popup_confirm.userData = pdata.liveModel.instanceModel;

                tryUnlockItem = item;
                // This object is passed as the second argument, and its
                // IUiReturnListener.OnChildUiReturn handles the popup's result.
                MonoBehaviourSingleton<HomeUI>.Shared.UiManager.PushUi(popup_confirm, this);
                isConfirmUnlock = true;
                return;
            }


            string instkey = pdata.liveModel.instanceModel.GetDbKey();
            UserGameData userData = VKGameSystem.Shared.userData;            
            // Saves only when the raid-active hero actually changes. Every item is then redrawn,
            // because the active badge moves from the old hero to the new one. Entries without a
            // linked item are skipped.
            if(userData.RaidActiveHeroInstanceKey != instkey) {
                userData.RaidActiveHeroInstanceKey = instkey;
                userData.Save();
                
                for(int ix = datas.Count, zero = 0; zero < ix; ++zero) {
                    HomeHScrollSelectUiData<HeroLiveModel> data = datas[zero];
                    data.linkedItem?.SetInfo(data);
                }
            }
            
        }

        #endregion ISelectUiItemListener









        #region IUiReturnListener

        /// <summary>
        /// Returns that do not belong to a pending unlock are ignored.
        /// </summary>
        public void OnChildUiReturn(LayeredUiManager.UiReturn r) {
            if(isConfirmUnlock == false) { return; }

            if(r.type == LayeredUiReturnTypes.CONFIRM) {
                HeroInstanceDbModel hinst = r.value as HeroInstanceDbModel;
                if(hinst != null) {                    
                    
                    HeroBaseModel base_hero = hinst.GetBaseModel<HeroBaseModel>();
                    UserGameData userData = VKGameSystem.Shared.userData;
                    // If the payment fails, the hero stays locked; the pending state is still
                    // cleared below.
                    if(userData.TryPaySouls(base_hero.summonCost)) {
                        // Both the instance flag and the list entry's isUnlocked are flipped, and
                        // the instance is saved.
                        hinst.isLocked = false;
                        tryUnlockItem!.Data!.isUnlocked = true;
                        
                        $"imodel[{hinst.DbKey}].isLocked:{hinst.isLocked}".DWarning();

                        VkDB.SaveInstanceDB(hinst);

                        HeroInstanceDbModel extra_hinst = userData.GetHeroInstance(tryUnlockItem.Data!.liveModel.baseModel.GetDbKey());                                                
                        $"\tre-get imodel[{extra_hinst.DbKey}].isLocked:{extra_hinst.isLocked} org-imodel.isLocked:{hinst.isLocked} / isEqual: {extra_hinst == hinst}".DWarning();


                        // Redraws the item with the unlocked state, then tells the nearest parent
                        // unlock listener, such as HomeHeroManageUI, so it can re-enable its tabs.
                        tryUnlockItem.SetInfo(tryUnlockItem.Data);

                        var listener = GetComponentInParent<IHeroUnlockListener>();
                        listener?.OnHeroUnlocked(hinst);
                    }
                }
            }

            // Cleared on every return, including cancel or failed payment, so clicks work again.
            isConfirmUnlock = false;
            tryUnlockItem = null;
        }

        #endregion IUiReturnListener














        /// <summary>
        /// Linear search; scrolls to the first entry whose instance key matches and does nothing if
        /// none matches.
        /// </summary>
        public void ScrollToMatchInstance(string instkey) {
            for(int ix = datas.Count, zero = 0; zero < ix; ++zero) {
                HomeHScrollSelectUiData<HeroLiveModel> data = datas[zero];
                if(data.liveModel.instanceModel.GetDbKey() == instkey) {
                    ScrollMoveTo(data);
                    break;
                }                
            }
        }
    }
}
