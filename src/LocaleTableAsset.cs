using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Locale texts. Resources/Data/localeTable.json holds one row per key with a text per
	/// language; Load keys them by "key".
	/// </summary>
	public class LocaleTableAsset : ScriptableObject
	{
		const string kPATH = "Data/localeTable";

		public List<LocaleTableData> rows;

		[NonSerialized] public Dictionary<string, LocaleTableData> defineMap;

		/// <summary>
		/// The text of the key in the locale, or null when the table has no such key.
		/// </summary>
		public string this[string key, LocaleTextManager.LocaleTypes locale]
		{
			get
			{
				LocaleTableData row;
				if (key == null || !defineMap.TryGetValue(key, out row))
					return null;
				switch (locale) {
					case LocaleTextManager.LocaleTypes.KOREAN: return row.korText;
					case LocaleTextManager.LocaleTypes.JAPANESE: return row.jpnText;
					case LocaleTextManager.LocaleTypes.CHINESE: return row.chnText;
					default: return row.engText;
				}
			}
		}

		public static LocaleTableAsset Load()
		{
			var asset = Resources.Load<LocaleTableAsset>(kPATH);
			asset.defineMap = new Dictionary<string, LocaleTableData>(asset.rows.Count);
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
