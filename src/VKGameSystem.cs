using System;
using System.Text;
using EasyMobile;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Holds the player's data for the whole run on the StaticFramework object, and moves it to and
	/// from the signed-in user's cloud save. Each cloud step sets its flag only when it succeeds; a
	/// failure is logged.
	/// </summary>
	public class VKGameSystem : MonoBehaviour
	{
		public const string kCLOUD_SAVE_NAME = "evnonex-user";

		private static VKGameSystem shared;

		public bool isUserLogin;

		public UserGameData userData { get; private set; }

		/// <summary>
		/// Raised when the user data's raid hero changes; it follows the user data across a cloud
		/// load.
		/// </summary>
		public event Action<UserGameData, string, string> DidRaidActiveHeroInstanceKeyChanged;

		SavedGame remoteSave;

		public bool IsRemoteSaveOpen { get; private set; }
		public bool IsRemoteSaveFinished { get; private set; }
		public bool IsRemoteLoadFinished { get; private set; }
		/// <summary>
		/// The user's cloud saves from the last fetch; null when there are none.
		/// </summary>
		public SavedGame[] CloudSaves { get; private set; }

		public static VKGameSystem Shared {
			get {
				return shared;
			}
		}

		public static VKGameSystem Create()
		{
			if (shared == null) {
				shared = StaticFramework.GetOrCreate().AddComponent<VKGameSystem>();
				shared.SetUserData(UserGameData.LoadOrCreate());
			}
			return shared;
		}

		public void SaveUserData()
		{
			userData.Save();
		}

		// Level-ups and unlocks are saved straight into VkDB, which keeps them only until the next
		// start; the user data file takes them with its next save, at the latest here.
		void OnApplicationPause(bool paused)
		{
			if (paused) {
				SaveUserData();
			}
		}

		void OnApplicationQuit()
		{
			SaveUserData();
		}

		void SetUserData(UserGameData data)
		{
			if (userData != null) {
				userData.DidRaidActiveHeroInstanceKeyChanged -= Handle_DidRaidActiveHeroInstanceKeyChanged;
			}
			userData = data;
			userData.DidRaidActiveHeroInstanceKeyChanged += Handle_DidRaidActiveHeroInstanceKeyChanged;
		}

		void Handle_DidRaidActiveHeroInstanceKeyChanged(UserGameData sender, string oldvalue, string newvalue)
		{
			DidRaidActiveHeroInstanceKeyChanged?.Invoke(sender, oldvalue, newvalue);
		}

		#region cloud save

		public void OpenRemoteSave()
		{
			IsRemoteSaveOpen = false;
			GameServices.SavedGames.OpenWithAutomaticConflictResolution(kCLOUD_SAVE_NAME, (game, error) => {
				if (error != null) {
					KyExtension.DWarning($"[CLOUD] open failed: {error}");
					return;
				}
				remoteSave = game;
				IsRemoteSaveOpen = true;
			});
		}

		/// <summary>
		/// Writes the same data as the local save into the open cloud save.
		/// </summary>
		public void SaveToRemote()
		{
			IsRemoteSaveFinished = false;
			var bytes = Encoding.UTF8.GetBytes(userData.ToSaveJson().ToString());
			GameServices.SavedGames.WriteSavedGameData(remoteSave, bytes, (game, error) => {
				if (error != null) {
					KyExtension.DWarning($"[CLOUD] save failed: {error}");
					return;
				}
				IsRemoteSaveFinished = true;
			});
		}

		/// <summary>
		/// The cloud data replaces the user data and the local save. Instance models already loaded
		/// in this run keep their values (VkDB caches them) until the next start.
		/// </summary>
		public void LoadFromRemoteSave()
		{
			IsRemoteLoadFinished = false;
			GameServices.SavedGames.ReadSavedGameData(remoteSave, (game, data, error) => {
				if (error != null) {
					KyExtension.DWarning($"[CLOUD] load failed: {error}");
					return;
				}
				SetUserData(UserGameData.FromSaveJson(JObject.Parse(Encoding.UTF8.GetString(data))));
				userData.Save();
				IsRemoteLoadFinished = true;
			});
		}

		public void FetchCloudSaves(Action callback)
		{
			GameServices.SavedGames.FetchAllSavedGames((games, error) => {
				if (error != null) {
					KyExtension.DWarning($"[CLOUD] fetch failed: {error}");
				}
				CloudSaves = (error == null && games.Length > 0) ? games : null;
				callback();
			});
		}

		#endregion

		void OnDestroy()
		{
			userData.DidRaidActiveHeroInstanceKeyChanged -= Handle_DidRaidActiveHeroInstanceKeyChanged;
			DidRaidActiveHeroInstanceKeyChanged = null;
			// Shared is cleared only if it still points at this instance.
			if (shared == this) {
				shared = null;
			}
		}
	}
}
