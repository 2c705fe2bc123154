/*
 * Load fetches the asset from Resources and builds defineMap from its rows. The indexer reads only
 * that map, so it needs Load first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Servant table. Resources/Data/servantTable.json holds the rows; Load keys them by "key".
	/// </summary>
	public class ServantTableAsset : ScriptableObject
	{
		const string kPATH = "Data/servantTable";

		public List<ServantTableData> rows;

		[NonSerialized] public Dictionary<string, ServantTableData> defineMap;

		/// <summary>
		/// An unknown key throws KeyNotFoundException.
		/// </summary>
		public ServantTableData this[string key] => defineMap[key];

		public static ServantTableAsset Load()
		{
			var asset = Resources.Load<ServantTableAsset>(kPATH);
			asset.defineMap = new Dictionary<string, ServantTableData>(asset.rows.Count);
			// Dictionary.Add throws on a repeated key, so every row key must be unique.
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
