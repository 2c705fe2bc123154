/// <summary>
/// Contract that records whether an object sits in a pool and which IPool it is linked to.
/// </summary>
public interface IPoolable
{
    bool IsInPool { get; set; }
    IPool LinkedPool { get; set ; }
}
