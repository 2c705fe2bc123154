// Stand-in for UnityEngine.Animator and the animation assets and values around it (Unity engine):
// parameters and the playing state are kept and the state's clock runs on game time; no clips are
// evaluated and nothing moves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }

    public sealed class AnimationClip : Object
    {
        float m_Length;

        /// Seconds; a blank clip is empty.
        public float length { get { return m_Length; } }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length)
        {
            this.shortNameHash = shortNameHash;
            this.fullPathHash = fullPathHash;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public int shortNameHash { get; }
        public int fullPathHash { get; }
        public float normalizedTime { get; }
        public float length { get; }
    }

    public sealed class AnimationEvent
    {
        public int intParameter { get; set; }
        public AnimatorStateInfo animatorStateInfo { get; set; }
    }

    public class Animator : Behaviour
    {
        /// No clip data is loaded, so every state lasts one second.
        const float kStateLength = 1f;

        RuntimeAnimatorController m_Controller;
        [NonSerialized] float playSpeed = 1f;
        [NonSerialized] readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        [NonSerialized] int stateHash;
        [NonSerialized] int statePathHash;
        [NonSerialized] float stateTime;
        [NonSerialized] float syncedAt = -1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public float speed
        {
            get { return playSpeed; }
            set { Sync(); playSpeed = value; }
        }

        /// Ready once the component is enabled on an active object.
        public bool isInitialized { get { return isActiveAndEnabled; } }

        /// Unity's hash of a state or parameter name (CRC-32 of the UTF-8 bytes).
        public static int StringToHash(string name)
        {
            uint crc = 0xffffffffu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) { crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xedb88320u : crc >> 1; }
            }
            return (int)~crc;
        }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void SetFloat(int id, float value) { parameters[id] = value; }

        public void Play(int stateNameHash, int layer, float normalizedTime) { Enter(stateNameHash, stateNameHash, normalizedTime); }

        /// Advances the playing state by deltaTime seconds at the current speed.
        public void Update(float deltaTime)
        {
            Sync();
            stateTime += deltaTime * playSpeed;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            return new AnimatorStateInfo(stateHash, statePathHash, stateTime / kStateLength, kStateLength);
        }

        void Enter(int shortHash, int pathHash, float normalizedTime)
        {
            Sync();
            stateHash = shortHash;
            statePathHash = pathHash;
            stateTime = normalizedTime * kStateLength;
        }

        /// Brings the state's clock up to the current game time.
        void Sync()
        {
            float now = Time.time;
            if (syncedAt >= 0f && isActiveAndEnabled) { stateTime += (now - syncedAt) * playSpeed; }
            syncedAt = now;
        }
    }
}
