using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Monster stats table. Resources/Data/monsterTable.json holds the rows; Load keys them by "key".
	/// </summary>
	public class MonsterTableAsset : ScriptableObject
	{
		const string kPATH = "Data/monsterTable";

		public List<MonsterTableData> rows;

		[NonSerialized] public Dictionary<string, MonsterTableData> defineMap;

		public MonsterTableData this[string key] => defineMap[key];

		public static MonsterTableAsset Load()
		{
			var asset = Resources.Load<MonsterTableAsset>(kPATH);
			asset.defineMap = new Dictionary<string, MonsterTableData>(asset.rows.Count);
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.key, row);
			return asset;
		}
	}
}
