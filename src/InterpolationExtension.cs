/*
 * Coroutine bodies that tween a Transform's world XY or a RectTransform's anchored position toward
 * a target with an easing function, one step per frame. Each claims an InterpolationVector2 from
 * the shared light pool and returns it through its using scope when the routine ends. Pooling
 * pre-fills that pool with ten instances. The Ref variants compute the destination once, from the
 * current position plus a delta, and then delegate.
 */
using UnityEngine;
using System.Collections;

namespace Evnonex
{
    public static class InterpolationExtension
    {
        public static void Pooling()
        {
            // The callback adds count new interpolators to result; it is called with 10 here.
            CacheManager.Shared.WarmUpLightPool<InterpolationVector2>(10, (int count, System.Collections.Generic.List<object> result) =>
            {
                for (int i = 0; i < count; i++)
                {
                    result.Add(new InterpolationVector2());
                }
            });
        }

        public static IEnumerator MoveRoutine2DRef(this Transform transform, Vector2 world_delta, float duration, Interpolate.Function easefunc, System.Action fin_callback)
        {
            // The target is fixed when this method is called, so moves of the transform during the
            // tween do not change it.
            return MoveRoutine2D(transform, transform.position.XY() + world_delta, duration, easefunc, fin_callback);
        }

        public static IEnumerator MoveRoutine2D(this Transform transform, Vector2 world_dest, float duration, Interpolate.Function easefunc, System.Action fin_callback)
        {
            // A zero or negative duration snaps to the target and runs the callback on the first
            // MoveNext, without claiming a pool item.
            if (duration <= 0f)
            {
                transform.SetWorldXY(world_dest);

                if (fin_callback != null)
                    fin_callback();

                yield break;
            }

            // z is captured at the start and written back each frame, so only X and Y are tweened.
            var z = transform.position.z;
            var ip = CacheManager.Shared.ClaimLightPoolItem<InterpolationVector2>();
            // The using block returns the item to the pool when the loop finishes, or when the
            // iterator is disposed before finishing.
            using (ip.MakeAutoReleaseLightPool())
            {
                // A null easing function falls back to EaseOutCirc.
                ip.easingFunc = easefunc ?? Interpolate.EaseOutCirc;
                ip.begin = transform.position;
                ip.end = world_dest;
                ip.Reset(duration);

                ip.UpdateTime(0f);
                while (!ip.IsFinished)
                {
                    ip.UpdateTime(Time.deltaTime);
                    transform.position = ip.value.ToXYN(z);
                    yield return null;
                }

                // The callback runs inside the using block, before the interpolator is released.
                if (fin_callback != null)
                    fin_callback();
            }
        }

        public static IEnumerator MoveRoutineRT2DLocalRef(this RectTransform rect_transform, Vector2 move_delta, float duration, Interpolate.Function easefunc, System.Action fin_callback)
        {
            return MoveToRoutineLocal(rect_transform, rect_transform.anchoredPosition + move_delta, duration, easefunc, fin_callback);
        }

        /// <summary>
        /// Unlike MoveRoutine2D, there is no early path for a zero or negative duration, so every
        /// call claims a pool item.
        /// </summary>
        public static IEnumerator MoveToRoutineLocal(this RectTransform rect_transform, Vector2 local_dest, float duration, Interpolate.Function easefunc, System.Action fin_callback)
        {
            var ip = CacheManager.Shared.ClaimLightPoolItem<InterpolationVector2>();
            using (ip.MakeAutoReleaseLightPool())
            {
                ip.easingFunc = easefunc ?? Interpolate.EaseOutCirc;
                ip.begin = rect_transform.anchoredPosition;
                ip.end = local_dest;
                ip.Reset(duration);

                ip.UpdateTime(0f);
                while (!ip.IsFinished)
                {
                    ip.UpdateTime(Time.deltaTime);
                    // anchoredPosition is relative to the anchors, so the tween moves in the
                    // parent's UI space.
                    rect_transform.anchoredPosition = ip.value;
                    yield return null;
                }

                if (fin_callback != null)
                    fin_callback();
            }
        }
    }
}
