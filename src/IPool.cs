/*
 * Object pool warmed with creator and destroyer functions; Claim takes, Release returns.
 */
using UnityEngine;

namespace Evnonex {
public interface IPool : IClosable  {
	void WarmUp(int num, CreatorFunction ctor, DestroyerFunction dtor);
	object Claim();
	void Release(object t, bool cleared = false);
}

} // namespace Evnonex
