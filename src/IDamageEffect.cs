/*
 * Reference-counted, closable effect that is applied to a target HpUnit through ApplyDamageEffect.
 */
namespace Evnonex {

public interface IDamageEffect : IReferenceCountable, IClosable {
	void ApplyDamageEffect(HpUnit target);
}

} // namespace Evnonex
