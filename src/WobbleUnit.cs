using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Breathes the view under an actor: the local Y scale swings around its start value by
    /// amplitude, frequency times a second. X is left alone, so the node can also carry the facing
    /// flip.
    /// </summary>
    public class WobbleUnit : MonoBehaviour
    {
        public float amplitude = 0.03f;
        public float frequency = 1.5f;
        private float baseScaleY;
        private float phase;

        private void Awake() {
            baseScaleY = transform.localScale.y;
            // A random start keeps a group of actors from breathing in step.
            phase = Random.Range(0f, Mathf.PI * 2f);
        }

        private void Update() {
            phase += Time.deltaTime * frequency * Mathf.PI * 2f;
            var s = transform.localScale;
            s.y = baseScaleY * (1f + amplitude * Mathf.Sin(phase));
            transform.localScale = s;
        }
    }
}
