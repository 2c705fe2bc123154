/*
 * Supplies an AssetPath for a weapon FSM override through GetWeaponFsmOveridePath.
 */
namespace Evnonex
{

public interface IWeaponFsmOverrider
{
	AssetPath GetWeaponFsmOveridePath();
}

} // namespace Evnonex
