/*
 * Fills one message view with a speaker name, a body text and a stack of image layers chosen by
 * index into the layers array.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLLAZO
{
    /// <summary>
    /// メッセージ
    /// </summary>
    public sealed class Message
        : MonoBehaviour
    {
        [SerializeField]
        private Text nameText = null;

        [SerializeField]
        private Text text = null;

        [SerializeField]
        private Image[] layers = null;

        public void SetNameText(string text)
        {
            this.nameText.text = text;
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }

        /// <summary>
        /// The layer must be a valid index into layers. A null sprite hides the layer by tinting it
        /// clear, and the old sprite stays assigned. Otherwise a white tint shows the sprite in its
        /// own colours.
        /// </summary>
        public void SetSprite(int layer, Sprite sprite)
        {
            if (sprite == null)
            {
                this.layers[layer].color = Color.clear;
                return;
            }

            this.layers[layer].color    = Color.white;
            this.layers[layer].sprite   = sprite;
        }
    }   // Message
}   // SOLLAZO
