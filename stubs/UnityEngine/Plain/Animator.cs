// Stand-in for the engine's UnityEngine.Animator: keeps the state last played and its time; animates nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>
    /// Only shortNameHash is public, though more is stored; Unity's AnimatorStateInfo also exposes
    /// fullPathHash, normalizedTime, length, speed and IsName.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Short;
        internal float m_NormalizedTime, m_Length, m_Speed;

        public int shortNameHash => m_Short;
    }

    public class Animator : Behaviour
    {
        // Every state lasts this long, in seconds: the stand-in has no clips.
        const float StateLength = 1f;

        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        static uint[] s_Crc;

        int m_FullPathHash, m_ShortHash;
        float m_StateTime;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>CRC-32 of the UTF-8 name, as a signed int; the name is remembered for state lookups.</summary>
        public static int StringToHash(string name)
        {
            if (s_Crc == null)
            {
                var table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[i] = c;
                }
                s_Crc = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = (int)~crc;
            lock (s_Names) s_Names[hash] = name;
            return hash;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>
        /// Layer is ignored and any hash is taken as a state, while Unity plays on the given layer
        /// and warns when the state is not found.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // A state path ("Base Layer.Walk") also gives its short name ("Walk").
            int shortHash = stateNameHash;
            string name;
            lock (s_Names) s_Names.TryGetValue(stateNameHash, out name);
            if (name != null && name.Contains('.'))
                shortHash = StringToHash(name.Substring(name.LastIndexOf('.') + 1));

            bool same = stateNameHash == m_FullPathHash || stateNameHash == m_ShortHash;
            m_FullPathHash = stateNameHash;
            m_ShortHash = shortHash;
            if (!float.IsNegativeInfinity(normalizedTime)) m_StateTime = normalizedTime * StateLength;
            else if (!same) m_StateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            m_FullPath = m_FullPathHash,
            m_Short = m_ShortHash,
            m_NormalizedTime = m_StateTime / StateLength,
            m_Length = StateLength,
            m_Speed = speed
        };

        void Update()
        {
            if (m_FullPathHash != 0) m_StateTime += Time.deltaTime * speed;
        }
    }
}
