/*
 * Keeps one shared player model, restored from JSON saved in PlayerPrefs under one key or created
 * blank, and writes it back as indented JSON on Save. Shared loads lazily on first access.
 * LoadOrCreate closes the previous instance first, and DoClose clears the static reference only if
 * the closed instance is still the shared one.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Evnonex {
	public class PlayerModel : ClosableBase {
		public const string kPLAYER_DATA_KEY = "love";

		static PlayerModel shared;

		public static void LoadOrCreate()
		{
			if(shared != null) {
				// Closing runs DoClose, which sets shared to null before it is reassigned below.
				shared.Close();
			}

			if(PlayerPrefs.HasKey(kPLAYER_DATA_KEY)) {
				shared = LoadFromJsonString(PlayerPrefs.GetString(kPLAYER_DATA_KEY));
			}
			else {
				shared = CreateNew();
			}
		}

		static PlayerModel CreateNew()
		{
			return CreateFromBlank();
		}

		public static PlayerModel LoadFromTestJson()
		{
			KyExtension.DWarning("[LOAD DEBUG TEST PLAYER DATA]");
			return LoadFromJsonString(KyExtension.LoadTextAsset("DB/player").text);
		}

		static PlayerModel LoadFromJsonString(string json_str)
		{
			JToken jt = JToken.Parse(json_str);
			PlayerModel new_model = jt.ToObject<PlayerModel>();

			return new_model;
		}

		public static bool Save()
		{
			// Reading Shared loads or creates a model if none exists, so Save can write a fresh
			// blank model.
			if(Shared == null || Shared.IsClosed) {
				return false;
			}
			PlayerPrefs.SetString(kPLAYER_DATA_KEY, Shared.ToJsonString(true));
			PlayerPrefs.Save();
			return true;
		}

		public static void DebugPrint()
		{
			KyExtension.DLog(Shared.ToJsonString(true));
		}

		public static PlayerModel Shared {
			get {
				if(shared == null) {
					LoadOrCreate();
				}
				return shared;
			}
		}
		 
		
		protected override void DoClose()
		{
			// Closing an older instance leaves a newer shared one in place.
			if(shared == this)
				shared = null;
		}

		protected static PlayerModel CreateFromBlank()
		{
			var newmodel = new PlayerModel();

			return newmodel;
		}
	}
}
