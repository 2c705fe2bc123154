using UnityEngine;

namespace Evnonex {
/// <summary>
/// Layers, layer masks and sorting layers shared by the scenes and prefabs. A mask is
/// 1 &lt;&lt; layer, so a layer number and its mask must change together.
/// </summary>
public static class CommonConsts {

	public const int kLAYER_UI = 5;
	public const int kLAYER_TERRAIN = 8;
	public const int kLAYER_BATTLE_UNIT = 9;
	public const int kLAYER_UI_CUSTOM = 10;

	public const int kLAYERMASK_TERRAIN = 1 << kLAYER_TERRAIN;
	public const int kLAYERMASK_BATTLE_UNIT = 1 << kLAYER_BATTLE_UNIT;
	public const int kLAYERMASK_UI_CUSTOM = 1 << kLAYER_UI_CUSTOM;

	/// <summary>
	/// Unity's Default sorting layer always has id 0.
	/// </summary>
	public const int kSORTING_LAYER_ID_DEFAULT = 0;
	public const int kSORTING_LAYER_ID_FX = 1;
	public const int kSORTING_LAYER_ID_UI = 2;

	/// <summary>
	/// Key used when none is given, e.g. a TargetSensor without a sensorKey.
	/// </summary>
	public const string kDEFAULT = "default";
	public static readonly int kDEFAULT_HASH = Animator.StringToHash(kDEFAULT);
}

} // namespace Evnonex
