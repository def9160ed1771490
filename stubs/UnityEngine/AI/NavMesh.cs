// Part of the plain engine stand-in: navigation. There is no baked navigation mesh: an agent is never on it, so
// SetDestination reports false and the agent does not move.
using System;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        /// <summary>
        /// Always empty, even after a path calculation, which in Unity fills the corners of a found
        /// path.
        /// </summary>
        public Vector3[] corners { get { return new Vector3[0]; } }
        public NavMeshPathStatus status { get { return NavMeshPathStatus.PathInvalid; } }
        public void ClearCorners() { }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// Always false with a default hit, whereas Unity returns true and the nearest mesh point
        /// when a baked mesh lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) { hit = default(NavMeshHit); return false; }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) { return false; }
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask) { hit = default(NavMeshHit); return false; }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;
        public Vector3 destination { get { return m_Destination; } set { SetDestination(value); } }
        public bool isOnNavMesh { get { return false; } }
        public bool isStopped { get; set; }
        public bool hasPath { get { return false; } }
        public bool pathPending { get { return false; } }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool autoBraking { get; set; } = true;
        public bool autoRepath { get; set; } = true;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float remainingDistance { get { return float.PositiveInfinity; } }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public int areaMask { get; set; } = -1;
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity { get { return Vector3.zero; } }
        public Vector3 nextPosition { get { return transform.position; } set { } }
        public NavMeshPath path { get; set; } = new NavMeshPath();
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathInvalid; } }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            if (!isOnNavMesh) Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        /// <summary>
        /// Moves the transform with no mesh to land on, yet reports false, whereas Unity's Warp
        /// reports true when it places the agent on a mesh.
        /// </summary>
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; return false; }
        public void ResetPath() { }
        public void Move(Vector3 offset) { transform.position += offset; }
        public bool SetPath(NavMeshPath path) { return false; }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return false; }
    }
}
