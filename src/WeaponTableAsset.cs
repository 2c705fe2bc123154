/*
 * Load rebuilds defineMap from the serialized rows on every call. The indexer reads only that map,
 * so call Load first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Weapon table. Resources/Data/weaponTable.json holds the rows; Load keys them by "key".
	/// </summary>
	public class WeaponTableAsset : ScriptableObject
	{
		const string kPATH = "Data/weaponTable";

		public List<WeaponTableData> rows;

		[NonSerialized] public Dictionary<string, WeaponTableData> defineMap;

		public WeaponTableData this[string key] => defineMap[key];

		public static WeaponTableAsset Load()
		{
			var asset = Resources.Load<WeaponTableAsset>(kPATH);
			asset.defineMap = new Dictionary<string, WeaponTableData>(asset.rows.Count);
			// Add throws on a repeated key, so each row's key must be unique.
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
