namespace Evnonex {

/// <summary>
/// Marks a parent that sets up the HpUnits under it itself; HpUnit.Start looks for it.
/// </summary>
public interface IHpUnitInitializer {
}

} // namespace Evnonex
