/*
 * Bullet that wears a skin chosen by its character's name and tints the paint sprites in both the
 * skin and its explosion with the character's team colour.
 */
using SOLLETRO.Utils;
using System.Linq;
using TheNeighbourhood.GameModel;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class SuicideCannonBulletCtrl : BulletCtrl
    {
        public Character Character
        {
            set
            {
                _character = value;
                // SingleOrDefault throws if several skins share the name; with no match it yields
                // a default entry whose skin is null, so no skin is created.
                SuicideBulletSkin? skin = _availableSkins.SingleOrDefault(s => s.characterName == _character.Name);
                if (skin.HasValue && skin.Value.skin != null)
                {
                    CreateSkin(skin.Value.skin, _character);
                }
            }
        }

        [SerializeField]
        private SuicideBulletSkin[] _availableSkins;

        [SerializeField]
        private GameObject _skinContainer;

        private Character _character;

        /// <summary>
        /// Needs the Character setter to have run, since _character is read here. Sprites stay
        /// untinted when the character has no structure, and the particles are removed after 2
        /// seconds.
        /// </summary>
        protected override void Explode()
        {
            ApplyExplosion(true);
            var instance = Instantiate(_explosionParticles, transform.position, transform.rotation);
            var paintSprites = instance.GetComponentsInChildren<PaintSprite>();
            foreach (var paintSprite in paintSprites)
            {
                if (_character.Structure != null)
                {
                    paintSprite.Color = _character.Structure.Team.Color;
                }
            }
            Destroy(instance, 2);
            OnBulletExploded();
        }

        private void CreateSkin(GameObject skin, Character character)
        {
            var instance = Instantiate(skin);
            // Parenting and then zeroing the local position puts the skin at the container's
            // origin.
            instance.transform.parent = _skinContainer.transform;
            instance.transform.localPosition = Vector3.zero;

            var paintSprites = instance.GetComponentsInChildren<PaintSprite>();
            foreach (var paintSprite in paintSprites)
            {
                if (character.Structure != null)
                {
                    paintSprite.Color = character.Structure.Team.Color;
                }
            }
        }
    }
}
