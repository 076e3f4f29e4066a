using System.Collections;
using UnityEngine;

namespace MyEngine
{
    /// <summary>
    /// A view's controller, one in each view's scene.
    /// </summary>
    public class Controller : MonoBehaviour
    {
        /// <summary>
        /// Runs once the view's scene has loaded.
        /// </summary>
        public virtual IEnumerator OnViewLoaded(ViewContext viewContext)
        {
            yield break;
        }
    }
}
