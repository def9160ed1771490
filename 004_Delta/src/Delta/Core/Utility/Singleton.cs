namespace Delta.Core.Utility
{
    /// <summary>
    /// Holder of one plain (non-component) object per type, made on first use.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new T();
                }

                return instance;
            }
        }
    }
}
