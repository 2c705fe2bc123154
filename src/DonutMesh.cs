using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Builds a flat ring mesh: the outer edge at Radius and the inner edge DonutThickness inside
    /// it. Changing either rebuilds the mesh.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public class DonutMesh : MonoBehaviour
    {
        [SerializeField] private float radius = 1f;
        [SerializeField] private float donutThickness = 0.1f;
        public int segments = 48;
        private Mesh mesh;

        private void Awake() {
            mesh = new Mesh();
            GetComponent<MeshFilter>().sharedMesh = mesh;
            Rebuild();
        }

        private void OnDestroy() {
            mesh = null;
        }

        public float Radius {
            get { return radius; }
            set {
                radius = value;
                Rebuild();
            }
        }

        /// <summary>
        /// A thickness above the radius stops the inner edge at the centre, so the ring becomes a
        /// disc.
        /// </summary>
        public float DonutThickness {
            get { return donutThickness; }
            set {
                donutThickness = value;
                Rebuild();
            }
        }

        private void Rebuild() {
            if(mesh == null) return;

            float inner = Mathf.Max(0f, radius - donutThickness);
            var vertices = new Vector3[segments * 2];
            var triangles = new int[segments * 6];
            for(int i = 0; i < segments; ++i) {
                float a = (Mathf.PI * 2f) * i / segments;
                var dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                vertices[i * 2] = dir * radius;
                vertices[i * 2 + 1] = dir * inner;

                // Two triangles join this pair of edge points to the next pair.
                int next = (i + 1) % segments;
                int t = i * 6;
                triangles[t] = i * 2;
                triangles[t + 1] = next * 2;
                triangles[t + 2] = i * 2 + 1;
                triangles[t + 3] = i * 2 + 1;
                triangles[t + 4] = next * 2;
                triangles[t + 5] = next * 2 + 1;
            }
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
        }
    }
}
