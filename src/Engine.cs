/*
 * Startup component that mirrors error logs into an on-screen text and then opens the game view
 * directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using MyEngine;
using SOLLAZO.Controllers.Game;
using UnityEngine.UI;

namespace SOLLAZO
{
    public sealed class Engine : MonoBehaviour
    {
        [SerializeField]
        private Text log;

        private void Start()
        {
            // ログの出力
            Application.logMessageReceived += HandleLog;

            // 初期化後にゲーム画面へ遷移
            SingletonMonoBehaviour<MyEngine.ViewService>.Instance.ChangeView(new GameController.Context());
        }

        /// <summary>
        /// Shows only LogType.Error messages, not exceptions or warnings, and each one replaces the
        /// previous text; with no log Text assigned it does nothing.
        /// </summary>
        private void HandleLog(string condition, string stackTrace, LogType type)
        {
            if (log == null)
                return;

            if (type != LogType.Error)
                return;

            log.text = "Condition:" + condition + ", StackTrace:" + stackTrace;
        }
    }
}
