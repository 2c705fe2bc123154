using System;

namespace Evnonex {

/// <summary>
/// To sync with ILivingObject, this except ALL_WITH_DESTORY
/// </summary>
[Flags]
public enum LivingSyncFlags {

	NONE         = 0,
	INIT         = 1 << 1,
	RUN          = 1 << 2,
	UPDATE       = 1 << 3,
	DIE          = 1 << 4,

	DESTROY      = 1 << 5,

	/// <summary>
	/// ALL covers the four lifecycle steps, leaves DESTROY out, and adds it back only in
	/// ALL_WITH_DESTORY.
	/// </summary>
	ALL          = INIT | RUN | UPDATE | DIE,
	ALL_WITH_DESTORY = ALL | DESTROY
}

}
