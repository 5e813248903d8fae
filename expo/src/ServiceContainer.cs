/*
 * Lazily creates one Unity container on the first read of Current and returns it on every later
 * read.
 */
using Unity;

namespace expo
{
    public class ServiceContainer
    {
        static UnityContainer current;
        public static UnityContainer Current
        {
            get
            {
                if (current == null)
                {
                    current = new UnityContainer();
                }
                return current;
            }
        }
    }
}
