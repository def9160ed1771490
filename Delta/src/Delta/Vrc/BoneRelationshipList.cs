/*
 * Wraps a private list of BoneRelationship entries. Callers can only append an entry, built from a
 * human bone, a bone name and an optional flag, or enumerate the entries in the order they were
 * added.
 */
using System;
using System.Collections.Generic;

namespace Delta.Vrc
{
    [Serializable]
    public class BoneRelationshipList : IEnumerable<BoneRelationship>
    {
        private readonly List<BoneRelationship> _relationships;
        public BoneRelationshipList()
        {
            _relationships = new List<BoneRelationship>();
        }

        public void Add(string humanBone, string boneName, bool optional)
        {
            _relationships.Add(new BoneRelationship(humanBone, boneName, optional));
        }

        public IEnumerator<BoneRelationship> GetEnumerator()
        {
            // The cast boxes the list's struct enumerator so it can be returned as the interface.
            return (IEnumerator<BoneRelationship>)_relationships.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
