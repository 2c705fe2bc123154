/// <summary>
/// Contract for objects that can be cleared and reinitialised.
/// </summary>
public interface IClearInit
{
    void Clear();
    void Init();
}
