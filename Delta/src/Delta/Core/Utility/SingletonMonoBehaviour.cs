using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// Base for a manager component that should exist once; T is the concrete subclass, so Instance
    /// comes back already typed.
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        /// <summary>
        /// The registered instance. When none has registered yet the scene is searched, and when
        /// the scene has none a new GameObject carrying T is created, so reading Instance alone
        /// starts a manager.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Like Instance but never creates one: the registered instance, or one found in the
        /// scene, or null.
        /// </summary>
        public static T getInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Never searches or creates, so it reports false until some instance has registered.
        /// </summary>
        public static bool HasInstance { get { return instance != null; } }

        protected virtual void Awake() { CheckInstance(); }

        /// <summary>
        /// Returns true when this object is, or has just become, the instance. Otherwise only this
        /// component is destroyed and its GameObject stays.
        /// </summary>
        protected bool CheckInstance()
        {
            if (instance == null)
            {
                instance = this as T;
                return true;
            }
            if (instance == this) { return true; }
            Destroy(this);
            return false;
        }
    }
}
