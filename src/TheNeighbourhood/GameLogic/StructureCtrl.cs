/*
 * Base controller for a structure built from child material pieces. Setup hides an optional child
 * named Marker, collects and sets up every StructureMaterialCtrl below it, and fills the given
 * model with their models and the object's name. IsMoving then reports whether any piece still
 * moves. VFlip mirrors the whole structure while keeping its FixedJoint2D links. Only setup builds
 * the _materials list, so IsMoving needs setup to have run first.
 */
using Color = UnityEngine.Color;
using System;
using System.Collections.Generic;
using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;
using TheNeighbourhood.GameModel;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public abstract class StructureCtrl : GameBehaviour, IGenerated<Structure>, IModelCtrl
    {
        protected Structure _model;
        protected IList<StructureMaterialCtrl> _materials;
        private bool flip;

        public virtual Structure Model
        {
            get { return _model; }
        }

        /// <summary>
        /// Stops at the first moving piece and returns false when there are no pieces.
        /// </summary>
        public virtual bool IsMoving
        {
            get
            {
                bool move = false;

                foreach (StructureMaterialCtrl materialCtrl in _materials)
                {
                    if (materialCtrl.IsMoving)
                    {
                        move = true;
                        break;
                    }
                }

                return move;
            }
        }

        public override void VFixedUpdate()
        {
            base.VFixedUpdate();
        }

        /// <summary>
        /// Mirrors each descendant by hand. It negates the local x and the z rotation, and
        /// LerpAngle with t of 1 yields the negated angle. It also mirrors each FixedJoint2D
        /// anchor. Connected bodies are detached while positions change and are reattached
        /// afterwards from the dictionary.
        /// </summary>
        public virtual void VFlipOld()
        {
            // GetComponentsInChildren includes the root transform, so the root's own joints are
            // handled too.
            Transform[] childs = gameObject.GetComponentsInChildren<Transform>();
            Dictionary<FixedJoint2D, Rigidbody2D> connectedBodies = new Dictionary<FixedJoint2D, Rigidbody2D>();

            foreach (Transform child in childs)
            {
                Vector3 eulerAngles = child.eulerAngles;
                eulerAngles.z = Mathf.LerpAngle(eulerAngles.z, -eulerAngles.z, 1);

                child.transform.localPosition = new Vector3(-child.transform.localPosition.x, child.transform.localPosition.y, child.transform.localPosition.z);
                child.transform.eulerAngles = eulerAngles;
                FixedJoint2D[] joints = child.GetComponents<FixedJoint2D>();

                foreach (FixedJoint2D joint in joints)
                {
                    connectedBodies.Add(joint, joint.connectedBody);

                    joint.connectedBody = null;
                    joint.connectedAnchor = new Vector3(-joint.connectedAnchor.x, joint.connectedAnchor.y);
                    joint.anchor = new Vector3(-joint.anchor.x, joint.anchor.y);
                }

            }

            foreach (KeyValuePair<FixedJoint2D, Rigidbody2D> kvPair in connectedBodies)
            {
                kvPair.Key.connectedBody = kvPair.Value;
            }

        }

        /// <summary>
        /// Mirrors by scaling the root rather than moving each child. Every joint is detached with
        /// auto-configured connected anchor switched on. After the scale change it is reattached,
        /// so the connected anchor is recomputed from the flipped positions. Auto-configure is then
        /// switched off to keep that anchor fixed.
        /// </summary>
        public  virtual void VFlip()
        {
            Transform[] childs = gameObject.GetComponentsInChildren<Transform>();
            Dictionary<FixedJoint2D, Rigidbody2D> connectedBodies = new Dictionary<FixedJoint2D, Rigidbody2D>();
            foreach (Transform child in childs)
            {
                FixedJoint2D[] joints = child.GetComponents<FixedJoint2D>();

                foreach (FixedJoint2D joint in joints)
                {
                    connectedBodies.Add(joint, joint.connectedBody);
                    joint.autoConfigureConnectedAnchor = true;
                    joint.connectedBody = null;
                }
            }
            // The scale is assigned, not multiplied, so a second call leaves the structure flipped
            // and resets any other scale to 1.
            transform.localScale = new Vector3(-1, 1, 1);

            foreach (KeyValuePair<FixedJoint2D, Rigidbody2D> kvPair in connectedBodies)
            {
                kvPair.Key.connectedBody = kvPair.Value;
                kvPair.Key.autoConfigureConnectedAnchor = false;
            }


        }

        /// <summary>
        /// DEBUG PURPOSE : Set the color of the ground depending of the motion state.
        /// </summary>
        private void SetColor()
        {
            if (_materials == null)
            {
                return;
            }

            foreach (StructureMaterialCtrl materialCtrl in _materials)
            {
                try
                {
                    // An exception for a piece, such as one with no SpriteRenderer, is swallowed
                    // so the loop goes on to the next piece.
                    materialCtrl.GetComponent<SpriteRenderer>().color = materialCtrl.IsMoving ? Color.red : Color.green;
                }
                catch (Exception)
                {
                }
            }
        }

        public void Setup(Structure model)
        {
            SetupStructure(model);
        }

        public AbstractModel GetModel()
        {
            return _model;
        }

        /// <summary>
        /// Pieces are set up before their models are gathered, because each StructureMaterialCtrl
        /// creates its model in Setup. With a null model the pieces are still set up, but nothing
        /// is stored and _model keeps its previous value.
        /// </summary>
        protected void SetupStructure(Structure model)
        {
            Transform marker = transform.Find("Marker");

            if (marker != null)
            {
                marker.gameObject.SetActive(false);
            }

            _materials = new List<StructureMaterialCtrl>(GetComponentsInChildren<StructureMaterialCtrl>());

            foreach (StructureMaterialCtrl material in _materials)
            {
                material.Setup();
            }

            IList<StructureMaterial> materials = TheNeighbourhoodCtrl.GetModelListOf<StructureMaterial, StructureMaterialCtrl>(_materials);

            if (model != null)
            {
                model.Materials = materials;
                // Instantiated copies carry a "(Clone)" suffix, so "House(Clone)" is stored as
                // "House".
                model.Name = gameObject.name.Replace("(Clone)", string.Empty);
            
                _model = model;
                EventsLogger.LogEvent($"Structure setup with {materials.Count} materials.");
            }
        }
    }
}
