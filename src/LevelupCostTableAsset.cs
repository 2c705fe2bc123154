using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Level-up prices of heroes, weapons and servants. Resources/Data/levelupCostTable.json holds
	/// the rows; Load puts each type's rows at their level, so levels must run from 0 without gaps.
	/// </summary>
	public class LevelupCostTableAsset : ScriptableObject
	{
		const string kPATH = "Data/levelupCostTable";

		public List<LevelupCostTableData> rows;

		[NonSerialized] public Dictionary<LevelupCostTypes, LevelupCostTableData[]> defineMap;

		/// <summary>
		/// The type's prices indexed by the current level.
		/// </summary>
		public LevelupCostTableData[] this[LevelupCostTypes type] => defineMap[type];

		public LevelupCostTableData this[LevelupCostTypes type, int level] => defineMap[type][level];

		public static LevelupCostTableAsset Load()
		{
			var asset = Resources.Load<LevelupCostTableAsset>(kPATH);
			var counts = new Dictionary<LevelupCostTypes, int>();
			foreach (var row in asset.rows) {
				counts.TryGetValue(row.type, out int n);
				counts[row.type] = n + 1;
			}
			asset.defineMap = new Dictionary<LevelupCostTypes, LevelupCostTableData[]>(counts.Count);
			foreach (var it in counts)
				asset.defineMap.Add(it.Key, new LevelupCostTableData[it.Value]);
			foreach (var row in asset.rows)
				asset.defineMap[row.type][row.level] = row;
			return asset;
		}
	}
}
