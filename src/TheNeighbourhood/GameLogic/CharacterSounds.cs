/*
 * Holds the character's audio: Die plays the death source, while Fire currently plays nothing.
 */
namespace TheNeighbourhood.GameLogic
{
    using UnityEngine;

    using SOLLETRO;

    public class CharacterSounds : GameBehaviour
    {
        [SerializeField] private AudioClip[] _yells;

        [SerializeField] private AudioSource _yell;
        [SerializeField] private AudioSource _die;

        public void Fire()
        {
        }

        public void Die()
        {
            _die.Play();
        }

    }
}
