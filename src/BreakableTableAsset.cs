using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Breakable objects table. Resources/Data/breakableTable.json holds the rows; Load keys them by "key".
	/// </summary>
	public class BreakableTableAsset : ScriptableObject
	{
		const string kPATH = "Data/breakableTable";

		public List<BreakableTableData> rows;

		[NonSerialized] public Dictionary<string, BreakableTableData> defineMap;

		public static BreakableTableAsset Load()
		{
			var asset = Resources.Load<BreakableTableAsset>(kPATH);
			asset.defineMap = new Dictionary<string, BreakableTableData>(asset.rows.Count);
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
