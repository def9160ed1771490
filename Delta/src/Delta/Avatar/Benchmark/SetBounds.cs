/*
 * On Awake, replaces the MeshFilter's mesh bounds with a fixed box, by default 100 units on each
 * side around the local origin.
 */
using UnityEngine;

namespace Delta.Avatar.Benchmark
{
    public class SetBounds : MonoBehaviour
    {
		public Vector3 boundsCenter = Vector3.zero;
		public Vector3 boundsSize = Vector3.one * 100;

		private void Awake()
		{
			GetComponent<MeshFilter>().mesh.bounds = new Bounds(boundsCenter, boundsSize);
		}
	}
}
