using System;

namespace Delta.Vrc
{
    /// <summary>
    /// One humanoid bone mapping: the humanoid bone name, the name of the model's bone that plays
    /// it, and whether the humanoid bone may be left out.
    /// </summary>
    [Serializable]
    public class BoneRelationship
    {
        public string humanBone;
        public string boneName;
        public bool optional;

        public BoneRelationship(string humanBone, string boneName, bool optional)
        {
            this.humanBone = humanBone;
            this.boneName = boneName;
            this.optional = optional;
        }
    }
}
