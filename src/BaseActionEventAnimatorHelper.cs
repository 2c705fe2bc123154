namespace Evnonex {
	using System;
	using UnityEngine;
	#if ENABLE_METRICS
	using UnityEngine.Profiling;
	#endif

	/** 애니메이션을 구동할 때 사용하는 헬퍼 */
	public class BaseActionEventAnimatorHelper : AnimatorHelper {
		public static readonly int kHIT_HASH = KyExtension.AnimatorHash( "hit" );
		public static readonly int kHIT2_HASH = KyExtension.AnimatorHash( "hit2" );
		public static readonly int kHIT_CLEAR = KyExtension.AnimatorHash("hit-clear");
		public static readonly int kHIT_BACKWARD_HASH = KyExtension.AnimatorHash( "hit-b" );
		public static readonly int kHIT2_BACKWARD_HASH = KyExtension.AnimatorHash( "hit2-b" );

		public override void ClearEvent() {
			base.ClearEvent();
			HitEventTriggered = null;
		}
		public event Action<BaseActionEventAnimatorHelper, AnimationEvent, ArtsAniHitFlags> HitEventTriggered;

		protected override void _E(AnimationEvent e) {
			base._E(e);
			
			#if ENABLE_METRICS
			Profiler.BeginSample("EXEC_EVENT");
			#endif
			
			if ( e.intParameter == kHIT_HASH) {
				HitEventTriggered?.Invoke(this, e, ArtsAniHitFlags.FORWARD);
			} else if ( e.intParameter == kHIT_BACKWARD_HASH ) {
				HitEventTriggered?.Invoke(this, e, ArtsAniHitFlags.BACKWARD);
			} else if ( e.intParameter == kHIT2_HASH ) {
				HitEventTriggered?.Invoke(this, e, ArtsAniHitFlags.FORWARD | ArtsAniHitFlags.WEAPON2);
			} else if ( e.intParameter == kHIT2_BACKWARD_HASH ) {
				HitEventTriggered?.Invoke(this, e, ArtsAniHitFlags.BACKWARD | ArtsAniHitFlags.WEAPON2);
			}
			
			#if ENABLE_METRICS
			Profiler.EndSample();
			#endif
		}
	}
	public static class BaseActionEventAnimatorHelperExtension {
		public static bool IsMatch(this ArtsAniHitFlags a, ArtsAniHitFlags b) {
			return (a & b) != 0;
		}
	}
}
