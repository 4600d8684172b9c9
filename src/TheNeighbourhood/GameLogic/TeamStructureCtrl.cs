/*
 * Sets up a team's structure. It spawns up to TNBH.MaxNumberOfCharactersPerTeam characters at
 * shuffled spawn points, colours them and the structure's PaintSprites in the team colour, runs
 * the base structure setup, and stores the characters in the TeamStructure model. It listens to
 * the model for CurrentCharacter changes and to that character's State, fading everything inside
 * the spawn area while the character aims. The fade needs the spawn point passed to the
 * five-argument Setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;
using SVGImporter;
using TheNeighbourhood.GameModel;
using UnityEngine;
using Debug = UnityEngine.Debug;



using GameColor = TheNeighbourhood.GameModel.Color;
using Random = UnityEngine.Random;

namespace TheNeighbourhood.GameLogic
{
    public class TeamStructureCtrl : StructureCtrl, IGenerated<TeamStructure>
    {
        private IList<CharacterCtrl> _characters;
        private StructureSpawnPoint _spawn;
        private bool _flip;

        /// <summary>
        /// Hides the base Model with a typed view, which is null if the stored model is not a
        /// TeamStructure.
        /// </summary>
        public TeamStructure Model
        {
            get { return _model as TeamStructure; }
        }

        /// <summary>
        /// Sets the alpha of every SVG renderer on colliders inside the spawn area, skipping
        /// colliders tagged Ground. The area is as wide as the spawn size, centred on this
        /// transform's x, and rises from its y. For a size of (10, 6) at the origin it runs from
        /// (-5, 0) to (5, 6).
        /// </summary>
        private float TransparencyLevel
        {
            set
            {
                Vector2 topLeft = transform.position + Vector3.left * _spawn.Size.x / 2;
                Vector2 botRight = transform.position + Vector3.right * _spawn.Size.x / 2 + Vector3.up * _spawn.Size.y;

                var collidersInsideBounds = Physics2D.OverlapAreaAll(topLeft, botRight);

                foreach (Collider2D col in collidersInsideBounds)
                {
                    if (col.gameObject.tag == "Ground")
                        continue;

                    var renderers = col.GetComponentsInChildren<SVGRenderer>();

                    if (renderers.Length > 0)
                    {
                        foreach (var svgRenderer in renderers)
                        {
                            UnityEngine.Color newColor = svgRenderer.color;
                            newColor.a = value;
                            svgRenderer.color = newColor;
                        }
                    }
                }
            }
        }

        private void OnDestroy()
        {
            if (_model != null)
            {
                _model.PropertyChanged -= OnModelPropertyChanged;
            }

            if (_characters != null)
            {
                UnsubscribeFromCharacters();
            }
        }

        /// <summary>
        /// Runs only the base setup, with no characters, colours, model listener or spawn point.
        /// </summary>
        public void Setup(TeamStructure model)
        {
            SetupStructure(model);
        }

        public void Setup(TeamStructure model, StructureSpawnPoint spawn, bool flip, bool latencyMode, IList<string> availableBabs)
        {
            _spawn = spawn;
            SetupStructure(model, flip, latencyMode, availableBabs);
        }

        public Vector2 GetPositionOfCharacter(Character character)
        {
            return GetCharacterCtrl(character).transform.position;
        }

        public CharacterCtrl GetCharacterCtrl(Character character)
        {
            return TheNeighbourhoodCtrl.FindSingleControllerOf<Character, CharacterCtrl>(character);
        }

        /// <summary>
        /// Characters are created and their models collected first. The base setup then assigns
        /// _model, which has to happen before Characters is set and before the listener is added.
        /// </summary>
        protected void SetupStructure(TeamStructure model, bool flip, bool latencyMode, IList<string> availableBabs)
        {
            _flip = flip;
            GenerateCharacters(model, latencyMode, availableBabs);
            IList<Character> characters = TheNeighbourhoodCtrl.GetModelListOf<Character, CharacterCtrl>(_characters);

            SetupStructure(model);

            if (Model != null)
            {
                Model.Characters = characters;
                EventsLogger.LogEvent($"Structure setup with {characters.Count} characters.");
            }
            
            // Passing true also paints inactive sprites.
            PaintSprite[] paintSprites = this.GetComponentsInChildren<PaintSprite>(true);
            foreach (PaintSprite sprite in paintSprites)
            {
                sprite.Color = model.Team.Color;
            }

            _model.PropertyChanged += OnModelPropertyChanged;
        }

        private void UnsubscribeFromCharacters()
        {
            foreach (var characterCtrl in _characters)
            {
                characterCtrl.Model.PropertyChanged -= OnCurrentCharacterPropertyChanged;
            }
        }

        private void GenerateCharacters(TeamStructure model, bool latencyMode, IList<string> availableBabs)
        {
            CharacterSpawnPoint[] characterSpawnPoints = GetComponentsInChildren<CharacterSpawnPoint>();
            if (characterSpawnPoints.Length == 0)
            {
                SOLLETROLogger.Error("No character spawn point found in this structure.", this);
            }

            // Takes the smaller of the team maximum and the spawn point count: with a maximum of 4
            // and 3 points, 3 characters are made.
            var maxCharactersNumber = TNBH.MaxNumberOfCharactersPerTeam > characterSpawnPoints.Length ? 
                                      characterSpawnPoints.Length : 
                                      TNBH.MaxNumberOfCharactersPerTeam;

            _characters = new List<CharacterCtrl>();
            // Shuffling first gives the characters random spawn points among those in the
            // structure.
            ArrayUtils.ShuffleArray(ref characterSpawnPoints);

            for (int i = 0; i < maxCharactersNumber; i++)
            {
                CharacterSpawnPoint target = characterSpawnPoints[i];
                CharacterCtrl c = target.GetCharacter(model.Team.Color, latencyMode, availableBabs);

                _characters.Add(c);
            }

            foreach (CharacterCtrl character in _characters)
            {
                character.Color = ColorUtils.ModelToUnityColor(model.Team.Color);
                character.Setup();

                // Reads _flip, which SetupStructure sets before calling this method.
                if (!_flip)
                {
                    character.Flip();
                }
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the current character changes, the handler is removed from every generated
            // character before it is added to the new one, so only one character drives the fade
            // at a time.
            if (e.PropertyName == AbstractModel.GetPropertyName<Character>(() => ((TeamStructure)sender).CurrentCharacter))
            {
                var character = ((TeamStructure)sender).CurrentCharacter;
                UnsubscribeFromCharacters();

                character.PropertyChanged += OnCurrentCharacterPropertyChanged;
            }
        }

        /// <summary>
        /// Aiming fades the spawn area to 0.35 alpha, and any other state makes it fully opaque
        /// again.
        /// </summary>
        private void OnCurrentCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Character character = (Character)sender;

            if (e.PropertyName == AbstractModel.GetPropertyName<CharacterState>(() => character.State))
            {
                switch (character.State)
                {
                    case CharacterState.Aim:
                        TransparencyLevel = 0.35f;
                        break;
                    default:
                        TransparencyLevel = 1f;
                        break;
                }
            }
        }
    }
}
