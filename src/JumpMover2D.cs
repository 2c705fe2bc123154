/*
 * Callers set Position and JumpHeight, push the mover with AddImpactForce or AddJump, then each
 * frame call UpdateTime and UpdateGroundBounce. UpdateTime applies damping, then gravity, then
 * moves. Init restores the defaults and zeroes position and velocity, so it must run before the
 * start values are set.
 */
using Chronos;
using UnityEngine;


namespace Evnonex
{
    /// <summary>
    /// 简单的跳跃移动
    /// 将Z 作为高度，Y 为远近
    /// </summary>
    public class JumpMover2D : IClosable {
        // Z as jump height
        private Vector3 pos;
        /// <summary>
        /// The fraction of velocity lost per second, applied to all three axes in every step.
        /// </summary>
        public float damp = 0.5f;
        public Vector3 gravity = new Vector3(0f, 0f, -9.81f);
        public Vector3 velocity = Vector3.zero;
        public float gravityScale = 1f;

        public JumpMover2D() {
        }

        // 2D Move Parabola , Z = height, Y = near-long
        public void Close() {
        }

        public void Init() {
            pos = velocity = Vector3.zero;
            damp = 0.5f;
            gravity = new Vector3(0f, 0f, -9.81f);
            gravityScale = 1f;
        }
        public void Clear() {
            
        }
        public Vector2 Position { 
            get {
                return pos;
            }
            set {
                pos.x = value.x;
                pos.y = value.y;
            }
        }

        public float JumpHeight {
            get {
                return pos.z;
            }
            set {
                pos.z = value;
            }
        }

        public void AddJump(float power) {
            this.velocity += new Vector3(0f, 0f, power);
        }

        public void AddImpactForce(Vector2 ground_dir, float ground_power, float jump_power) {
            // Replaces any earlier velocity rather than adding to it, unlike AddJump.
            this.velocity = (ground_dir * ground_power).ToXYN(jump_power);
        }


        public Vector2 UpdateTime(float delta) {
            // Linear damping: with damp 0.5 and a delta of 0.02, each step loses 1% of velocity.
            this.velocity -= this.velocity * (this.damp * delta);
            this.velocity += this.gravity * delta * this.gravityScale;
            pos += velocity * delta;
            // Returns only x and y through the Vector3 to Vector2 conversion; read height through
            // JumpHeight.
            return pos;
        }

        public bool UpdateGroundBounce(float ground_y = 0f, float bounce_damp = 0.8f) {
            if (pos.z <= ground_y) {
                // Mirrors any sinking below ground: z of -0.1 with ground 0 becomes 0.1.
                pos.z = ground_y + Mathf.Abs(ground_y - pos.z);
                // Keeps 80% and flips z, so a downward -5 becomes +4. The x and y speeds also lose
                // 20% on each bounce.
                velocity *= bounce_damp;
                velocity = new Vector3(velocity.x, velocity.y, -velocity.z);
                return true;
            }
            return false;
        }
    }

}
