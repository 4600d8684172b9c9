/*
 * Drives a computer opponent in a best-of-three match against a given player. Play finds the scene
 * controllers, adds the bot, hooks the static round and game events plus the bot's own Fired
 * event, then creates the game and starts it. On each turn that becomes the bot's, it aims at the
 * first living enemy character with a jittered angle and power, then fires after a random delay.
 * When its bullet needs follow-up triggers, the bullet type decides how many and when. The bot
 * player is removed once the game ends or exits.
 */
using Color = UnityEngine.Color;
using System;
using System.Linq;
using System.ComponentModel;
using SOLLETRO;
using SOLLETRO.Model;
using TheNeighbourhood.GameModel;
using SOLLETRO.Utils;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class Tester : GameBehaviour
    {
        private TheNeighbourhoodCtrl _theNeighbourhoodCtrl;
        private GameCtrl _gameCtrl;
        private PlayerCtrl _bot;

        /// <summary>
        /// Initialize must run first because CreateGameAndGo uses the controllers and the bot it
        /// sets up.
        /// </summary>
        public void Play( PlayerCtrl player )
        {
            Initialize();
            CreateGameAndGo( player );
        }

        private void Initialize()
        {
            GetAndSetControllers();
            _bot = GetBot();

            // Subscribing uses _bot, so it has to follow GetBot.
            SubscribeToEvents();
        }

        private void GetAndSetControllers()
        {
            _theNeighbourhoodCtrl   = FindObjectOfType<TheNeighbourhoodCtrl>();
            _gameCtrl               = FindObjectOfType<GameCtrl>();
        }

        private PlayerCtrl GetBot()
        {
            return _theNeighbourhoodCtrl.AddPlayer( "150", "Bot" );
        }

        /// <summary>
        /// Each handler is removed before it is added, so running Play again does not attach the
        /// static round and game handlers twice.
        /// </summary>
        private void SubscribeToEvents()
        {
            RoundCtrl.CurrentPlayerChanged -= OnCurrentPlayerChanged;
            GameCtrl.GamePropertyChanged -= OnGamePropertyChanged;
            _bot.Fired -= OnBotFired;
            RoundCtrl.CurrentPlayerChanged += OnCurrentPlayerChanged;
            GameCtrl.GamePropertyChanged += OnGamePropertyChanged;

            _bot.Fired += OnBotFired;
        }

        private void OnGamePropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            Game game = (Game)sender;

            // Only changes to the State property matter; other game property changes are ignored.
            if ( e.PropertyName == AbstractModel.GetPropertyName( () => game.State ))
            {
                if( game.State == GameState.Ended || game.State == GameState.Exit )
                {
                    _theNeighbourhoodCtrl.RemovePlayer( _bot.Model.Id );
                }
            }
        }

        /// <summary>
        /// Bullet types not matched here get no automatic triggers from the bot.
        /// </summary>
        private void OnBotFired( object sender, PlayerFiredEventArgs e )
        {
            if ( e.BulletCtrl is FireworkBulletCtrl )
            {
                HandleFirework( e.BulletCtrl );
            }
            else if ( e.BulletCtrl is SplittableBulletCtrl )
            {
                HandleTripleCannonAndBouncingGrenades();
            }
            else if ( e.BulletCtrl is DeathBirdBulletCtrl )
            {
                HandleDeathBird();
            }
            else if( e.BulletCtrl is TwinBabBulletCtrl )
            {
                HandleCloner( e.BulletCtrl );
            }
        }

        /// <summary>
        /// The handler runs on every TriggerNeeded raised by this bullet, and each time it triggers
        /// 1.7 seconds later.
        /// </summary>
        private void HandleFirework( BulletCtrl ctrl )
        {
            ctrl.TriggerNeeded += ( sender, e ) =>
            {
                TimerUtil.instance.CreateDelay( 1.7f, () =>
                {
                    _bot.Trigger();
                } );
            };
        }

        /// <summary>
        /// After 1.5 seconds it triggers once, then schedules MaxTriggers more triggers at i times
        /// a fresh random 0.5 to 0.75 seconds. With MaxTriggers 3 the extra ones land at 0, about
        /// 0.5 to 0.75 and about 1 to 1.5 seconds after the first, so the i = 0 one follows at
        /// once.
        /// </summary>
        private void HandleCloner( BulletCtrl ctrl )
        {
            TwinBabBulletCtrl tbc = ctrl as TwinBabBulletCtrl;

            TimerUtil.instance.CreateDelay( 1.5f, () =>
            {
                 _bot.Trigger();

                for ( int i = 0; i < tbc.MaxTriggers; i++ )
                {
                    TimerUtil.instance.CreateDelay( i * UnityEngine.Random.Range( 0.5f, 0.75f ), () =>
                    {
                        _bot.Trigger();
                    } );
                }
            } );
        }

        private void HandleTripleCannonAndBouncingGrenades()
        {
            TimerUtil.instance.CreateDelay( UnityEngine.Random.Range( 1f, 1.2f ), () =>
            {
                _bot.Trigger();
            } );
        }

        /// <summary>
        /// The two delay ranges do not overlap, so the first trigger always comes before the
        /// second.
        /// </summary>
        private void HandleDeathBird()
        {
            TimerUtil.instance.CreateDelay( UnityEngine.Random.Range( 0.5f, 0.75f ), () =>
            {
                _bot.Trigger();
            } );

            TimerUtil.instance.CreateDelay( UnityEngine.Random.Range( 0.8f, 1.25f ), () =>
            {
                _bot.Trigger();
            } );
        }

        /// <summary>
        /// The human joins team A and the bot team B of the current game. The mode is set before Go
        /// because Game accepts a new GameMode only while it is still Initialized.
        /// </summary>
        private void CreateGameAndGo( PlayerCtrl player )
        {
            _theNeighbourhoodCtrl.CreateGame( true, false );

            Team teamA = TheNeighbourhoodCtrl.Model.CurrentGame.TeamA;
            Team teamB = TheNeighbourhoodCtrl.Model.CurrentGame.TeamB;

            player.JoinTeam( teamA );
            _bot.JoinTeam( teamB );

            _gameCtrl.SetGameMode( GameMode.Bo3 );
            //BO3!
            _gameCtrl.Go();
        }

        /// <summary>
        /// Runs only on the bot's turn. It measures the angle in degrees from the bot's horizontal
        /// facing toward the target, adds an adjustment, then schedules Aim and Fire. For the right
        /// player the result is mirrored as 180 minus it: a target 45 degrees up with adjustment 30
        /// gives 75 on the left and 105 on the right.
        /// </summary>
        private void OnCurrentPlayerChanged( object sender, CurrentPlayerChangedEventArgs args )
        {
            if ( GetCurrentPlayerCtrl() != _bot )
            {
                return;
            }

            // Premeire structure de position du FIRE character           

            TeamStructureCtrl thisTeamStructure = TheNeighbourhoodCtrl.FindSingleControllerOf<Structure, TeamStructureCtrl>( _bot.Model.Team.Structure );


            // Seconde structure de position du TARGET character
            TeamStructureCtrl[] teamStructures = FindObjectsOfType<TeamStructureCtrl>();
            // Takes the first TeamStructureCtrl in the scene that is not the bot's own; with two
            // teams that is the opponent's.
            TeamStructureCtrl otherTeamStructure = null;

            foreach ( TeamStructureCtrl teamStructure in teamStructures )
            {
                if ( teamStructure == thisTeamStructure )
                {
                    continue;
                }

                otherTeamStructure = teamStructure;
                break;
            }

            // Position de LA STRUCTURE au centre de la vector direction entre le FIRE player et le TARGET player 
            Vector3 targetPosition = ChoseATarget( otherTeamStructure );
            Vector3 playerPosition = _bot.CharacterCtrl.transform.position;
            Vector3 difference = targetPosition - playerPosition;


            // Quelle équipe?
            bool isThisTheLeftPlayer = ( ( thisTeamStructure.transform.position.x - otherTeamStructure.transform.position.x ) < 0 );

            // The bot counts as the left player when its structure has the smaller x.
            // Vector3.Angle is unsigned, so this sign makes targets below the bot give negative
            // angles.
            float upOrDown = targetPosition.y < playerPosition.y ? -1 : 1;

            // Muzzle 
            Vector3 rotationModifier = isThisTheLeftPlayer ? Vector3.right : Vector3.left;

            // Chopper le Current angle
            float rawAngle = Vector3.Angle( rotationModifier, difference.normalized ) * upOrDown;

            // Ajout de Power et d'angle de bullet direction 
            float power = UnityEngine.Random.Range( 0.65f, 1f );                                        // La Power                                                           
            // Adds lift to the angle: 15 degrees, plus up to 10 more the lower the bot stands
            // below y 30, plus 50 for each unit of power below 1. For y 15 and power 0.8 this is
            // 15 + 5 + 10 = 30; over all inputs it ranges from 15 to 42.5.
            float adjustement = 15f + 10f * ( 1f - Mathf.Clamp01( playerPosition.y / 30f ) ) + 50 * ( 1f - power ); // L'angle       

            // Petite setting pour les weapons avec projectiles special
            if ( _bot.CharacterCtrl.Model.Name == "baby" )
            {
                // The character names below override the generic values. The mumbab case keeps the
                // adjustment and only forces full power, while baobab scales both, giving power
                // between 0.455 and 0.7.
                adjustement = 0;
            }

            if ( _bot.CharacterCtrl.Model.Name == "baba" )
            {
                adjustement = 0; // Compenser pour le Struct bomb
            }

            // SI WEAPON EST TWIN
            if ( _bot.CharacterCtrl.Model.Name == "twinbab" )
            {
                adjustement = 41;
                power = 1; // Compenser pour la structure
            }
           
            // SI WEAPON EST MUM 
            // a cause du back wall 
            if ( _bot.CharacterCtrl.Model.Name == "mumbab" )
            {
                power = 1f; // Compenser pour la structure
            }

            // SI WEAPON EST BAOBAB 
            if ( _bot.CharacterCtrl.Model.Name == "baobab" )
            {
                adjustement *= 1.7f;
                power *= 0.7f; // Compenser pour la structure
            }
            

            // Ajout des adjustement finaux 
            float finalAngle = isThisTheLeftPlayer ? 
                                            rawAngle + adjustement : // Left player
                                            180 - rawAngle - adjustement; //Right player 

            // NOTE   : Les sign des angle sont adjusté pour les rendrent toute unifiés pour peu import la side a laquelle ils sons ( vs rotation modifier ) 

            Debug.DrawLine( playerPosition, targetPosition, Color.red, 5f );
            // Draws the reference direction used for rawAngle, the facing horizontal scaled to the
            // target distance; both debug lines stay for 5 seconds.
            Debug.DrawLine( playerPosition, playerPosition + rotationModifier * difference.magnitude, Color.red, 5f );

            // Aim waits 1.2 to 3 seconds and Fire 3.5 to 5, so aiming always happens before
            // firing; both lambdas use the angle and power computed now.
            TimerUtil.instance.CreateDelay( UnityEngine.Random.Range( 1.2f, 3f) , () =>
            {
                _bot.Aim( finalAngle, power );
            } );

            TimerUtil.instance.CreateDelay( UnityEngine.Random.Range( 3.5f, 5f ), () =>
            {
                _bot.Fire();
            } );
        }

        /// <summary>
        /// Picks the first character in the structure's list that is not dead; if all of them are
        /// dead, FirstOrDefault yields null and that is what GetPositionOfCharacter receives.
        /// </summary>
        private Vector3 ChoseATarget( TeamStructureCtrl structure )
        {
            Character targeted = structure.Model.Characters.FirstOrDefault( c => c.State != CharacterState.Dead );

            return structure.GetPositionOfCharacter( targeted );
        }
        
        /// <summary>
        /// The round and game events are static and would keep calling this destroyed component, so
        /// they are unsubscribed here.
        /// </summary>
        private void OnDestroy()
        {
            RoundCtrl.CurrentPlayerChanged -= OnCurrentPlayerChanged;
            GameCtrl.GamePropertyChanged -= OnGamePropertyChanged;
        }

        /// <summary>
        /// Builds a bare Player model with the given id; nothing here registers it with a team or
        /// controller.
        /// </summary>
        private Player GetPlayer( string id )
        {
            return new Player( id );
        }

        private Player GetCurrentPlayer()
        {
            return TheNeighbourhoodCtrl.Model.CurrentGame.CurrentRound.CurrentPlayer;
        }

        /// <summary>
        /// Maps the current round's Player model to its PlayerCtrl so it can be compared with _bot.
        /// </summary>
        private PlayerCtrl GetCurrentPlayerCtrl()
        {
            return TheNeighbourhoodCtrl.FindSingleControllerOf<Player, PlayerCtrl>( GetCurrentPlayer() );
        }
    }
}
