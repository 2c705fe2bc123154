using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// A weapon kind, made from the weapon table: its art, views, names, build cost and growth.
	/// </summary>
	public class WeaponModel : DbModel
	{
		[JsonProperty("arts")] [JsonConverter(typeof(DataProxy<WeaponArtsModel>.Converter))]
		public DataProxy<WeaponArtsModel> artsProxy;

		/// <summary>
		/// Hit assets that replace those of the art's motions, when set.
		/// </summary>
		[JsonProperty("hit")] public WeaponHitAssetModel hitOverride;

		[JsonProperty("view1")] public AssetPath pathView1;
		[JsonProperty("view2")] public AssetPath pathView2;
		[JsonProperty("slot-view")] public AssetPath pathSlotView;

		public LocaleStringKey nameKey;
		public LocaleStringKey descKey;

		public int buildCoreCost;
		public long buildSoulCost;
		public int revealRequireRuncount;
		public GeneralGrades enduranceGrade;
		public float levelupGrowth;

		/// <summary>
		/// The first view, or the second when the weapon has only that one.
		/// </summary>
		[JsonIgnore] public AssetPath SafeView1Path => pathView1 ?? pathView2;

		/// <summary>
		/// The second view of a two-hand weapon, or the first when it has only one.
		/// </summary>
		[JsonIgnore] public AssetPath SafeView2Path => pathView2 ?? pathView1;

		public static WeaponModel Create(string key)
		{
			WeaponModel m = new WeaponModel();
			m.dbKey = key;
			return m;
		}

		/// <summary>
		/// Push power of a hit by the weapon's push grade.
		/// </summary>
		public static float GetHitPushPower(GeneralGrades g)
		{
			switch (g) {
				case GeneralGrades.S: return 8f;
				case GeneralGrades.A: return 6f;
				case GeneralGrades.B: return 4f;
				case GeneralGrades.C: return 2f;
				default: return 1f;
			}
		}

		public void SetupWithWeaponTable(ref WeaponTableData db)
		{
			// Names are the table key followed by ".NAME" and ".DESC", as for heroes.
			nameKey = new LocaleStringKey($"{db.key}.NAME");
			descKey = new LocaleStringKey($"{db.key}.DESC");

			// Art models are keyed by the weapon type name.
			artsProxy = new DataProxy<WeaponArtsModel>(db.artsType.ToString());

			if (!db.bundleName.IsNullOrEmpty()) {
				pathView1 = db.view1AssetName.IsNullOrEmpty() ? null : (AssetPath)$"{db.bundleName}@{db.view1AssetName}";
				pathView2 = db.view2AssetName.IsNullOrEmpty() ? null : (AssetPath)$"{db.bundleName}@{db.view2AssetName}";
				pathSlotView = db.viewSlot.IsNullOrEmpty() ? null : (AssetPath)$"{db.bundleName}@{db.viewSlot}";
			}

			buildCoreCost = db.buildCoreCost;
			buildSoulCost = db.buildCost;
			revealRequireRuncount = db.revealRequireRuncount;
			enduranceGrade = db.enduranceGrade;
			levelupGrowth = db.levelupGrowth;
		}

		protected override void DoClose()
		{
			artsProxy?.Close();
			artsProxy = null;
			hitOverride?.Close();
			hitOverride = null;
			pathView1?.Close();
			pathView1 = null;
			pathView2?.Close();
			pathView2 = null;
			pathSlotView?.Close();
			pathSlotView = null;
			nameKey = null;
			descKey = null;
			base.DoClose();
		}
	}
}
