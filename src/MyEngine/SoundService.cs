using UnityEngine;

namespace MyEngine
{
    /// <summary>
    /// Plays clips from Resources/Sounds: one looping BGM, and sound effects once each.
    /// </summary>
    public class SoundService : SingletonMonoBehaviour<SoundService>
    {
        [SerializeField]
        private AudioSource bgmSource = null;

        [SerializeField]
        private AudioSource seSource = null;

        public void PlayBgm(string name)
        {
            this.bgmSource.clip = Load(name);
            this.bgmSource.loop = true;
            this.bgmSource.Play();
        }

        public void PlaySe(string name)
        {
            this.seSource.PlayOneShot(Load(name));
        }

        private static AudioClip Load(string name) => Resources.Load<AudioClip>($"Sounds/{name}");
    }
}
