/*
 * Notified through two separate callbacks when equipment becomes valid or invalid.
 */
namespace Evnonex {

public interface IEquipValidListener {
	void OnEquipValidate();
	void OnEquipInvalidate();
}

} // namespace Evnonex
