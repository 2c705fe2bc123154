using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Evnonex
{
	/// <summary>
	/// The bundled config (Resources/Data/config): tuning values under "settings", and the DB files
	/// LocalDataLoader reads under "models" ({"TypeName": ["path", ...]}) and "multi-models".
	/// </summary>
	public static class Config
	{
		public const string kCONFIG_PATH = "Data/config";

		public class Settings
		{
			// touch and input, in unscaled seconds and screen pixels
			public float longtouchTime;
			public float fingerSwipeCheckTime;
			public float swipeThreshold;
			public float tapCancelDragThreshold;
			public float chargeInputTime;
			public float chargeMoveCancelTime;
			public float autoRangeActionTime;

			// virtual pad: radius in world units, show delay in seconds, input threshold as a ratio
			public float vpadRadius;
			public float vpadShowThreshold;
			public float vpadInputThreshold;

			// camera
			public float cameraFocusDistanceOnMelee;
			public float cameraFocusDistanceOnRange;
			public float cameraZoomOnRange;

			// hero and targeting, in world units and seconds
			public float heroViewRunVelocity;
			public float collisionVelocityThreshold;
			public float followDistance;
			public float nearDistance;
			public float retargetThreshold;
			public float targetForceLockTime;

			// damage
			public float damageFlashTime;
			public float damageImuneTime;
			/// <summary>
			/// Hit fx per damage type; PHYSICAL is the fallback for the other types.
			/// </summary>
			public Dictionary<DamageTypes, AssetPath> damageFxMap;

			// weapon endurance
			public float weaponReduceEndurancePerAttack;
			public float weaponRepairPerSec;
		}

		static JObject jConfig;

		public static Settings settings { get; private set; }

		public static void LoadConfig()
		{
			jConfig = kCONFIG_PATH.LoadJson();
			settings = jConfig["settings"].ToObject<Settings>();
		}

		public static JObject GetConfigJson()
		{
			return jConfig;
		}
	}
}
