namespace Delta.Core.Utility
{
    /// <summary>
    /// Holder of one plain (non-component) object per type, made on first use. The program reaches
    /// its manager components (SingletonMonoBehaviour) through it too: for those it is their Instance.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T instance;

        private static readonly System.Reflection.PropertyInfo componentInstance = typeof(UnityEngine.Component).IsAssignableFrom(typeof(T))
            ? typeof(T).GetProperty("Instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
            : null;

        public static T Instance
        {
            get
            {
                if (componentInstance != null)
                {
                    return (T)componentInstance.GetValue(null);
                }
                if (instance == null)
                {
                    instance = new T();
                }

                return instance;
            }
        }
    }
}
