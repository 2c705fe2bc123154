/*
 * Constant song key strings, so that callers share one spelling of keys such as boss-hp.
 */
using UnityEngine;

namespace Evnonex {
public static class SongConsts {

	public const string kRAID = "raid";
	public const string kHOME = "home";
	public const string kBATTLE = "battle";
	public const string kBOSS = "boss";
	public const string kBOSS2 = "boss2";
	public const string kBOSS_HP = "boss-hp";
	public const string kENDING = "ending";
}

} // namespace Evnonex
