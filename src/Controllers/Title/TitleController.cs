/*
 * Title screen controller that does no loading work; OnClicked asks the view service to switch to
 * the game screen with a fresh GameController context.
 */
using System.Collections;
using UnityEngine;
using MyEngine;
using SOLLAZO.Controllers.Game;

namespace SOLLAZO.Controllers.Title
{
    public sealed class TitleController : Controller
    {
        public sealed class Context : ViewContext
        {
        }

        public override IEnumerator OnViewLoaded(ViewContext viewContext)
        {
            yield break;
        }

        public void OnClicked()
        {
            SingletonMonoBehaviour<MyEngine.ViewService>.Instance.ChangeView(new GameController.Context());
        }
    }
}
