using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Defense table of heroes and monsters. Resources/Data/defenseTable.json holds the rows; Load keys them by "key".
	/// </summary>
	public class DefenseTableAsset : ScriptableObject
	{
		const string kPATH = "Data/defenseTable";

		public List<DefenseTableData> rows;

		[NonSerialized] public Dictionary<string, DefenseTableData> defineMap;

		public DefenseTableData this[string key] => defineMap[key];

		public static DefenseTableAsset Load()
		{
			var asset = Resources.Load<DefenseTableAsset>(kPATH);
			asset.defineMap = new Dictionary<string, DefenseTableData>(asset.rows.Count);
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
