/*
 * Loads game data named in the config JSON into LocalDB, then clears PlayerPrefs and reloads the
 * player model. Each "models" entry pairs a type name with resource paths, and each path is parsed
 * through a ParseModel<T> built by reflection. Each "multi-models" path holds objects whose "@"
 * key names their own type. This file also holds a localized string key with its JSON converter, a
 * component that refreshes TextMeshPro text and font when the locale changes, and the manager that
 * keeps the current locale and its font.
 */
using Newtonsoft.Json.Linq;
using Sirenix.OdinInspector;
using System;
using System.Reflection;
using UnityEngine;

namespace Evnonex {
	/// <summary>
	/// Reads the JSON files named in the config into LocalDB. Type names resolve as
	/// "Evnonex.&lt;name&gt;", ignoring case.
	/// </summary>
	public class LocalDataLoader {
		public const string type_format = "Evnonex.{0}";
		public const string kPATH_FORMAT = "DB/{0}";
		/// <summary>
		/// An object carrying this key names its own model type, e.g. {"@":"Badge"} maps to
		/// Evnonex.Badge.
		/// </summary>
		const string kMODEL_TYPE_NAME = "@";

		static MethodInfo miParseModel;
		static MethodInfo miUpdateLocalDBData;

		static bool useLogging = true;

		public static void Load()
		{
			// The MethodInfos are looked up once. UpdateLocalDBData is private, so it needs the
			// NonPublic flag. Generic versions are built per type with MakeGenericMethod because
			// the type is only known at runtime.
			if(miParseModel == null) {
				miParseModel = typeof(LocalDataLoader).GetMethod(nameof(ParseModel));
				miUpdateLocalDBData = typeof(LocalDataLoader).GetMethod(nameof(UpdateLocalDBData), BindingFlags.Static | BindingFlags.NonPublic);
			}

			var jConfig = Config.GetConfigJson();
			// The config must hold both "models" and "multi-models"; each cast gives null if its
			// key is absent.
			var jModels = jConfig["models"] as JObject;

			// 모델을 읽는다
			foreach(var it in jModels) {
				// 1. JObject 의 Key로 모델 타입을 인식한다
				Type mt;
				try {
					// throwOnError and ignoreCase are both true, so "badge" resolves to
					// Evnonex.Badge. An unknown name logs an error and skips every path listed for
					// that key.
					mt = Type.GetType(KyExtension.Form(type_format, it.Key), true, true);
				} catch(Exception) {
					KyExtension.DError(KyExtension.Form("Error on identify Model-System.Type: {0}", it.Key));
					continue;
				}

				// 2. 모델을 파싱한다
				var jarr = it.Value as JArray;
				foreach(var it2 in jarr) {
					// JArray 내용이 모델의 Json Text path. (DB/폴더경로)
					miParseModel.MakeGenericMethod(mt).Invoke(null, new object[] { it2.Value<string>() });
				}
			}

			// multi-model 을 읽음
			{
				var marr = jConfig["multi-models"] as JArray;
				foreach(var it in marr) {
					ParseMultiModel(it.Value<string>());
				}

				// reset Playerprefs
				PlayerPrefs.DeleteAll();
				PlayerModel.LoadOrCreate();
			}
		}
		
		// ] 헤더가 없는 다수의 Json 오브젝트 파일을 읽는다
		public static void ParseMultiModel(string path)
		{
			KyExtension.DLog(KyExtension.Form("ParseMultiModel {0}", path));
			var jtoken = KyExtension.LoadJToken(KyExtension.Form(kPATH_FORMAT, path));

			var type = jtoken.Type;
			if(type == JTokenType.Array) {
				var jarr = jtoken as JArray;
				// Every element must be a JSON object, since the typed foreach casts each one.
				foreach(JObject jobj in jarr) {

					if(jobj == null)
						continue;
						
					object model;
					// With dbupdate true, an object that parses to an IDbModel is stored in
					// LocalDB. Objects without "@", or with an unknown type, are only logged.
					if(!TryParseObjectModel(jobj, true, out model)) {
						Log("Multi-model Parse FAILED\n", jobj.ToJsonString(true));
					}
				}
			}
			else if(type == JTokenType.Object) {
				var jobj = jtoken as JObject;
				object model;
				if(!TryParseObjectModel(jobj, true, out model)) {
					Log("Multi-model Parse FAILED\n", jobj.ToJsonString(true));
				}
			}
		}

		// DBData(ex: badge...)는 { 에 "@" 식별자가 붙어있다
		static void UpdateLocalDBData<T>(T data) where T : IDbModel
		{
			LocalDB.Shared.UpdateData(data);
		}

		public static bool TryParseObjectModel(JObject jobj, bool dbupdate, out object model)
		{
			model = null;

			// 모델 타입 구분 : @
			JToken jt;
			// Without "@", false is returned so ParseModel can fall back to deserializing as its
			// own T.
			if(!jobj.TryGetValue(kMODEL_TYPE_NAME, out jt)) {
				return false;
			}

			// @ 키가 있을 경우 모델하고 값을 읽어 해당 class를 판단 후 해당 class로 instance
			var model_type_name = jt.Value<string>();
			Type mt;
			try {
				mt = Type.GetType(KyExtension.Form(type_format, model_type_name), true, true);
			} catch(Exception) {
				KyExtension.DError(KyExtension.Form("Error on identify Model-System.Type: {0}", model_type_name));
				return false;
			}


			// A model whose type is not an IDbModel still returns true but is not stored.
			model = jobj.ToObjectWith(mt);

			if(dbupdate) {
				var dbModel = model as IDbModel;
				if(dbModel != null) {
					// The model is statically typed as object, so reflection supplies mt as T for
					// UpdateLocalDBData.
					miUpdateLocalDBData.MakeGenericMethod(mt).Invoke(null, new object[] { dbModel });
				}
			}
			
			return true;
		}


		public static void ParseModel<T>(string path) where T : IDbModel
		{
			var modelType = typeof(T);

			KyExtension.DLog(KyExtension.Form("ParseModel<{0}> /{1}", modelType.ToString(), path));

			// Text 리소스를 읽어 문자열로
			var textData = KyExtension.LoadText(KyExtension.Form(kPATH_FORMAT, path));

			// Parse 품으로 통과시킨다
			JToken jt = JToken.Parse(textData);

			// 모델 파싱
			var type = jt.Type;
			if(type == JTokenType.Array) {
				var jarr = jt as JArray;
				foreach(var jobj in jarr) {
					object model;
					// dbupdate is false here because this method stores the result itself; the
					// cast to T requires the "@" type to be assignable to T.
					if(TryParseObjectModel(jobj as JObject, false, out model)) {
						LocalDB.Shared.UpdateData((T)model);
					}
					else {
						// 기존 방식으로 처리
						var data = jobj.ToObject<T>();
						Log(data.ToJsonString(true));
						LocalDB.Shared.UpdateData(data);
					}
				}
			}
			else if(type == JTokenType.Object) {
				object model;
				if(TryParseObjectModel(jt as JObject, false, out model)) {
					LocalDB.Shared.UpdateData((T)model);
				}
				else {
					// 기존 방식으로 처리
					var data = jt.ToObject<T>();
					Log(data.ToJsonString(true));
					LocalDB.Shared.UpdateData(data);
				}
			}
		}


		static void Log(params string[] args)
		{
			if(!useLogging)
				return;

			Debugx.Log(args.JoinString());
		}
	}

	/// <summary>
	/// 문자열 참조 키를 담고, LocaleTextManager 를 통해 텍스트로 변경한다
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(LocaleStringKey.Converter))]
	public class LocaleStringKey : IClosable {
		public string key;

		public LocaleStringKey(string key)
		{
			this.key = key;
		}

		public void Close()
		{
			key = null;
		}

		public override string ToString()
		{
			// Both ToString and the string conversion give the localized text; only the key field
			// keeps the raw key.
			return key.ToLocalized();
		}

		public static implicit operator LocaleStringKey(string key)
		{
			return new LocaleStringKey(key);
		}

		public static implicit operator string(LocaleStringKey lc)
		{
			return lc.key.ToLocalized();
		}

		// json 의 문자열 참조 키를 LocaleStringKey 로 변환한다
		public class Converter : Newtonsoft.Json.JsonConverter {

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
			{
				if(value == null) { writer.WriteNull(); return; }

				var localeStringKey = value as LocaleStringKey;
				// The raw key is written, not the localized text, so reading the JSON back
				// restores the same key.
				writer.WriteValue(localeStringKey.key);
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
			{
				if(reader.TokenType == Newtonsoft.Json.JsonToken.Null) {
					return null;
				}

				var jt = JToken.Load(reader);
				// Only string tokens make a key; numbers, objects and other tokens yield null.
				switch(jt.Type) {
					case JTokenType.String:
						// json 안의 txtKey로 부터 문자열 값을 읽어온다
						return new LocaleStringKey(jt.Value<string>());
				}

				return null;
			}

			public override bool CanConvert(Type object_type)
			{
				return typeof(LocaleStringKey).IsAssignableFrom(object_type);
			}
		}

	}

	public static class LocaleStringExtension {
		public static string ToLocalized(this string key)
		{
			// Warn: 일부 Locale Text 는 없을 수 있기 때문에 그런 경우 {key} 를 그대로 text 로 사용한다
			var str = LocaleTextManager.Shared.GetLocaleText(key);
			// A key with no table entry is shown as the key itself.
			return str ?? key;
		}
	}

	[RequireComponent(typeof(TMPro.TMP_Text))]
	public class LocaleText : SerializedMonoBehaviour {
		public string textKey;
		// shere font material 은 자신과 textKey 가 같은 프레팹의 material 만 사용 가능함
		[SerializeField]
		public Material fontMaterial;

		private TMPro.TMP_Text cachedText;

		private void Awake()
		{
			cachedText = GetComponent<TMPro.TMP_Text>();
		}

		private void OnDestroy()
		{
			cachedText = null;
			textKey = null;
			fontMaterial = null;
		}

		private void OnEnable()
		{
			// LocaleTextManager.Shared must exist before this runs. Updating right away catches
			// locale changes made while the component was disabled.
			LocaleTextManager.Shared.Locale.Changed += Handle_DidChangeLocale;
			// 한번 업데이트 해준다
			UpdateLocale();
		}

		private void OnDisable()
		{
			LocaleTextManager.Shared.Locale.Changed -= Handle_DidChangeLocale;
		}

		private void Handle_DidChangeLocale(LocaleTextManager sender, LocaleTextManager.LocaleTypes oldvalue, LocaleTextManager.LocaleTypes newvalue)
		{
			UpdateLocale();
		}

		void UpdateLocale()
		{
			cachedText.font = LocaleTextManager.Shared.localeFont;
			if(fontMaterial != null) {
				// The custom material takes the current font's atlas texture, so it keeps matching
				// after a font swap.
				fontMaterial.SetTexture(ShaderConsts.MainTex, cachedText.font.material.mainTexture);
				cachedText.fontMaterial = fontMaterial;
			}

			// textKey 가 없다면 터치하지 않는다
			if(!textKey.IsNullOrEmpty()) {
				cachedText.text = textKey.ToLocalized();
			}
		}
	}

	public class LocaleTextManager : SerializedMonoBehaviour {
		#region enums
		[Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public enum LocaleTypes {
			ENGLISH,
			KOREAN,
			JAPANESE,
			CHINESE,
		}
		#endregion

		#region members
		private static LocaleTextManager shared;
		public TMPro.TMP_FontAsset localeFont;
		#endregion

		#region properties
		public static LocaleTextManager Shared {
			get {
				return shared;
			}
		}

		public BasicFSM<LocaleTextManager, LocaleTypes> Locale { get; protected set; }
		#endregion

		#region public
		/// <summary>
		/// Shared stays null until Create runs. Create reuses an instance found in the scene or
		/// adds one to the object from StaticFramework.GetOrCreate.
		/// </summary>
		public static void Create()
		{
			var inst = GameObject.FindObjectOfType<LocaleTextManager>();
			if(inst != null) {
				shared = inst;
			}
			else {
				var go = StaticFramework.GetOrCreate();
				shared = go.AddComponent<LocaleTextManager>();
			}
		}

		private void Awake()
		{
			// Awake always starts with the English font; only Handle_LocaleChanged swaps it for
			// the saved locale.
			localeFont = GameSettings.Shared.generic.fontEng;
			Locale = new BasicFSM<LocaleTextManager, LocaleTypes>(this, VKGameSystem.Shared.userData.localeType);
			Locale.SetOnChanged(Handle_LocaleChanged);
		}

		private void Start()
		{
			// SetState is given the value read in Awake, with true as its second argument.
			Locale.SetState(Locale.Value, true);
		}
		#endregion

		private void Handle_LocaleChanged(LocaleTextManager sender, LocaleTypes oldvalue, LocaleTypes newvalue)
		{
			switch(newvalue) {
				case LocaleTypes.KOREAN:
					localeFont = GameSettings.Shared.generic.fontKor;
					break;
				case LocaleTypes.JAPANESE:
					localeFont = GameSettings.Shared.generic.fontJpn;
					break;
				case LocaleTypes.CHINESE:
					localeFont = GameSettings.Shared.generic.fontChn;
					break;
				// Covers ENGLISH and any value not listed above.
				default:
					localeFont = GameSettings.Shared.generic.fontEng;
					break;
			}
		}

		public string GetLocaleText(string key)
		{
			// The table is indexed by key and locale; ToLocalized treats a null result as a
			// missing entry.
			return VkDB.localeTable[key, Locale.Value];
		}
	}
}
