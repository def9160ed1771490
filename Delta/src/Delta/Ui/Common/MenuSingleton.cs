/*
 * A singleton base for menus. Instance returns the cached T, searching the scene on first use, and
 * Awake registers the first instance while destroying later duplicate components.
 */
using UnityEngine;

namespace Delta.Ui.Common
{
    public abstract class MenuSingleton<T> : MenuBase where T : MenuBase
    {
        private static T instance;
        public  static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // If no object of type T is found, instance stays null and the search runs
                    // again on the next access.
                    instance = (T) FindObjectOfType(typeof(T));
                }

                return instance;
            }
        }

        protected virtual void Awake() { CheckInstance(); }

        protected bool CheckInstance()
        {
            if (instance == null)
            {
                instance = this as T;
                return true;
            }
            // A different registered instance marks this one as a duplicate: only this component
            // is destroyed, not its game object, and false is returned.
            if (Instance == this) { return true; }
            Destroy(this);
            return false;
        }
        public static bool HasInstance { get { return instance != null; } }
    }
}
