/*
 * Notified with the HeroInstanceDbModel of a hero that was unlocked.
 */
namespace Evnonex {

public interface IHeroUnlockListener {
	void OnHeroUnlocked(HeroInstanceDbModel imodel);
}

} // namespace Evnonex
