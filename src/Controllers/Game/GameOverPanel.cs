/*
 * Shows or hides the game-over panel by toggling its own GameObject, and turns its two button
 * clicks into events. The events start with empty handlers, so Invoke needs no null check even
 * when nothing has subscribed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SOLLAZO.Controllers.Game
{
    /// <summary>
    /// ゲームオーバーパネル
    /// </summary>
    public sealed class GameOverPanel
        : MonoBehaviour
    {
        /// <summary>
        /// リセットボタンがクリックされたときの通知
        /// </summary>
        public event Action ResetButtonClicked = () => {/* DO NOTHING */ };

        /// <summary>
        /// ランキングを送信するボタンがクリックされたときの通知
        /// </summary>
        public event Action<string> SendRankingButtonClicked = _ => {/* DO NOTHING */ };


        [SerializeField]
        private InputField  nameInput   = null;


        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public void OnResetButtonClicked()
        {
            this.ResetButtonClicked.Invoke();
        }

        public void OnSendRankingButtonClicked()
        {
            // The name text is passed on exactly as typed, so an empty name reaches subscribers
            // unchanged.
            this.SendRankingButtonClicked.Invoke(this.nameInput.text);
        }
    }   // GameOverPanel
}   // SOLLAZO.Controllers.Game
