using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MyEngine
{
    /// <summary>
    /// Changes views. Each view is a scene named after its controller, loaded beside the current one.
    /// </summary>
    public class ViewService : SingletonMonoBehaviour<ViewService>
    {
        private string current;

        public void ChangeView(ViewContext viewContext)
        {
            this.StartCoroutine(this.Load(viewContext));
        }

        private IEnumerator Load(ViewContext viewContext)
        {
            if (this.current != null)
                yield return SceneManager.UnloadSceneAsync(this.current);

            // GameController.Context は GameController シーンを開く
            this.current = viewContext.GetType().DeclaringType.Name;
            yield return SceneManager.LoadSceneAsync(this.current, LoadSceneMode.Additive);

            yield return FindObjectOfType<Controller>().OnViewLoaded(viewContext);
        }
    }
}
