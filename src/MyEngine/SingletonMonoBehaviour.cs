using UnityEngine;

namespace MyEngine
{
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        /// <summary>
        /// The live instance of T or of a subclass. It is found anew once the old one is destroyed,
        /// e.g. after the scene is reloaded.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<T>();
                return instance;
            }
        }
    }
}
