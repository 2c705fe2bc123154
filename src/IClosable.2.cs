/// <summary>
/// Contract for objects with a Close method that releases their state.
/// </summary>
public interface IClosable
{
    void Close();
}
