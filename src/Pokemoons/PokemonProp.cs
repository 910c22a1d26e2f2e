using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace Pokemoons
{
    /// <summary>A Pokemon as scrap: rolled shiny or not when it spawns, and it cries when picked up.</summary>
    public class PokemonProp : GrabbableObject
    {
        /// <summary>The species' cry, set by PokemonItemLoader.</summary>
        public AudioClip cry;

        // Rolled by the host; every client reads the host's value.
        private readonly NetworkVariable<bool> _shiny = new NetworkVariable<bool>();

        public bool IsShiny => _shiny.Value;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (IsServer)
            {
                _shiny.Value = ShinySystem.RollShiny();
            }
            ShowShiny();
        }

        // The shiny model, when the prefab has one, shows in place of the rest; a shiny also sparkles.
        private void ShowShiny()
        {
            Transform shinyModel = transform.Find(ShinySystem.ShinyModelName);
            if (shinyModel != null)
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive((child == shinyModel) == IsShiny);
                }
            }

            if (IsShiny && ShinySystem.Sparkles)
            {
                GameObject sparkles = new GameObject("Sparkles", typeof(ParticleSystem));
                sparkles.transform.SetParent(transform, false);
                ParticleSystem.EmissionModule emission = sparkles.GetComponent<ParticleSystem>().emission;
                emission.rateOverTimeMultiplier *= ShinySystem.SparkleAmount;
            }
        }

        public override void GrabItem()
        {
            base.GrabItem();
            AudioSource audio = GetComponent<AudioSource>();
            if (audio == null)
            {
                audio = gameObject.AddComponent<AudioSource>();
            }

            if (cry != null)
            {
                audio.PlayOneShot(cry, Plugin.PokemonCryVolume.Value);
            }
            if (IsShiny && ShinySystem.ShinyClip != null)
            {
                StartCoroutine(PlayShinySound(audio));
            }
        }

        private IEnumerator PlayShinySound(AudioSource audio)
        {
            yield return new WaitForSeconds(ShinySystem.SoundDelay);
            audio.PlayOneShot(ShinySystem.ShinyClip, ShinySystem.SoundVolume);
        }
    }
}
