namespace Evnonex {

public interface IUpdateTime 
{
	/// <summary>
	/// Advances the object by delta.
	/// </summary>
	void UpdateTime(float delta);
}

} // namespace Evnonex
