namespace Evnonex {

/// <summary>
/// IPoolable extends this, so every pooled object must implement both Clear and Init.
/// </summary>
public interface IClearInit {
	void Clear();
	void Init();
}

} // namespace Evnonex
