using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Hero stats per grade and level. Resources/Data/heroLeveling.json holds the rows; Load puts
	/// each grade's rows at their level, so levels must run from 0 without gaps.
	/// </summary>
	public class HeroLevelingAsset : ScriptableObject
	{
		const string kPATH = "Data/heroLeveling";

		public List<HeroLevelingData> rows;

		[NonSerialized] public Dictionary<GeneralGrades, HeroLevelingData[]> defineMap;

		public HeroLevelingData GetData(GeneralGrades grade, int level) => defineMap[grade][level];

		public static HeroLevelingAsset Load()
		{
			var asset = Resources.Load<HeroLevelingAsset>(kPATH);
			var counts = new Dictionary<GeneralGrades, int>();
			foreach (var row in asset.rows) {
				counts.TryGetValue(row.grade, out int n);
				counts[row.grade] = n + 1;
			}
			asset.defineMap = new Dictionary<GeneralGrades, HeroLevelingData[]>(counts.Count);
			foreach (var it in counts)
				asset.defineMap.Add(it.Key, new HeroLevelingData[it.Value]);
			foreach (var row in asset.rows)
				asset.defineMap[row.grade][row.level] = row;
			return asset;
		}
	}
}
