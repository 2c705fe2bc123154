/*
 * Create gives a model that holds only its db key. SetupWithServantTable then fills the name key,
 * prefab path and shot from one servant table row. DoClose closes the path and shot it owns before
 * calling the base close.
 */
using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// A servant kind, made from the servant table: its name, prefab and shot.
	/// </summary>
	public class ServantBaseModel : DbModel
	{
		[JsonProperty("path")] public AssetPath pathAsset;

		[JsonProperty("shot")] public ServantShotModel servantShot;

		public LocaleStringKey nameKey;

		public static ServantBaseModel Create(string key)
		{
			ServantBaseModel m = new ServantBaseModel();
			m.dbKey = key;
			return m;
		}

		public void SetupWithServantTable(ref ServantTableData db)
		{
			// The name key is the row's key followed by ".NAME".
			nameKey = new LocaleStringKey($"{db.key}.NAME");
			pathAsset = (AssetPath)db.pathAssetBundle;
			// The shot holds its cast by key in a DataProxy; recast and cost are copied from the
			// row.
			servantShot = new ServantShotModel {
				castProxy = new DataProxy<CastModel>(db.castModelKey),
				recast = db.shotRecast,
				cost = db.shotCost,
			};
		}

		protected override void DoClose()
		{
			pathAsset?.Close();
			pathAsset = null;
			servantShot?.Close();
			servantShot = null;
			nameKey = null;
			base.DoClose();
		}
	}
}
