using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Weapon arts settings asset, loaded by GameSettings from Data/artsConfig; the game reads
    /// none of its values yet.
    /// </summary>
    public class WeaponArtsConfig : ScriptableObject
    {
    }
}
