using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Owns the local scale of its object: the scale is the product of the tokens its modifiers
    /// claim on GetCoScale (starting from one), with X mirrored by RotateFlipX. A change is written
    /// to the transform in LateUpdate, or at once through UpdateScaleNow.
    /// </summary>
    public class ScaleOwner : MonoBehaviour, IScaleOwner
    {
        private CoValueVector3 coScale;
        private float rotateFlipX = 1f;
        private bool isDirty = true;

        public CoValueVector3 GetCoScale() {
            if(coScale == null) {
                coScale = new CoValueVector3(Vector3.one);
                coScale.Changed += CoScale_Changed;
            }
            return coScale;
        }

        public float RotateFlipX {
            get { return rotateFlipX; }
            set {
                if(rotateFlipX == value) return;
                rotateFlipX = value;
                isDirty = true;
            }
        }

        /// <summary>
        /// Reading Final recomputes the tokens changed since the last read; force writes the scale
        /// even when nothing changed.
        /// </summary>
        public void UpdateScaleNow(bool force = false) {
            var s = GetCoScale().Final;
            if(!isDirty && !force) return;
            isDirty = false;
            transform.localScale = new Vector3(s.x * rotateFlipX, s.y, s.z);
        }

        private void CoScale_Changed(Vector3 v) {
            isDirty = true;
        }

        private void LateUpdate() {
            UpdateScaleNow();
        }

        private void OnDestroy() {
            coScale?.Close();
            coScale = null;
        }
    }
}
