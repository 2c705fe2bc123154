namespace Evnonex {

/// <summary>
/// Both operands are passed by ref, so the operation can also change them.
/// </summary>
public delegate T OpAction<T>(ref T a, ref T b);

} // namespace Evnonex
