/*
 * Spawns a list of effects at this object's position each time the pool initializes it. Awake
 * turns the configured path strings into AssetPath objects once, Init spawns them one frame later,
 * and OnDestroy closes them.
 */
using Chronos;
using UnityEngine;

namespace Evnonex
{
    public class FxSpawner : MonoBehaviour, IPoolable, IClearInit {
        public string[] fxs;
        AssetPath[] fxPaths;

        private void Awake() {
            if (this.fxs != null) {
                fxPaths = new AssetPath[fxs.Length];
                for (int i = 0, len = fxPaths.Length; i < len; ++i) {
                    var path = new AssetPath(fxs[i]);
                    fxPaths[i] = path;
                }
            } 
        }

        private void OnDestroy() {
            this.fxs = null;
            if (fxPaths != null) {
                fxPaths.CloseItems();
            }
            fxPaths = null;
        }

        public bool IsInPool { get; set; }

        public IPool LinkedPool { get; set; }

        public void Clear() {
            
        }

        public void Init() {
            // Deferred by one frame. The position is read when the callback runs, not when Init is
            // called, so a position set right after Init is the one used.
            Scheduler.NextFrame(() => {
                for (int i = 0, len = fxPaths.Length; i < len; ++i) {
                    var path = fxPaths[i];
                    Fx.Spawn(path, this.transform.position);
                }
            });
        }
    }
}
