/*
 * Tracks structure materials whose colliders enter this object's trigger and subscribes to each
 * material model's property changes. The wall destroys itself when a tracked material reaches the
 * Destroyed state, or when any material leaves the trigger. On destruction it plays the wood
 * particle effect at its position, unsubscribes from every tracked model and destroys its own game
 * object. The effect is detached from the wall so that it outlives it, and it is removed after six
 * seconds.
 */
using UnityEngine;
using SOLLETRO;
using SOLLETRO.Model;
using TheNeighbourhood.GameModel;
using System.Collections.Generic;
using SOLLETRO.Utils;
using System.ComponentModel;

namespace TheNeighbourhood.GameLogic {
    public class WallBackground : GameBehaviour {
        private IList<StructureMaterialCtrl> _touchingMaterials;

        public WallBackground() {
            
        }

        #region Monobehaviour methods

        public override void VAwake() {
            base.VAwake();

            // The list must exist before any trigger callback adds to it.
            _touchingMaterials = new List<StructureMaterialCtrl>();
        }

        #endregion

        #region Private methods

        private void AddMaterial(StructureMaterialCtrl ctrl) {
            // Duplicates are not checked, so a material that enters twice is stored and subscribed
            // twice. RemoveMaterials then unsubscribes each entry once.
            _touchingMaterials.Add(ctrl);
            ctrl.Model.PropertyChanged += OnStructureMaterialPropertyChanged;
        }

        private void RemoveMaterials() {
            foreach (StructureMaterialCtrl ctrl in _touchingMaterials) {
                ctrl.Model.PropertyChanged -= OnStructureMaterialPropertyChanged;
            }
            _touchingMaterials.Clear();
        }

        private void Destroy() {
            MaterialsProperties.MaterialMeta meta = MaterialsProperties.GetPropertiesOf(MaterialType.Wood);

            ParticleSystem instance = Instantiate(meta.ParticleSystem);
            // Unparenting keeps the effect alive after the wall's game object is destroyed below.
            instance.transform.parent = null;
            instance.transform.position = transform.position;
            instance.Play();

            TimerUtil.instance.CreateDelay(
                6f,
                delegate {
                    // The check handles the effect being destroyed elsewhere during the six-second
                    // delay.
                    if (instance != null) Destroy(instance.gameObject);
                });

            // Unsubscribing before destruction stops material models from calling back into a
            // destroyed wall.
            RemoveMaterials();
            Destroy(gameObject);
        }

        #endregion
        #region Broadcast methods

        private void OnStructureMaterialPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // The cast assumes every subscribed sender is a StructureMaterial, which holds because
            // only AddMaterial subscribes.
            StructureMaterial model = (StructureMaterial)sender;

            // Materials fall when destroyed
            if (e.PropertyName == AbstractModel.GetPropertyName<StructureMaterialState>(() => model.State) &&
                model.State == StructureMaterialState.Destroyed) {
                Destroy();
            }
        }

        #endregion
        #region Monobehaviour methods

        private void OnTriggerEnter2D(Collider2D collider) {
            StructureMaterialCtrl matCtrl = collider.GetComponent<StructureMaterialCtrl>();
            if (matCtrl != null) {
                AddMaterial(matCtrl);
            }
        }


        private void OnTriggerExit2D(Collider2D collider) {
            StructureMaterialCtrl matCtrl = collider.GetComponent<StructureMaterialCtrl>();
            if (matCtrl != null) {
                // Any material leaving the trigger destroys the wall, whatever state that material
                // is in.
                Destroy();
                Debug.Log(collider.gameObject.name, collider.gameObject);
            }
        }

        #endregion
    }
}
