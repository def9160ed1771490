// Part of the plain engine stand-in (assembly UnityEngine): the engine's AudioMixer and
// AudioMixerGroup (UnityEngine.Audio). Nothing is mixed; a mixer keeps its groups and the values of
// its exposed parameters (as in the engine, a name the mixer does not expose is neither set nor read).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        /// <summary>A mixer with groups of these names (an asset would bring them).</summary>
        public AudioMixer(params string[] groupNames)
        {
            foreach (string groupName in groupNames)
            {
                m_Groups.Add(new AudioMixerGroup(this, groupName));
            }
        }

        /// <summary>Groups whose name contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return m_Groups.FindAll(g => g.name.Contains(subPath)).ToArray();
        }

        /// <summary>Exposes a parameter at its value in the mixer's snapshot (an asset would bring it).</summary>
        internal void Expose(string name, float value)
        {
            m_Parameters[name] = value;
        }

        public bool SetFloat(string name, float value)
        {
            if (!m_Parameters.ContainsKey(name)) return false;
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string groupName)
        {
            audioMixer = mixer;
            name = groupName;
        }

        public AudioMixer audioMixer { get; private set; }
    }
}
