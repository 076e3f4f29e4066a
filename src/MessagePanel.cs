using UnityEngine;

namespace SOLLAZO
{
    /// <summary>
    /// メッセージパネル
    /// </summary>
    public sealed class MessagePanel
        : MonoBehaviour
    {
        [SerializeField]
        private Transform content = null;

        [SerializeField]
        private Message messagePrefab = null;

        [SerializeField]
        private Message mergeMessagePrefab = null;

        /// <summary>
        /// A merge message uses its own prefab; other messages show a spoken line.
        /// </summary>
        public Message Add(bool isMerge, string name, string text)
        {
            var message = Instantiate(isMerge ? this.mergeMessagePrefab : this.messagePrefab, this.content);
            message.SetNameText(name);
            message.SetText(text);
            return message;
        }

        public void Clear()
        {
            foreach (Transform child in this.content)
                Destroy(child.gameObject);
        }
    }   // MessagePanel
}   // SOLLAZO
