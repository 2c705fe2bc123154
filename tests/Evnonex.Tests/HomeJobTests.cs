/*
 * Drives the home screens of a running test game through their named buttons and checks the
 * results against the shared user data, the on-screen texts and what UserGameData.LoadOrCreate
 * reads back. Each test begins with HomeIdle, which waits for the home and empties the layered
 * screen stack, and most end with it too, so the next test finds no screen open. Balances are set
 * straight on the shared user data just before a paid action, so one-short and enough cases differ
 * by a known amount. Open, Opened and Top all read the same stack through Ui. Tests that build
 * weapons, change levels or add servants put most of that state back at their end.
 */
using System;
using System.Linq;
using EasyMobile;
using EvnonexHost;
using Keiwando.BigInteger;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;
using static Evnonex.Tests.TestGame;

namespace Evnonex.Tests
{
	/// The home jobs, each from an idle home through its screen's buttons. A job that costs souls or
	/// cores gets its balance set first; an unaffordable price changes nothing and opens the store.
	/// Every test leaves home idle again (no screen open, English).
	public class HomeJobTests
	{
		/// <summary>
		/// A property, so VKGameSystem.Shared is read on each use rather than captured once; writes
		/// through it change the balance the home screens show.
		/// </summary>
		static UserGameData User => VKGameSystem.Shared.userData;
		/// <summary>
		/// Depends on HomeUI.Shared, so it is usable only after HomeIdle has waited for the home;
		/// when a test returns to a new HomeUI, Ui follows the new one.
		/// </summary>
		static LayeredUiManager Ui => HomeUI.Shared.UiManager;

		/// Home with its hero, and every screen closed by the back button (or the stack's own
		/// cancel where a popup hides it).
		static void HomeIdle()
		{
			TestGame.Start();
			Engine.InstallSynchronizationContext();
			// The top bar must be initialised as well as the home, because AssertSouls reads its
			// soul text and the store's purchase tests read its core text.
			FramesUntil(() => HomeUI.Shared != null && HomeUI.Shared.IsInitialized && HomeTopSoulUI.Shared != null
				&& HomeTopSoulUI.Shared.IsInitialized && BattleStage.IsReady && BattleStage.Shared.Hero != null, 1200, "home is not ready");
			// Each pass closes one screen: the back button where one can be clicked, else the
			// stack's own cancel. The cap of ten passes keeps a screen that will not close from
			// looping forever; the assertion after the loop then fails instead.
			for (int i = 0; i < 10 && Ui.Count > 0; i++) {
				if (!GameHost.Click("btnBack"))
					Ui.CancelUi();
				GameHost.Frames(2);
			}
			Assert.Equal(0, Ui.Count);
		}

		/// <summary>
		/// Null both when the stack is empty and when the top screen is of another type, so
		/// asserting on it checks which screen is on top.
		/// </summary>
		static T Top<T>() where T : class => Ui.PeekTopUi as T;

		/// Clicks a home button and waits for its screen on top, initialised.
		static T Open<T>(string button) where T : Component
		{
			// The button's name is the failure message when no such button can be clicked.
			Assert.True(GameHost.Click(button), button);
			return Opened<T>();
		}

		static T Opened<T>() where T : Component
		{
			// A screen that does not implement IInitializable counts as open as soon as it is on
			// top. Ten more frames pass before returning, so the searches of its children by text
			// run after them.
			FramesUntil(() => Top<T>() != null && (!(Top<T>() is IInitializable init) || init.IsInitialized), 300, typeof(T).Name + " did not open");
			GameHost.Frames(10);
			return Top<T>();
		}

		static void Tap(Component c)
		{
			// Clicks this exact object rather than a button looked up by name; the cell tests use
			// it for buttons they reach through a cell reference.
			Assert.True(ClickDispatcher.Click(c.gameObject), c.name);
			GameHost.Frames(1);
		}

		/// A failed payment opens the store over the screen; back closes it again.
		static void AssertStoreOpenedAndClose()
		{
			// Five frames for the store to be pushed over the screen that asked for payment; back
			// must then close the store alone, leaving that screen underneath.
			GameHost.Frames(5);
			Assert.NotNull(Top<HomeStoreUI>());
			Assert.True(GameHost.Click("btnBack"));
			GameHost.Frames(2);
			Assert.Null(Top<HomeStoreUI>());
		}

		static void AssertSouls(BigInteger souls)
		{
			// One frame lets the top bar take the new balance before its text is compared.
			GameHost.Frames(1);
			Assert.Equal(souls, User.souls);
			// The bar shows thousands separators: 1010 souls read "1,010", and 7 read "7".
			Assert.Equal(string.Format("{0:#,##0}", souls), HomeTopSoulUI.Shared.txtSouls.text);
		}

		static HomeWeaponUpgradeCellUI WeaponCell(HomeWeaponUpgradeScrollUI ui, string key)
		{
			// The cell is found by its shown name, the weapon model's name key as text; cells
			// inactive in the hierarchy are skipped even when their text matches.
			string name = (string)key.GetKeyedModel<WeaponModel>().nameKey;
			return ui.GetComponentsInChildren<HomeWeaponUpgradeCellUI>().First(c => c.gameObject.activeInHierarchy && c.tName.text == name);
		}

		static HomeHeroManageUI OpenHeroManager()
		{
			var ui = Open<HomeHeroManageUI>("btnHero");
			// The screen selects a hero some frames after it opens; tests read CurrentSelectedHero
			// only after this.
			FramesUntil(() => ui.CurrentSelectedHero != null, 120, "no hero selected");
			return ui;
		}

		static ServantInstanceModel OwnOnlyServant(string key)
		{
			// Every owned servant is deleted first, so the manager screen has exactly one servant
			// to select and tests know its key.
			foreach (var s in User.GetInstancedServantModels())
				UserGameData.DeleteServantInstance(s);
			return UserGameData.CreateServantInstance(key, true);
		}

		static void DropServants()
		{
			foreach (var s in User.GetInstancedServantModels())
				UserGameData.DeleteServantInstance(s);
		}

		[Fact]
		public void OnTheSmithsBoxATapOpensItsScreenAndOffItThePromptGoes()
		{
			HomeIdle();
			var hero = BattleStage.Shared.Hero;
			var smith = UnityEngine.Object.FindObjectOfType<WeaponSmithTrigger>();
			// With the hero on the smith's trigger, its prompt shows; the touch at 900,300 then
			// opens the upgrade screen.
			hero.transform.position = smith.transform.position;
			GameHost.Frames(2);
			Assert.True(smith.goMessage.activeSelf);
			GameHost.Touch(TouchPhase.Began, 900, 300);
			GameHost.Touch(TouchPhase.Ended, 900, 300);
			Opened<HomeWeaponUpgradeScrollUI>();
			HomeIdle();
			// Moved off the trigger after the screen closed, the hero must lose both the prompt
			// and the AI's active trigger.
			hero.transform.position = Vector3.zero;
			GameHost.Frames(2);
			Assert.False(smith.goMessage.activeSelf);
			Assert.Null(hero.HeroAi.ActiveActionTrigger);
		}

		[Fact]
		public void BackClosesTheTopScreenAndEscapeOnAnIdleHomeAsksToQuit()
		{
			HomeIdle();

			// Escape with no screen open asks to quit rather than closing anything.
			GameHost.Key(KeyCode.Escape);
			GameHost.Frames(3);
			Assert.NotNull(Top<HomeQuitUI>());
			Assert.True(GameHost.Click("btnCancel"));
			// The cancel closes the quit popup within the click, as no frame passes before the
			// count is read.
			Assert.Equal(0, Ui.Count);

			Open<HomeStoreUI>("btnStore");
			// Escape over the store closes it at once; the count is checked before any frame.
			GameHost.Key(KeyCode.Escape);
			Assert.Equal(0, Ui.Count);
			GameHost.Frames(1);
			Open<HomeTipsUI>("btnTips");
			Assert.True(GameHost.Click("btnBack"));
			Assert.Equal(0, Ui.Count);
			GameHost.Frames(1);

			GameHost.Key(KeyCode.Escape);
			GameHost.Frames(3);
			Assert.True(GameHost.Click("btnQuit"));
			// The quit button only raises QuitRequested here; the popup stays, which is why
			// btnCancel afterwards still finds it and closes it.
			Assert.True(Engine.QuitRequested);
			// The test process goes on: the shared game is let run again.
			typeof(Engine).GetProperty(nameof(Engine.QuitRequested)).GetSetMethod(true).Invoke(null, new object[] { false });
			Assert.True(GameHost.Click("btnCancel"));
			Assert.Equal(0, Ui.Count);
		}

		[Fact]
		public void TheHeroScreenShowsTheSelectedHerosInfoAndSwitchesTabs()
		{
			HomeIdle();
			var ui = OpenHeroManager();
			var hero = ui.CurrentSelectedHero.liveModel;
			var stat = ui.nodeInfoGroup.GetComponentInChildren<HomeHeroInfoStatUI>();

			Assert.Equal((string)hero.baseModel.nameKey, stat.tName.text);
			// The selected hero is the first of the hero table's entries: with four heroes the
			// text reads "1/4".
			Assert.Equal($"1/{VkDB.heroTable.defineMap.Count}", ui.selectUi.tScrollInfo.text);
			Assert.True(ui.nodeInfoGroup.gameObject.activeSelf);

			Assert.True(GameHost.Click("btnTabLevelup"));
			Assert.Equal(HomeHeroManageUI.TabStates.LEVEL_UP, ui.TabState.Value);
			Assert.True(ui.nodeLevelUpGroup.gameObject.activeSelf);
			Assert.False(ui.nodeInfoGroup.gameObject.activeSelf);

			Assert.True(GameHost.Click("btnTabWeapon"));
			GameHost.Frames(2);
			Assert.True(ui.nodeWeaponGroup.gameObject.activeSelf);
			var slot0 = ui.nodeWeaponGroup.GetComponentsInChildren<HomeHeroEquipSlotUI>()[0];
			var equipped = new WeaponLiveModel();
			// Slot 0 must name the weapon whose instance key is the hero's first equipped key,
			// loaded into a fresh live model.
			equipped.Load(hero.instanceModel.equippedWeaponInstanceKeys[0]);
			Assert.Equal((string)equipped.baseModel.nameKey, slot0.tName.text);

			Assert.True(GameHost.Click("btnTabInfo"));
			Assert.True(ui.nodeInfoGroup.gameObject.activeSelf);
			HomeIdle();
		}

		[Fact]
		public void ALockedHeroIsUnlockedForItsSoulsAndThenPickedAsTheRaidHero()
		{
			HomeIdle();
			// The current raid hero, clicked again at the end to make it the raid hero once more.
			var knight = User.RaidActiveHeroInstanceKey.LoadInstanceDB<HeroInstanceDbModel>();
			// The first hero that is locked but not hidden: the one the unlock steps work on.
			var hunter = User.GetInstancedHeroModels().First(h => h.isLocked && !h.isHidden);
			long cost = hunter.GetBaseModel<HeroBaseModel>().summonCost;
			var ui = OpenHeroManager();

			// A tap on the neighbour item scrolls it to the centre.
			string item = "HERO-" + (string)hunter.GetBaseModel<HeroBaseModel>().nameKey;
			// The first click on the neighbour's item only centres it; a locked hero keeps the
			// level-up tab disabled.
			Assert.True(GameHost.Click(item));
			FramesUntil(() => ui.CurrentSelectedHero.liveModel.instanceModel == hunter, 120, "the locked hero is not centred");
			Assert.False(ui.btnTabLevelup.interactable);

			// One soul short: the centred locked hero's click opens the pay confirm showing its
			// cost, and confirming opens the store instead of paying.
			User.souls = (BigInteger)(cost - 1);
			Assert.True(GameHost.Click(item));
			var confirm = Top<HomeSoulPayConfirmUI>();
			Assert.NotNull(confirm);
			Assert.Equal(string.Format("{0:#,##0}", cost), confirm.tCost.text);
			Assert.True(GameHost.Click("btnConfirm"));
			AssertStoreOpenedAndClose();
			// This back closes the confirm left under the store, after which the hero must still
			// be locked and the balance unchanged.
			Assert.True(GameHost.Click("btnBack"));
			Assert.True(hunter.isLocked);
			AssertSouls((BigInteger)(cost - 1));

			// Seven souls over the cost leave exactly 7, and the unlock must reach the saved
			// instance too.
			User.souls = (BigInteger)(cost + 7);
			Assert.True(GameHost.Click(item));
			Assert.True(GameHost.Click("btnConfirm"));
			GameHost.Frames(2);
			Assert.False(hunter.isLocked);
			Assert.False(hunter.GetDbKey().LoadInstanceDB<HeroInstanceDbModel>().isLocked);
			AssertSouls(7);
			Assert.True(ui.btnTabLevelup.interactable);

			// The centred unlocked hero, clicked, is the raid hero (saved); then the first one again.
			Assert.True(GameHost.Click(item));
			// A second click on the centred, unlocked hero makes it the raid hero, in memory and
			// in the saved user data.
			Assert.Equal(hunter.GetDbKey(), User.RaidActiveHeroInstanceKey);
			Assert.Equal(hunter.GetDbKey(), UserGameData.LoadOrCreate().RaidActiveHeroInstanceKey);
			string first = "HERO-" + (string)knight.GetBaseModel<HeroBaseModel>().nameKey;
			Assert.True(GameHost.Click(first));
			FramesUntil(() => ui.CurrentSelectedHero.liveModel.instanceModel == knight, 120, "the first hero is not centred");
			Assert.True(GameHost.Click(first));
			Assert.Equal(knight.GetDbKey(), User.RaidActiveHeroInstanceKey);
			HomeIdle();
		}

		[Fact]
		public void AHeroStatLevelUpTakesItsSoulsOrOpensTheStore()
		{
			HomeIdle();
			var ui = OpenHeroManager();
			var hero = ui.CurrentSelectedHero.liveModel.instanceModel;
			Assert.True(GameHost.Click("btnTabLevelup"));
			GameHost.Frames(2);
			var levelup = ui.nodeLevelUpGroup.GetComponentInChildren<HomeHeroLevelupUI>();
			int level = hero.hpLevel;
			// The cost of the next HP level is the HERO row at the current level: at hpLevel 3 the
			// price is row 3's scaled cost.
			BigInteger cost = VkDB.levelupCostTable[LevelupCostTypes.HERO][level].CostScaled;
			Assert.Equal(string.Format("{0:#,##0}", cost), levelup.hpGroup.tLevelupCost.text);

			// One short opens the store and leaves both the level and the balance as they were.
			User.souls = cost - 1;
			Assert.True(GameHost.Click("btnLevelupHp"));
			AssertStoreOpenedAndClose();
			Assert.Equal(level, hero.hpLevel);
			AssertSouls(cost - 1);

			// Five over the cost leaves 5; the level rises in memory and in the saved instance,
			// the stat text changes and the price moves to the next row.
			User.souls = cost + 5;
			string stat = levelup.hpGroup.tStat.text;
			Assert.True(GameHost.Click("btnLevelupHp"));
			Assert.Equal(level + 1, hero.hpLevel);
			Assert.Equal(level + 1, hero.GetDbKey().LoadInstanceDB<HeroInstanceDbModel>().hpLevel);
			AssertSouls(5);
			Assert.NotEqual(stat, levelup.hpGroup.tStat.text);
			Assert.Equal(string.Format("{0:#,##0}", VkDB.levelupCostTable[LevelupCostTypes.HERO][level + 1].CostScaled), levelup.hpGroup.tLevelupCost.text);
			var item = ui.GetComponentsInChildren<HomeHeroSelectItem>().First(i => i.Data?.liveModel.instanceModel == hero);
			// The item shows the total level with two digits: a total of 7 reads "LV.07", 12 reads
			// "LV.12".
			Assert.Equal($"LV.{hero.TotalLevel:00}", item.tLevel.text);

			// An aim level counts toward the total level as the other stats do.
			int total = hero.TotalLevel;
			// Exactly the aim group's cost, so the purchase succeeds at the exact price.
			User.souls = levelup.aimGroup.cost;
			Assert.True(GameHost.Click("btnLevelupAim"));
			Assert.Equal(total + 1, hero.TotalLevel);
			Assert.Equal($"LV.{total + 1:00}", item.tLevel.text);
			HomeIdle();
		}

		[Fact]
		public void AWeaponPickedForAnEmptySlotIsEquippedThere()
		{
			HomeIdle();
			var ui = OpenHeroManager();
			var hero = ui.CurrentSelectedHero.liveModel.instanceModel;
			// A copy of the equipped keys, written back at the end so later tests see the hero's
			// weapons as before.
			var keys = hero.equippedWeaponInstanceKeys.ToList();
			// A second sword of the user's to equip (built as the forge builds it, when not owned yet).
			var weapon = User.GetInstancedWeaponModels().FirstOrDefault(w => w.BaseModelKey == "SWORD-02");
			// made records whether the sword was created here, so only a created one has its key
			// removed again at the end.
			bool made = weapon == null;
			if (made) {
				weapon = InstanceDbModel.CreateNew<WeaponInstanceDbModel>("SWORD-02".GetKeyedModel<WeaponModel>());
				VkDB.SaveInstanceDB(weapon);
				User.weaponInstanceKeys.Add(weapon.GetDbKey());
			}
			string name = (string)weapon.BaseModelKey.GetKeyedModel<WeaponModel>().nameKey;

			Assert.True(GameHost.Click("btnTabWeapon"));
			GameHost.Frames(2);
			// Slot 1 starts empty: its key is null before the pick.
			Assert.Null(hero.equippedWeaponInstanceKeys[1]);
			Assert.True(GameHost.Click("slot1"));
			FramesUntil(() => Top<HomeHeroWeaponSelectUI>() != null && Top<HomeHeroWeaponSelectUI>().IsInitialized, 120, "no weapon picker");
			GameHost.Frames(10);
			// Only active cells count; the sword is found by its shown name, tapped to select it,
			// and btnSelect equips it.
			var cell = Top<HomeHeroWeaponSelectUI>().GetComponentsInChildren<HomeHeroWeaponSelectCell>().First(c => c.gameObject.activeInHierarchy && c.tName.text == name);
			Tap(cell.btnCell);
			Assert.True(GameHost.Click("btnSelect"));
			GameHost.Frames(2);

			Assert.Equal(weapon.GetDbKey(), hero.equippedWeaponInstanceKeys[1]);
			var slot1 = ui.nodeWeaponGroup.GetComponentsInChildren<HomeHeroEquipSlotUI>()[1];
			Assert.Equal(name, slot1.tName.text);
			HomeIdle();

			hero.equippedWeaponInstanceKeys = keys;
			// Restoring the keys in memory is not enough for the saved instance, so it is saved
			// again.
			VkDB.SaveInstanceDB(hero);
			if (made)
				User.weaponInstanceKeys.Remove(weapon.GetDbKey());
		}

		[Fact]
		public void AWeaponIsBuiltForItsSoulsAndCoresOrTheStoreOpens()
		{
			HomeIdle();
			// Holds only when no earlier test left a SWORD-02 owned; the empty-slot test removes
			// the key of the sword it made.
			Assert.DoesNotContain(User.GetInstancedWeaponModels(), w => w.BaseModelKey == "SWORD-02");
			var table = VkDB.weaponTable["SWORD-02"];
			var ui = Open<HomeWeaponUpgradeScrollUI>("btnWeapon");
			var cell = WeaponCell(ui, "SWORD-02");
			Assert.True(cell.nodeBuild.gameObject.activeSelf);
			Assert.Equal(string.Format("{0:#,##0}", table.buildCost), cell.tBuildSoulCost.text);

			// Souls one short but cores exact: nothing is built, the store opens and the cores
			// stay untouched.
			User.souls = (BigInteger)(table.buildCost - 1);
			User.cores = table.buildCoreCost;
			Tap(cell.btnBuild);
			AssertStoreOpenedAndClose();
			Assert.DoesNotContain(User.GetInstancedWeaponModels(), w => w.BaseModelKey == "SWORD-02");
			Assert.Equal(table.buildCoreCost, User.cores);

			// Three souls over leave 3 and the cores fall to 0; the cell switches from its build
			// group to its level-up group at "LV 1 / 10".
			User.souls = (BigInteger)(table.buildCost + 3);
			Tap(cell.btnBuild);
			var built = User.GetInstancedWeaponModels().Single(w => w.BaseModelKey == "SWORD-02");
			Assert.Contains(built.GetDbKey(), UserGameData.LoadOrCreate().weaponInstanceKeys);
			AssertSouls(3);
			Assert.Equal(0, User.cores);
			Assert.True(cell.nodeLevelup.gameObject.activeSelf);
			Assert.Equal("LV 1 / 10", cell.tLevelStatus.text);
			HomeIdle();
		}

		[Fact]
		public void AWeaponUpgradeTakesItsSoulsOrOpensTheStore()
		{
			HomeIdle();
			var weapon = User.GetInstancedWeaponModels().First(w => w.BaseModelKey == "SWORD-01");
			int level = weapon.level;
			// The weapon table is indexed by type and stored level, while the label shows the
			// stored level plus one: stored level 0 reads "LV 1 / 10".
			BigInteger cost = VkDB.levelupCostTable[LevelupCostTypes.WEAPON, level].CostScaled;
			var ui = Open<HomeWeaponUpgradeScrollUI>("btnWeapon");
			var cell = WeaponCell(ui, "SWORD-01");
			Assert.Equal($"LV {level + 1} / 10", cell.tLevelStatus.text);
			Assert.Equal(string.Format("{0:#,##0}", cost), cell.tLevelupCost.text);

			User.souls = cost - 1;
			Tap(cell.btnLevelup);
			AssertStoreOpenedAndClose();
			Assert.Equal(level, weapon.level);

			// The exact cost leaves 0 souls, and the cell's price moves to the next level's row.
			User.souls = cost;
			Tap(cell.btnLevelup);
			Assert.Equal(level + 1, weapon.level);
			Assert.Equal(level + 1, weapon.GetDbKey().LoadInstanceDB<WeaponInstanceDbModel>().level);
			AssertSouls(0);
			Assert.Equal($"LV {level + 2} / 10", cell.tLevelStatus.text);
			Assert.Equal(string.Format("{0:#,##0}", VkDB.levelupCostTable[LevelupCostTypes.WEAPON, level + 1].CostScaled), cell.tLevelupCost.text);
			HomeIdle();
		}

		[Fact]
		public void TheTenthWeaponLevelIsTheLastAndShowsMastered()
		{
			HomeIdle();
			var weapon = User.GetInstancedWeaponModels().First(w => w.BaseModelKey == "SWORD-01");
			int level = weapon.level;
			// Stored level 8 reads "LV 9 / 10"; one more level reaches "LV 10 / 10", where the
			// level-up button hides and the mastered mark shows.
			weapon.level = 8;
			User.souls = VkDB.levelupCostTable[LevelupCostTypes.WEAPON, 8].CostScaled;
			var ui = Open<HomeWeaponUpgradeScrollUI>("btnWeapon");
			var cell = WeaponCell(ui, "SWORD-01");
			Assert.Equal("LV 9 / 10", cell.tLevelStatus.text);
			Tap(cell.btnLevelup);
			Assert.Equal("LV 10 / 10", cell.tLevelStatus.text);
			Assert.False(cell.btnLevelup.gameObject.activeSelf);
			Assert.True(cell.goMastered.activeSelf);
			HomeIdle();
			// The level was changed in memory only, so it is put back and saved.
			weapon.level = level;
			VkDB.SaveInstanceDB(weapon);
		}

		[Fact]
		public void AServantLevelUpTakesItsSoulsOrOpensTheStore()
		{
			HomeIdle();
			string key = OwnOnlyServant("FAIRY").GetDbKey();
			var ui = Open<HomeServantManageUI>("btnServant");
			FramesUntil(() => ui.CurrentSelectedServant != null, 120, "no servant selected");
			var servant = ui.CurrentSelectedServant.liveModel.instanceModel;
			Assert.Equal(key, servant.GetDbKey());
			// Servants, unlike weapons, show their stored level as it is: a new servant at level 1
			// reads "LV 1/10", and its price is row 1.
			BigInteger cost = VkDB.levelupCostTable[LevelupCostTypes.SERVANT, servant.level].CostScaled;
			Assert.Equal($"LV {servant.level}/10", ui.statUi.tLevelStatus.text);
			Assert.Equal(string.Format("{0:#,##0}", cost), ui.statUi.tLevelupCost.text);

			User.souls = cost - 1;
			Assert.True(GameHost.Click("btnLevelupButton"));
			AssertStoreOpenedAndClose();
			Assert.Equal(1, servant.level);

			// Two over the cost leaves 2 souls and level 2, which both the stat panel and the
			// scroll item ("LV.02") must show.
			User.souls = cost + 2;
			Assert.True(GameHost.Click("btnLevelupButton"));
			Assert.Equal(2, servant.level);
			AssertSouls(2);
			Assert.Equal("LV 2/10", ui.statUi.tLevelStatus.text);
			Assert.Equal("LV.02", ui.GetComponentsInChildren<HomeServantScrollItemUI>().First(i => i.Data?.liveModel.instanceModel == servant).tLevel.text);
			HomeIdle();
			DropServants();
		}

		[Fact]
		public void ConvertingAServantGivesAThousandSoulsAndRemovesIt()
		{
			HomeIdle();
			var servant = OwnOnlyServant("WISP");
			// Ten souls before a conversion worth a thousand make the result 1010, checked in
			// memory, on the bar ("1,010") and in the saved data.
			User.souls = 10;
			var ui = Open<HomeServantManageUI>("btnServant");
			FramesUntil(() => ui.CurrentSelectedServant != null, 120, "no servant selected");

			Assert.True(GameHost.Click("btnConversionSoul"));
			var confirm = Top<HomeGeneralConfirmUI>();
			Assert.Equal("HOME.SV.CONVERSION.CONFIRM.SOUL.SUBJECT".ToLocalized(), confirm.tSubject.text);
			// Cancel leaves the servant owned and the souls at 10.
			Assert.True(GameHost.Click("btnCancel"));
			Assert.Contains(servant.GetDbKey(), User.servantInstanceKeys);
			AssertSouls(10);

			Assert.True(GameHost.Click("btnConversionSoul"));
			Assert.True(GameHost.Click("btnConfirm"));
			GameHost.Frames(5);
			Assert.DoesNotContain(servant.GetDbKey(), User.servantInstanceKeys);
			AssertSouls(1010);
			Assert.Equal((BigInteger)1010, UserGameData.LoadOrCreate().souls);
			// No servant left: the conversion button goes with its group.
			Assert.False(ui.btnConversionSoul.gameObject.activeInHierarchy);
			HomeIdle();
		}

		[Fact]
		public void AfterAConversionTheShownServantIsSelectedAndTheLastOnesConvertToo()
		{
			HomeIdle();
			// Two servants: the first, selected, is converted, after which the remaining one must
			// be selected and the scroll back at its start.
			OwnOnlyServant("FAIRY");
			string wisp = UserGameData.CreateServantInstance("WISP", true).GetDbKey();
			var ui = Open<HomeServantManageUI>("btnServant");
			FramesUntil(() => ui.CurrentSelectedServant != null, 120, "no servant selected");
			Assert.True(GameHost.Click("btnConversionSoul"));
			Assert.True(GameHost.Click("btnConfirm"));
			GameHost.Frames(30);
			Assert.Equal(wisp, ui.CurrentSelectedServant.liveModel.instanceModel.GetDbKey());
			Assert.Equal(0f, ui.selectUi.nodeViewport.GetComponent<UnityEngine.UI.ScrollRect>().horizontalScrollbar.value);

			// The exact price of a level-1 servant's level-up, so the remaining servant reaches
			// level 2.
			User.souls = VkDB.levelupCostTable[LevelupCostTypes.SERVANT, 1].CostScaled;
			Assert.True(GameHost.Click("btnLevelupButton"));
			Assert.Equal(2, wisp.LoadInstanceDB<ServantInstanceModel>().level);
			Assert.Equal("LV 2/10", ui.statUi.tLevelStatus.text);

			Assert.True(GameHost.Click("btnConversionSoul"));
			Assert.True(GameHost.Click("btnConfirm"));
			GameHost.Frames(5);
			// With the last servant converted, no keys remain and the no-data panel shows.
			Assert.Empty(User.servantInstanceKeys);
			Assert.True(ui.goNoData.activeSelf);
			HomeIdle();
		}

		[Fact]
		public void ASummonTakesThreeCoresAndGivesANewServantOrOpensTheStore()
		{
			HomeIdle();
			// One kind owned, one not: either roll of the summon has a kind to give.
			OwnOnlyServant("FAIRY");
			int owned = User.servantInstanceKeys.Count;
			var ui = Open<HomeServantSummonUI>("btnServantSummon");
			// One kind owned out of the servant table's kinds: with three kinds the text reads
			// "1/3".
			Assert.Equal($"1/{VkDB.servantTable.defineMap.Count}", ui.tInfo.text);

			// Two cores, one short of the summon's three: the store opens and nothing changes.
			User.cores = 2;
			Assert.True(GameHost.Click("btnSummon"));
			AssertStoreOpenedAndClose();
			Assert.Equal(2, User.cores);
			Assert.Equal(owned, User.servantInstanceKeys.Count);

			User.cores = 3;
			Assert.True(GameHost.Click("btnSummon"));
			Assert.Equal(0, User.cores);
			// Three cores become 0, and the summon button is disabled while the summon runs.
			Assert.False(ui.btnSummon.enabled);
			// A tap on the panel skips the summon's wait.
			Assert.True(GameHost.Click(ui.gameObject.name));
			FramesUntil(() => ui.btnOk.gameObject.activeSelf, 300, "no summon result");
			Assert.Equal(owned + 1, User.servantInstanceKeys.Count);
			// The new servant is the last of the owned list, and its name must be the one the
			// result panel shows.
			var got = User.GetInstancedServantModels().Last();
			Assert.Equal((string)got.GetBaseModel<ServantBaseModel>().nameKey, ui.tServantName.text);
			Assert.True(GameHost.Click("btnOk"));
			Assert.Equal(0, Ui.Count);
			HomeIdle();
			DropServants();
		}

		[Fact]
		public void ASummonByAUserOwningEveryKindStillEndsWithAServant()
		{
			HomeIdle();
			DropServants();
			// Owning one of each kind, three summons must still each add a servant: the count ends
			// at the number of kinds plus 3.
			foreach (var key in VkDB.servantTable.defineMap.Keys)
				UserGameData.CreateServantInstance(key, true);
			// The roll is random; three summons all but surely take the one that wants an unowned kind.
			for (int i = 0; i < 3; i++) {
				User.cores = 3;
				var ui = Open<HomeServantSummonUI>("btnServantSummon");
				Assert.True(GameHost.Click("btnSummon"));
				Assert.True(GameHost.Click(ui.gameObject.name));
				FramesUntil(() => ui.btnOk.gameObject.activeSelf, 300, "no summon result");
				// At each result the top bar's back button must be enabled again.
				Assert.True(HomeTopSoulUI.Shared.btnBack.enabled);
				Assert.True(GameHost.Click("btnOk"));
			}
			Assert.Equal(VkDB.servantTable.defineMap.Count + 3, User.servantInstanceKeys.Count);
			HomeIdle();
			DropServants();
		}

		[Fact]
		public void ACashPurchaseEndsUnpaidAndOnlyAPaidOneCreditsItsCores()
		{
			HomeIdle();
			User.cores = 4;
			Open<HomeStoreUI>("btnStore");

			// Clicking a cash item pays nothing here: the cores stay at 4 and the starter pack
			// stays unowned.
			Assert.True(GameHost.Click("cashCORE10"));
			GameHost.Frames(5);
			Assert.Equal(4, User.cores);
			Assert.True(GameHost.Click("uiStarterPack"));
			GameHost.Frames(5);
			Assert.False(User.isOwnStarterPack);

			// Only a paid store would complete it; the open store credits it.
			InAppPurchasing.CompletePurchaseForTest("CORE10");
			GameHost.Frames(1);
			// Completing the CORE10 purchase adds 10 to the 4 cores, giving 14 in memory, on the
			// bar and in the saved data.
			Assert.Equal(14, User.cores);
			Assert.Equal("14", HomeTopSoulUI.Shared.txtCores.text);
			Assert.Equal(14, UserGameData.LoadOrCreate().cores);
			HomeIdle();
		}

		[Fact]
		public void ACorePricedItemIsPaidAfterItsConfirmOrSaysTheCoresAreShort()
		{
			HomeIdle();
			User.souls = 0;
			User.cores = 2;
			Open<HomeStoreUI>("btnStore");

			Assert.True(GameHost.Click("coreCORE3"));
			// The first confirm asks to pay cores; with only 2 cores its confirm opens the
			// shortage popup, and that popup's confirm returns to the store.
			Assert.Equal("STORE.COREPAY.SUBJECT".ToLocalized(), Top<HomeGeneralConfirmUI>().tSubject.text);
			Assert.True(GameHost.Click("btnConfirm"));
			Assert.Equal("STORE.CORE_LACK.SUBJECT".ToLocalized(), Top<HomeGeneralConfirmUI>().tSubject.text);
			Assert.Equal(2, User.cores);
			Assert.True(GameHost.Click("btnConfirm"));
			Assert.NotNull(Top<HomeStoreUI>());

			// Three cores pay for the item: 0 cores remain, the store stays on top and the souls
			// go from 0 to 5000.
			User.cores = 3;
			Assert.True(GameHost.Click("coreCORE3"));
			Assert.True(GameHost.Click("btnConfirm"));
			Assert.NotNull(Top<HomeStoreUI>());
			Assert.Equal(0, User.cores);
			AssertSouls(5000);
			HomeIdle();
		}

		[Fact]
		public void TheRewardedAdGivesNothingWhileNoAdIsReady()
		{
			HomeIdle();
			User.souls = 20;
			Open<HomeStoreUI>("btnStore");

			// The ad click plays a sound and nothing else: the count of heard sounds rises by one,
			// no screen is pushed over the store and the souls stay at 20.
			int heard = DarkTonic.MasterAudio.MasterAudio.SoundsHeardForTest;
			Assert.True(GameHost.Click("adSouls"));
			GameHost.Frames(5);
			Assert.Equal(heard + 1, DarkTonic.MasterAudio.MasterAudio.SoundsHeardForTest);
			Assert.Equal(1, Ui.Count);
			AssertSouls(20);
			HomeIdle();
		}

		[Fact]
		public void SettingsApplyTheLanguageAndToggleSoundVibrationAndShowCredits()
		{
			HomeIdle();
			var ui = Open<HomeSettingConfigUI>("btnSetting");

			// The visible On button turns its setting off: the flag clears, the mixer mutes and
			// the Off button shows; clicking Off turns it back on.
			Assert.True(GameHost.Click("sfxOn"));
			Assert.False(User.useSfx);
			Assert.True(DarkTonic.MasterAudio.PersistentAudioSettings.MixerMuted);
			Assert.True(ui.sfxOff.gameObject.activeSelf);
			Assert.True(GameHost.Click("sfxOff"));
			Assert.True(User.useSfx);
			Assert.False(DarkTonic.MasterAudio.PersistentAudioSettings.MixerMuted);

			Assert.True(GameHost.Click("bgmOn"));
			Assert.False(User.useBgm);
			Assert.True(DarkTonic.MasterAudio.PersistentAudioSettings.MusicMuted);
			Assert.True(GameHost.Click("bgmOff"));
			Assert.True(User.useBgm);
			Assert.False(DarkTonic.MasterAudio.PersistentAudioSettings.MusicMuted);

			Assert.True(GameHost.Click("vibrationOn"));
			// For vibration the flag is inverted: clicking On sets isOffVibration.
			Assert.True(User.isOffVibration);
			Assert.True(GameHost.Click("vibrationOff"));
			Assert.False(User.isOffVibration);

			Assert.True(GameHost.Click("btnCredit"));
			var credit = Top<HomeCreditUI>();
			Assert.NotNull(credit);
			Assert.NotEqual("", credit.GetComponentInChildren<TMPro.TMP_Text>().text);
			Assert.True(GameHost.Click("btnBack"));
			// Back from the credits must return to the same settings screen, not close it.
			Assert.Same(ui, Top<HomeSettingConfigUI>());

			// The language is only staged until Apply, which closes the settings.
			Assert.True(GameHost.Click("btnLangKor"));
			// Picking Korean leaves the locale English until Apply.
			Assert.Equal(LocaleTextManager.LocaleTypes.ENGLISH, LocaleTextManager.Shared.Locale.Value);
			Assert.True(GameHost.Click("btnApply"));
			Assert.Equal(0, Ui.Count);
			Assert.Equal(LocaleTextManager.LocaleTypes.KOREAN, LocaleTextManager.Shared.Locale.Value);
			Assert.Equal(LocaleTextManager.LocaleTypes.KOREAN, UserGameData.LoadOrCreate().localeType);
			var hero = OpenHeroManager();
			// After Apply the hero screen shows the Korean name from the locale table; the English
			// pass below puts the locale back for later tests.
			Assert.Equal(VkDB.localeTable["KNIGHT.NAME", LocaleTextManager.LocaleTypes.KOREAN], hero.nodeInfoGroup.GetComponentInChildren<HomeHeroInfoStatUI>().tName.text);
			HomeIdle();

			Open<HomeSettingConfigUI>("btnSetting");
			Assert.True(GameHost.Click("btnLangEng"));
			Assert.True(GameHost.Click("btnApply"));
			Assert.Equal(LocaleTextManager.LocaleTypes.ENGLISH, LocaleTextManager.Shared.Locale.Value);
			HomeIdle();
		}

		[Fact]
		public void CloudSaveNeedsASignInThatNeverComes()
		{
			HomeIdle();
			var ui = Open<HomeSettingConfigUI>("btnSetting");

			// With no sign-in the id reads "not logged in", cloud load stays disabled, and cloud
			// save neither signs in nor opens a remote save.
			Assert.Equal("not logged in", ui.tUserId.text);
			Assert.False(ui.btnCloudLoad.enabled);
			Assert.True(GameHost.Click("btnCloudSave"));
			GameHost.Frames(5);
			Assert.False(VKGameSystem.Shared.isUserLogin);
			Assert.False(VKGameSystem.Shared.IsRemoteSaveOpen);
			Assert.Same(ui, Top<HomeSettingConfigUI>());
			HomeIdle();
		}

		[Fact]
		public void TheLeaderboardOnlyStartsASignInThatFails()
		{
			HomeIdle();
			// The sign-in flag is set first so the test can see the rank button clear it; no
			// screen is opened.
			VKGameSystem.Shared.isUserLogin = true;
			Assert.True(GameHost.Click("btnRank"));
			GameHost.Frames(5);
			Assert.False(VKGameSystem.Shared.isUserLogin);
			Assert.Equal(0, Ui.Count);
		}

		[Fact]
		public void TipsPageBothWaysAndWrap()
		{
			HomeIdle();
			var ui = Open<HomeTipsUI>("btnTips");
			// At least two tips are needed for the wrap to be seen; the next check shows the
			// subject is localised text, not its raw key.
			Assert.True(ui.tips.Length > 1);
			Assert.Equal(ui.tips[0].subjectKey.ToLocalized(), ui.tSubject.text);
			Assert.Equal(ui.tips[0].tipKey.ToLocalized(), ui.tTip.text);
			Assert.NotEqual(ui.tips[0].subjectKey, ui.tSubject.text);

			// Next from the first tip shows the last one and Prev returns to the first: with three
			// tips, Next from index 0 lands on index 2.
			Assert.True(GameHost.Click("btnNext"));
			Assert.Equal(ui.tips[ui.tips.Length - 1].subjectKey.ToLocalized(), ui.tSubject.text);
			Assert.True(GameHost.Click("btnPrev"));
			Assert.Equal(ui.tips[0].subjectKey.ToLocalized(), ui.tSubject.text);
			HomeIdle();
		}

		[Fact]
		public void TheTestClearButtonShowsTheClearSceneAndGivesNothing()
		{
			HomeIdle();
			User.souls = 30;
			var home = HomeUI.Shared;
			Assert.True(GameHost.Click("btnTestClear"));
			FramesUntil(() => UnityEngine.Object.FindObjectOfType<ClearRunner>() != null, 120, "no clear scene");
			GameHost.Frames(30);
			Assert.True(GameHost.Click("btnContinue"));
			// Continue brings back a different HomeUI than the one before the clear scene, and the
			// souls must still be 30 afterwards.
			FramesUntil(() => HomeUI.Shared != null && HomeUI.Shared != home && HomeUI.Shared.IsInitialized, 600, "not home again");
			Assert.Null(UnityEngine.Object.FindObjectOfType<ClearRunner>());
			HomeIdle();
			AssertSouls(30);
		}
	}
}
