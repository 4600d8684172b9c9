/*
 * Links one Team model to a controller that also holds the team's structure controller and
 * switches the team's powerups on or off; Setup must run before AddPowerup or UsePowerups, since
 * both read the model.
 */
using SOLLETRO;
using SOLLETRO.Model;
using System;
using System.Collections.Generic;
using TheNeighbourhood.GameModel;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class TeamCtrl : GameBehaviour, IModelCtrl
    {
        #region Private Members
        private Team _model;

        private TeamStructureCtrl _structureCtrl;
        #endregion

        #region Public Properties
        public Team Model { get { return _model; } }
        public TeamStructureCtrl StructureCtrl
        {
            get { return _structureCtrl; }
            set { _structureCtrl = value; }
        }
        #endregion

        #region Public Methods
        public AbstractModel GetModel()
        {
            return _model;
        }

        public void Setup(Team model)
        {
            _model = model;
        }

        public void AddPowerup(AbstractPowerupCtrl ctrl)
        {
            // The controller's model is cast to Powerup, so a controller whose model is not a
            // Powerup makes the cast throw.
            _model.AddPowerup((Powerup)ctrl.GetModel());
        }

        /// <summary>
        /// Walks backwards so removing an expired powerup does not shift the entries still to
        /// visit; only the given type is touched: Duration at or below zero deactivates and removes
        /// it, otherwise it is activated.
        /// </summary>
        public void UsePowerups(PowerupType type)
        {
            for (int i = _model.Powerups.Count - 1; i >= 0; i--)
            {
                Powerup powerup = _model.Powerups[i];
                AbstractPowerupCtrl ctrl = TheNeighbourhoodCtrl.FindSingleControllerOf<Powerup, AbstractPowerupCtrl>(powerup);

                if (powerup.Type == type)
                {
                    if (powerup.Duration <= 0)
                    {
                        ctrl.VDeactivate();
                        _model.Powerups.Remove(powerup);
                    }
                    else
                        ctrl.VActive();
                }
            }
        }
        #endregion
    }
}
