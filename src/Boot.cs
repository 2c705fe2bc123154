/*
 * Sets up the game's shared services once, before the first scene loads, and records the main
 * thread's id and synchronization context. Init creates managers in a fixed order, loads local
 * data only when the local store is empty, starts the mobile plugin and hooks its purchase and
 * login events, then raises DidInitialize. RunOnMainThread uses the saved context to run an action
 * at once or queue it for the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Evnonex
{
	public static class Boot
	{
		static bool isInitialized;

		public static event Action DidInitialize;
		public static event Action DidUserLogin;

		/// <summary>
		/// Unity calls this before the first scene loads; the flag makes any later call return with
		/// no effect.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void Init()
		{
			if(isInitialized) { return; }

			// RunOnMainThread compares against the context captured here to tell whether it is
			// already on this thread.
			MainThreadId = Thread.CurrentThread.ManagedThreadId;
			MainThreadSyncContext = SynchronizationContext.Current;
			Application.targetFrameRate = 60;

			CacheManagerExtension.InitStaticBuffers();
			CacheManager.Create();
			Scheduler.Create();
			AssetManager.Create();
			Config.LoadConfig();
			// Local data is loaded only when the local store holds nothing, so existing data is
			// not reloaded at each start.
			if(LocalDB.Shared.CountAllData() == 0) {
				LocalDataLoader.Load();
			}
			VkDB.Init();
			VKGameSystem.Create();
			GameSettings.Create();
			LocaleTextManager.Create();
			PlayerConfirmManager.Create();

			if(!EasyMobile.RuntimeManager.IsInitialized()) {
				EasyMobile.RuntimeManager.Init();
			}
			EasyMobile.Advertising.GrantDataPrivacyConsent();
			EasyMobile.InAppPurchasing.PurchaseCompleted += Handle_PurchaseCompleted;
			EasyMobile.GameServices.UserLoginSucceeded += Handle_LoginSucceeded;
			EasyMobile.GameServices.UserLoginFailed += Handle_LoginFailed;

			GlobalPooling.Pooling();
			AOTHack();

			// The flag is set before the event fires, so handlers already see this part of IsReady
			// as true.
			isInitialized = true;
			DidInitialize?.Invoke();
		}

		static void Handle_LoginFailed()
		{
			VKGameSystem.Shared.isUserLogin = false;
		}

		static void Handle_LoginSucceeded()
		{
			VKGameSystem.Shared.isUserLogin = true;
			DidUserLogin?.Invoke();
		}

		static void Handle_PurchaseCompleted(EasyMobile.IAPProduct p)
		{
			// Only the product named STARTER_PACK is acted on; other purchases pass through
			// untouched.
			if(p.Name == "STARTER_PACK") {
				UserGameData userData = VKGameSystem.Shared.userData;
				userData.TryHandlePurchaseStarterPack();
			}
		}

		public static int MainThreadId { get; private set; }
		public static SynchronizationContext MainThreadSyncContext { get; private set; }

		public static bool IsReady
		{
			// Ready needs both this class's setup and the asset manager's own initialization.
			get { return isInitialized && AssetManager.Shared != null && AssetManager.Shared.IsInitialized; }
		}

		public static void PrintReadyState()
		{
			KyExtension.DWarning(string.Format("[BOOT] {0}: isInit:{1}, Asset.isInit:{2}", IsReady, isInitialized, AssetManager.Shared.IsInitialized));
		}

		static void AOTHack()
		{
			// Its only work is to log the name of the List<AiActionTypes> type.
			KyExtension.DLog(string.Format("{0}", typeof(List<AiActionTypes>)));
		}
	}

	public static class BootExtension
	{
		public static void RunOnMainThread(this Action action)
		{
			// A matching context means the caller is on the main thread, so the action runs now;
			// otherwise it is posted and the caller does not wait for it.
			if(SynchronizationContext.Current == Boot.MainThreadSyncContext) {
				action();
			}
			else {
				Boot.MainThreadSyncContext.Post(_ => action(), null);
			}
		}
	}
}
