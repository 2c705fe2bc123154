/*
 * Closable targeting controller: holds a target HpUnit, raises TargetChanged, looks at the target
 * and reports a distance band.
 */
using System;

namespace Evnonex {

public interface ITargetingController : IClosable {
	event Action<HeroTargetingController, HpUnit> TargetChanged;
	HpUnit Target { get; set; }
	void LookTarget(bool instantly);
	WeaponTargetDistances GetTargetDistance();
}

}// namespace Evnonex
