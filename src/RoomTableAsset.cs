using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// The normal rooms of each stage theme. Resources/Data/roomTable.json holds the rows; Load
	/// groups them by theme.
	/// </summary>
	public class RoomTableAsset : ScriptableObject
	{
		const string kPATH = "Data/roomTable";

		public List<RoomTableData> rows;

		[NonSerialized] public Dictionary<StageThemeTypes, List<RoomTableData>> themeMap;

		public static RoomTableAsset Load()
		{
			var asset = Resources.Load<RoomTableAsset>(kPATH);
			asset.themeMap = new Dictionary<StageThemeTypes, List<RoomTableData>>();
			foreach (var row in asset.rows) {
				List<RoomTableData> list;
				if (!asset.themeMap.TryGetValue(row.theme, out list)) {
					list = new List<RoomTableData>();
					asset.themeMap.Add(row.theme, list);
				}
				list.Add(row);
			}
			return asset;
		}
	}
}
