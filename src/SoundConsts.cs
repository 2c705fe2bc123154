/*
 * Constant sound name strings in PascalCase, unlike the lowercase hyphenated keys in SongConsts.
 * Because they are const, C# inlines their values at compile time into the code that uses them, so
 * a caller compiled against an old value keeps it until rebuilt.
 */
using UnityEngine;

namespace Evnonex {
public static class SoundConsts {

	public const string kCOIN_GET = "CoinGet";
	public const string kCORE_GET = "CoreGet";
	public const string kPOTION_GET = "PotionGet";
	public const string kSWING = "Swing";
	public const string kHIT_PHYSICAL = "HitPhysical";
	public const string kDODGE = "Dodge";
	public const string kBLOW = "Blow";
	public const string kREWARD = "Reward";
	public const string kHIT_ARCANE = "HitArcane";
	public const string kOK = "Ok";
	public const string kCANCEL = "Cancel";
	public const string kLASER = "Laser";
	public const string kBOMB = "Bomb";
	public const string kWITCH_CLEAR = "WitchClear";
	public const string kBOLT = "Bolt";
	public const string kSHOOT = "Shoot";
	public const string kPOTION_DRINK = "PotionDrink";
	public const string kDROP_BONE = "DropBone";
	public const string kEQUIP = "Equip";
	public const string kPURCHASE = "Purchase";
	public const string kLOSE = "Lose";
	public const string kHOLY = "Holy";
	public const string kCRASH = "Crash";
}

} // namespace Evnonex
