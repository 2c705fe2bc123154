/*
 * Load builds defineMap from the serialized rows on each call; the map is not serialized, so the
 * indexer works only after Load, and Add throws if two rows share a key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Weapon arts table. Resources/Data/weaponArtsTable.json holds the rows; Load keys them by "key".
	/// </summary>
	public class WeaponArtsTableAsset2 : ScriptableObject
	{
		const string kPATH = "Data/weaponArtsTable";

		public List<WeaponArtsTableData> rows;

		[NonSerialized] public Dictionary<string, WeaponArtsTableData> defineMap;

		public WeaponArtsTableData this[string key] => defineMap[key];

		public static WeaponArtsTableAsset2 Load()
		{
			var asset = Resources.Load<WeaponArtsTableAsset2>(kPATH);
			asset.defineMap = new Dictionary<string, WeaponArtsTableData>(asset.rows.Count);
			// The indexer also throws for a key no row has.
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
