/*
 * Gives each type T one lazily created, shared instance through double-checked locking. The setter
 * replaces it without taking the lock.
 */
namespace EplotPlugin_Cad_Core.Design
{
    public class Singleton<T> where T : new()
    {
        private static readonly object Sync = new object();
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (Sync)
                    {
                        if (instance == null)
                        {
                            instance = new T();
                        }
                    }
                }
                return instance;
            }
            set
            {
                // Assigning null makes the next read create a fresh instance.
                instance = value;
            }
        }
    }
}
