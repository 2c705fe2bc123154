/*
 * Drives the home settings panel: language choice, sound, music and vibration toggles, cloud save
 * and load, and a credits link. Init first waits for an enclosing IInitializable, then wires the
 * buttons, shows the signed-in player id and reads the shared user data to set the sound and music
 * buttons. Each toggle is a pair of on/off buttons with only one active, and clicking the visible
 * one flips the setting. A language pick stays pending in selectedLocale until Apply stores it and
 * asks the layer manager to close the panel. The cloud save and load coroutines share one
 * scheduler handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EasyMobile;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
	public class HomeSettingConfigUI : SerializedMonoBehaviour, IInitializable, ILayerableUi
	{
		[BoxGroup("Language")]
		public Button btnLangEng;

		[BoxGroup("Language")]
		public Button btnLangKor;

		[BoxGroup("Language")]
		public Button btnLangJpn;

		[BoxGroup("Language")]
		public Button btnApply;

		[BoxGroup("Sound")]
		public Button sfxOn;

		[BoxGroup("Sound")]
		public Button sfxOff;

		[BoxGroup("Sound")]
		public Button bgmOn;

		[BoxGroup("Sound")]
		public Button bgmOff;

		[BoxGroup("Vibration")]
		public Button vibrationOn;

		[BoxGroup("Vibration")]
		public Button vibrationOff;

		[BoxGroup("Cloud")]
		public TMP_Text tUserId;

		[BoxGroup("Cloud")]
		public Button btnCloudSave;

		[BoxGroup("Cloud")]
		public Button btnCloudLoad;

		[BoxGroup("Credit")]
		public Button btnCredit;

		public bool IsInitialized { get; protected set; }

		/// <summary>
		/// Scheduler handle shared by the save and load coroutines; each passes it by ref when
		/// started and calls Invalidate on it after its last step.
		/// </summary>
		private Scheduler.UpdateHandle handleCloundJob;

		/// <summary>
		/// Locale currently highlighted by the language buttons; it only reaches user data and
		/// LocaleTextManager when Apply is clicked.
		/// </summary>
		private LocaleTextManager.LocaleTypes selectedLocale;
		/// <summary>
		/// Maps each of the three supported locales to its button's sprite swapper; built in
		/// InitLanguage.
		/// </summary>
		private Dictionary<LocaleTextManager.LocaleTypes, SelectableButtonImageSwap> buttonMap;

		public Canvas canvas
		{
			get { return GetComponent<Canvas>(); }
		}

		public CanvasGroup canvasGroup
		{
			get { return GetComponent<CanvasGroup>(); }
		}

		public event Action<LayeredUiReturnTypes, System.Object> RequestUiClose;

		public bool IsBlocked { get; set; }

		GameObject ILayerableUi.gameObject
		{
			get { return gameObject; }
		}

		private void OnDestroy()
		{
			btnLangJpn = btnLangEng = btnLangKor = btnApply = null;
		}

		private void Start()
		{
			Init();
		}

		/// <summary>
		/// Runs its body once: the IsInitialized guard turns any later call into a no-op.
		/// </summary>
		async void Init()
		{
			if (IsInitialized == false)
			{
				// With a parent initializer present, setup pauses until that parent reports
				// IsInitialized, so this panel does not read shared state before the parent is
				// ready.
				var pre_init = gameObject.transform.GetComponentInParentExcludeSelf<IInitializable>();
				if (pre_init != null)
				{
					await UnityAsync.Await.Until(() => pre_init.IsInitialized);
				}

				InitLanguage();

				btnApply.onClick.AddListener(Handle_ApplayClick);
				btnCredit.onClick.AddListener(Handle_CreditClick);
				// The on button is the one visible while the setting is enabled, so clicking it
				// turns the setting off; each off button works the other way round. Music and
				// vibration follow the same pattern.
				sfxOn.onClick.AddListener(Handle_SfxOff);
				sfxOff.onClick.AddListener(Handle_SfxOn);
				bgmOn.onClick.AddListener(Handle_BgmOff);
				bgmOff.onClick.AddListener(Handle_BgmOn);

				vibrationOn.onClick.AddListener(Handle_VibrationOff);
				vibrationOff.onClick.AddListener(Handle_VibrationOn);

				btnCloudLoad.onClick.AddListener(Handle_CloudLoad);
				btnCloudSave.onClick.AddListener(Handle_CloudSave);

				// The id is shown only when game services are initialized and the local user is
				// authenticated; otherwise a placeholder is shown and GameServices.Init is
				// started.
				if (GameServices.IsInitialized() && GameServices.LocalUser != null && GameServices.LocalUser.authenticated == true)
				{
					tUserId.text = $"{GameServices.LocalUser.id}";
				}
				else
				{
					tUserId.text = "not logged in";
					GameServices.Init();
				}

				UpdateCloudSaveExist();

				// Sound and music buttons start from the stored user flags, so the panel opens
				// showing the saved state.
				var user = VKGameSystem.Shared.userData;
				SetSFX(user.useSfx);
				SetBGM(user.useBgm);

				// Set last, so children waiting on this panel only continue once every listener
				// above is attached.
				IsInitialized = true;
			}
		}

		private void Handle_CloudSave()
		{
			CO_SaveToCloud().StartSchedulerUpdate(ref handleCloundJob);
		}

		/// <summary>
		/// Stops at once without an authenticated user; otherwise it opens the remote save, waits
		/// until it is open, writes, and waits until the write finishes. It then plays "Ok" and
		/// refreshes the load button so that a new save can make it clickable.
		/// </summary>
		private IEnumerator CO_SaveToCloud()
		{
			if (GameServices.LocalUser == null || !GameServices.LocalUser.authenticated)
			    yield break;

			VKGameSystem.Shared.OpenRemoteSave();

			yield return this.WaitUntil(() => VKGameSystem.Shared.IsRemoteSaveOpen);

			VKGameSystem.Shared.SaveToRemote();

			yield return this.WaitUntil(() => VKGameSystem.Shared.IsRemoteSaveFinished);

			MasterAudio.PlaySoundAndForget("Ok");
			UpdateCloudSaveExist();
			handleCloundJob.Invalidate();
		}

		private void Handle_CloudLoad()
		{
			CO_LoadFromCloud().StartSchedulerUpdate(ref handleCloundJob);
		}

		/// <summary>
		/// Mirrors the save coroutine but loads instead, and leaves the load button as it is.
		/// </summary>
		private IEnumerator CO_LoadFromCloud()
		{
			if (GameServices.LocalUser == null || !GameServices.LocalUser.authenticated)
				yield break;

			VKGameSystem.Shared.OpenRemoteSave();

			yield return this.WaitUntil(() => VKGameSystem.Shared.IsRemoteSaveOpen);

			VKGameSystem.Shared.LoadFromRemoteSave();

			yield return this.WaitUntil(() => VKGameSystem.Shared.IsRemoteLoadFinished);

			MasterAudio.PlaySoundAndForget("Ok");

			handleCloundJob.Invalidate();
		}

		/// <summary>
		/// The load button is enabled only when VKGameSystem reports a login and the fetch callback
		/// then finds a non-null CloudSaves. When logged in, the enabled state is set inside that
		/// callback rather than directly in this method.
		/// </summary>
		private void UpdateCloudSaveExist()
		{
			if (VKGameSystem.Shared.isUserLogin == true)
			{
				VKGameSystem.Shared.FetchCloudSaves( () =>
				{
					if (VKGameSystem.Shared.CloudSaves != null)
					{
						btnCloudLoad.enabled = true;
					}
					else
					{
						btnCloudLoad.enabled = false;
					}
				});
			}
			else
			{
				btnCloudLoad.enabled = false;
			}
		}

		/// <summary>
		/// Keeps exactly one button of the pair active; SetSFX and SetBGM follow the same rule.
		/// </summary>
		private void SetVibration(bool on)
		{
			if (on == true)
			{
				vibrationOn.gameObject.SetActive(true);
				vibrationOff.gameObject.SetActive(false);
			}
			else
			{
				vibrationOn.gameObject.SetActive(false);
				vibrationOff.gameObject.SetActive(true);
			}
		}

		private void Handle_VibrationOff()
		{
			SetVibration(false);

			// isOffVibration uses the inverted sense: true means vibration is off. SaveUserData
			// then persists the change.
			VKGameSystem.Shared.userData.isOffVibration = true;
			VKGameSystem.Shared.SaveUserData();
		}

		private void Handle_VibrationOn()
		{
			SetVibration(true);

			VKGameSystem.Shared.userData.isOffVibration = false;
			VKGameSystem.Shared.SaveUserData();
		}

		private void SetSFX(bool on)
		{
			if (on == true)
			{
				sfxOn.gameObject.SetActive(true);
				sfxOff.gameObject.SetActive(false);
			}
			else
			{
				sfxOn.gameObject.SetActive(false);
				sfxOff.gameObject.SetActive(true);
			}
		}

		private void SetBGM(bool on)
		{
			if (on == true)
			{
				bgmOn.gameObject.SetActive(true);
				bgmOff.gameObject.SetActive(false);
			}
			else
			{
				bgmOn.gameObject.SetActive(false);
				bgmOff.gameObject.SetActive(true);
			}
		}

		private void Handle_BgmOn()
		{
			SetBGM(true);
			// Updates the user flag and MasterAudio's persistent music mute together, so the
			// stored flag and the audio state match.
			VKGameSystem.Shared.userData.useBgm = true;
			PersistentAudioSettings.MusicMuted = false;
		}

		private void Handle_BgmOff()
		{
			SetBGM(false);
			VKGameSystem.Shared.userData.useBgm = false;
			PersistentAudioSettings.MusicMuted = true;
		}

		private void Handle_SfxOn()
		{
			SetSFX(true);
			VKGameSystem.Shared.userData.useSfx = true;
			// Sound effects are controlled through MixerMuted, not a separate effects setting.
			PersistentAudioSettings.MixerMuted = false;
		}

		private void Handle_SfxOff()
		{
			SetSFX(false);
			VKGameSystem.Shared.userData.useSfx = false;
			PersistentAudioSettings.MixerMuted = true;
		}

		private void Handle_CreditClick()
		{
			// Instantiates the credits prefab and pushes it onto the home UI's layer stack above
			// this panel.
			var ui = "@UI/HomeUI/HomeCreditUI".ToAssetPath().NewNow<HomeCreditUI>();

			HomeUI.Shared.UiManager.PushUi(ui);
		}

		private void Handle_ApplayClick()
		{
			// Commits the pending pick: it is stored in user data, saved, and applied to the live
			// locale, and then the panel asks to close with CONFIRM.
			VKGameSystem.Shared.userData.localeType = selectedLocale;
			VKGameSystem.Shared.SaveUserData();
			LocaleTextManager.Shared.Locale.Value = selectedLocale;
			RequestUiClose?.Invoke(LayeredUiReturnTypes.CONFIRM, null);
		}

		private void InitLanguage()
		{
			buttonMap = new Dictionary<LocaleTextManager.LocaleTypes, SelectableButtonImageSwap>();

			buttonMap.Add(LocaleTextManager.LocaleTypes.ENGLISH, btnLangEng.GetComponent<SelectableButtonImageSwap>());
			buttonMap.Add(LocaleTextManager.LocaleTypes.KOREAN, btnLangKor.GetComponent<SelectableButtonImageSwap>());
			buttonMap.Add(LocaleTextManager.LocaleTypes.JAPANESE, btnLangJpn.GetComponent<SelectableButtonImageSwap>());

			btnLangEng.onClick.AddListener(Handle_LangEngClick);
			btnLangKor.onClick.AddListener(Handle_LangKorClick);
			btnLangJpn.onClick.AddListener(Handle_LangJpnClick);

			// Seeds the highlight and selectedLocale from the current locale, so Apply without a
			// new pick keeps the language unchanged.
			SetSelectedLanguage(LocaleTextManager.Shared.Locale);
		}

		private void Handle_LangJpnClick()
		{
			SetSelectedLanguage(LocaleTextManager.LocaleTypes.JAPANESE);
		}
		private void Handle_LangKorClick()
		{
			SetSelectedLanguage(LocaleTextManager.LocaleTypes.KOREAN);
		}
		private void Handle_LangEngClick()
		{
			SetSelectedLanguage(LocaleTextManager.LocaleTypes.ENGLISH);
		}

		/// <summary>
		/// Resets all three buttons to the normal sprite before marking the chosen one, so only one
		/// ever looks selected. type must be one of the mapped locales; any other key makes the
		/// indexer throw KeyNotFoundException.
		/// </summary>
		private void SetSelectedLanguage(LocaleTextManager.LocaleTypes type)
		{
			foreach (var pair in buttonMap)
			{
				pair.Value.SetNormalSprite();
			}
			buttonMap[type].SetSelectedSprite();
			selectedLocale = type;
		}
	} /* class: HomeSettingConfigUI */
} /* namespace Evnonex */
