using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Buff table. Resources/Data/buffTable.json holds the rows; Load keys them by buff type.
	/// </summary>
	public class BuffTableAsset : ScriptableObject
	{
		const string kPATH = "Data/buffTable";

		public List<BuffTableData> rows;

		[NonSerialized] public Dictionary<BuffTypes, BuffTableData> defineMap;

		public static BuffTableAsset Load()
		{
			var asset = Resources.Load<BuffTableAsset>(kPATH);
			asset.defineMap = new Dictionary<BuffTypes, BuffTableData>(asset.rows.Count);
			foreach (var row in asset.rows)
				asset.defineMap.Add(row.type, row);
			return asset;
		}
	}
}
