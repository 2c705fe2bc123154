/*
 * Loads the hero table from Resources and indexes its rows; the indexer only works after Load has
 * built defineMap, and throws for a key with no row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Hero table. Resources/Data/heroTable.json holds the rows; Load keys them by "key".
	/// </summary>
	public class HeroTableAsset : ScriptableObject
	{
		const string kPATH = "Data/heroTable";

		public List<HeroTableData> rows;

		[NonSerialized] public Dictionary<string, HeroTableData> defineMap;

		public HeroTableData this[string key] => defineMap[key];

		public static HeroTableAsset Load()
		{
			var asset = Resources.Load<HeroTableAsset>(kPATH);
			asset.defineMap = new Dictionary<string, HeroTableData>(asset.rows.Count);
			// Add throws on a duplicate key, so two rows sharing a key stop the load.
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
