/*
 * Buff hook that receives the attacking HpUnit and its HitContext through OnDamaged.
 */
namespace Evnonex
{

public interface IOnDamagedBuff
{
	void OnDamaged(HpUnit attacker, HitContext hit);
}

} // namespace Evnonex
