/*
 * Moves the camera between three depths: a wide global view, a middle follow view and a close view
 * on one character. Each update it eases depth and then position toward their targets with Lerp,
 * and clamps the result so the visible frustum stays inside the boundary rectangle. Round events,
 * the current player's Fired and Aimed events, and the fired bullet's BulletExploded event choose
 * the target. A new player gets a close zoom, a bullet is followed and its explosion shakes the
 * view, while aiming, round end, special events and a rain-of-bombs powerup return to the global
 * view. Handlers added in VAwake and on player or round changes are removed in OnDestroy.
 */
namespace TheNeighbourhood.GameLogic
{
    using TheNeighbourhood.GameModel;
    using System.ComponentModel;
    using System;
    using SOLLETRO;
    using SOLLETRO.Model;
    using SOLLETRO.Utils;
    using UnityEngine;
    using Color = UnityEngine.Color;

    public class CameraCtrl : GameBehaviour
    {
        /// <summary>
        /// Camera z depths; a more negative z is farther from the z = 0 plane and shows more of the
        /// scene.
        /// </summary>
        private const float POSITION_GLOBAL = -100f;
        private const float POSITION_FOLLOWING = -50f;
        private const float POSITION_TARGETING = -10f;
        /// <summary>
        /// Lerp rates, multiplied by Time.deltaTime to give the fraction of the remaining distance
        /// covered per update.
        /// </summary>
        private const float SPEED_POS_NORMAL = 4.0f;
        private const float SPEED_POS_TARGETING = 10f;
        private const float SPEED_ZOOM_NORMAL = 6.0f;
        private const float SPEED_ZOOM_TARGETING = 10f;

        [SerializeField]
        private CameraBoundary _boundaries;

        [SerializeField] private GameObject _babCameraHUDA;
        [SerializeField] private GameObject _babCameraHUDB;
        [SerializeField] private GameObject _babCamera;

        private PlayerCtrl _currentPlayerCtrl;
        private BulletCtrl _currentBulletCtrl;

        /// <summary>
        /// Point to move toward while not following a transform; ignored while _following is true.
        /// </summary>
        private Vector3 _posTarget;
        private float _zoomTarget;
        private float _zoomSpeed;
        private float _positionSpeed;
        private Transform _target;

        private bool _isShaking;
        /// <summary>
        /// Camera position captured when a bullet explodes; shake offsets are taken around it.
        /// </summary>
        private Vector3 _firstPos;

        /// <summary>
        /// Chooses the update loop: a followed transform is tracked in FixedUpdate, while fixed
        /// targets are eased in LateUpdate.
        /// </summary>
        private bool _following;

        public override void VAwake()
        {
            base.VAwake();
            RoundCtrl.CurrentPlayerChanged += OnCurrentPlayerChanged;
            RoundCtrl.RoundPropertyChanged += this.OnRoundPropertyChanged;
            RoundCtrl.SpecialEventStarted += this.OnRoundSpecialEventStarted;
            // Starts at the follow depth with a global target, so the first frames ease outward to
            // z = -100 centred on the origin.
            this.transform.position = Vector3.forward * POSITION_FOLLOWING;
            this._posTarget = Vector3.zero;
            this._zoomTarget = POSITION_GLOBAL;
            this._positionSpeed = SPEED_POS_NORMAL;
            this._zoomSpeed = SPEED_ZOOM_NORMAL;
            this._following = false;
            this._isShaking = false;
        }

        public override void VStart()
        {
            base.VStart();
            this._babCameraHUDA.SetActive(false);
            this._babCameraHUDB.SetActive(false);
        }

        public override void VLateUpdate()
        {
            base.VLateUpdate();

            if (this._following == false) {
                this.Move();
            }
            // Runs after Move in the same LateUpdate, so the shake offset is what this frame
            // shows.
            if (this._isShaking == true) {
                this.Shake();
            }
        }

        public override void VFixedUpdate()
        {
            base.VFixedUpdate();
            
            // Following pauses while shaking, so Move does not undo the shake offset.
            if (this._following == true && this._isShaking == false) {
                this.Move();
            }
        }

        private void OnDestroy()
        {
            RoundCtrl.CurrentPlayerChanged -= this.OnCurrentPlayerChanged;
            RoundCtrl.RoundPropertyChanged -= this.OnRoundPropertyChanged;
            RoundCtrl.SpecialEventStarted -= this.OnRoundSpecialEventStarted;
            this.UnsubscribeFromCurrentPlayer();
            this.UnsubscribeFromTeams();
            if (this._currentBulletCtrl != null) {
                this._currentBulletCtrl.BulletExploded -= this.OnBulletExploded;
            }
        }

        private void Shake()
        {
            // Random offset up to 0.9 units in any direction, z included, around the captured
            // position, still kept inside the boundaries.
            this.transform.localPosition = this.GetClampedPosition(this._firstPos + UnityEngine.Random.insideUnitSphere * 0.9f);

            // The flag is cleared 0.6 seconds after the call, which ends the shake.
            TimerUtil.instance.CreateDelay(0.6f, () =>
            {
                this._isShaking = false;
            });
        }

        private void Move()
        {
            // Depth is updated first because GetClampedPosition reads the current z to size the
            // frustum, so the clamp matches the new zoom.
            this.transform.position = this.GetNewZoom(this._zoomTarget);
            this.transform.position = this.GetNewPosition();
        }

        private Vector3 GetNewPosition()
        {
            var position = this.transform.position;

            // A followed object that has been destroyed compares equal to null in Unity, so the
            // camera falls back to the global view; this frame it eases toward its own position.
            if (this._following == true && this._target == null) {
                this.ZoomToGlobal();
            }
            else
            {
                position = this._following == true ? new Vector3(this._target.position.x, this._target.position.y, this.transform.position.z) : this._posTarget;
            }

            position.z = this.transform.position.z;
            // E.g. at 60 fps with speed 4 the factor is about 0.067, so each frame covers roughly
            // 7% of the remaining gap.
            var updated = Vector3.Lerp(this.transform.position, position, Time.deltaTime * this._positionSpeed);

            return this.GetClampedPosition(updated);
        }

        private Vector3 GetClampedPosition(Vector3 position)
        {
            // Visible height at distance |z| from the z = 0 plane is 2·|z|·tan(fov/2); e.g. z =
            // -100 with a 60° field of view gives about 115.5 units, and width is that times the
            // aspect.
            var frustumHeight = 2.0f * Mathf.Abs(this.transform.position.z) * Mathf.Tan(UnityEngine.Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
            var frustumWidth = frustumHeight * UnityEngine.Camera.main.aspect;
            // Bounds are the boundary rectangle shrunk by half the frustum on each side, so no
            // edge of the view passes the boundary.
            var minX = this._boundaries.transform.position.x - this._boundaries.Size.x / 2 + this._boundaries.Offset.x + frustumWidth / 2;
            var maxX = this._boundaries.transform.position.x + this._boundaries.Size.x / 2 + this._boundaries.Offset.x - frustumWidth / 2;
            var minY = this._boundaries.transform.position.y - this._boundaries.Size.y / 2 + this._boundaries.Offset.y + frustumHeight / 2;
            var maxY = this._boundaries.transform.position.y + this._boundaries.Size.y / 2 + this._boundaries.Offset.y - frustumHeight / 2;

            return new Vector3(Mathf.Clamp(position.x, minX, maxX), Mathf.Clamp(position.y, minY, maxY), position.z);
        }

        private Vector3 GetNewZoom(float target)
        {
            var depth = this.transform.position.z;
            var updated = Mathf.Lerp(depth, target, Time.deltaTime * this._zoomSpeed);
            // Only z changes here; x and y are left for GetNewPosition.
            return new Vector3(this.transform.position.x, this.transform.position.y, updated);
        }

        private void SetDepthTarget(float value)
        {
            this._zoomTarget = value;
        }

        /// <summary>
        /// Resets both speeds to normal, centres on the origin and drops any followed transform
        /// before zooming out to -100.
        /// </summary>
        private void ZoomToGlobal()
        {
            this._zoomSpeed = SPEED_ZOOM_NORMAL;
            this._positionSpeed = SPEED_POS_NORMAL;
            this._posTarget = Vector3.zero;
            this.Unfollow();
            this.SetDepthTarget(POSITION_GLOBAL);
        }

        /// <summary>
        /// With zoom false the depth target is left as it is, which is the case for bullets whose
        /// KeepCameraFar is set.
        /// </summary>
        private void StartFollowing(Vector3 target, bool zoom)
        {
            this._zoomSpeed = SPEED_ZOOM_NORMAL;
            this._positionSpeed = SPEED_POS_NORMAL;
            this._posTarget = target;

            if (zoom) {
                this.SetDepthTarget(POSITION_FOLLOWING);
            }
        }

        private void ZoomToTarget(Vector3 target)
        {
            this._zoomSpeed = SPEED_ZOOM_TARGETING;
            this._positionSpeed = SPEED_POS_TARGETING;
            // Aims 3.25 units above the character and moves in faster, at the close depth of -10.
            this._posTarget = target + Vector3.up * 3.25f;
            this.SetDepthTarget(POSITION_TARGETING);
        }

        private void Unfollow()
        {
            this._target = null;
            this._following = false;
        }

        private void Follow(Transform target)
        {
            this._target = target;
            this._following = true;
        }

        private void SubscribeToCurrentPlayer()
        {
            this._currentPlayerCtrl.Fired += this.OnCurrentPlayerFired;
            this._currentPlayerCtrl.Aimed += this.OnCurrentPlayerAimed;
        }

        private void SubscribeToTeams()
        {
            foreach (var team in RoundCtrl.Model.Teams) {
                team.HadAPowerup += this.OnTeamHadAPowerup;
            }
        }

        private void UnsubscribeFromTeams()
        {
            // Guards teardown when no round model exists.
            if (RoundCtrl.Model == null) {
                return;
            }

            foreach (var team in RoundCtrl.Model.Teams) {
                team.HadAPowerup -= this.OnTeamHadAPowerup;
            }
        }

        private void UnsubscribeFromCurrentPlayer()
        {
            if (this._currentPlayerCtrl != null) {
                this._currentPlayerCtrl.Fired -= this.OnCurrentPlayerFired;
                this._currentPlayerCtrl.Aimed -= this.OnCurrentPlayerAimed;
            }
        }

        private void OnCurrentPlayerChanged(object sender, CurrentPlayerChangedEventArgs e)
        {
            // Dropping the follow first makes GetNewPosition use the _posTarget that ZoomToTarget
            // sets.
            this.Unfollow();
            this.ZoomToTarget(e.CharacterCtrl.transform.position);
            // Detaches from the previous player before the reference is replaced, so its Fired and
            // Aimed no longer reach this camera.
            this.UnsubscribeFromCurrentPlayer();
            this._currentPlayerCtrl = e.PlayerCtrl;
            this.SubscribeToCurrentPlayer();
            this._babCameraHUDA.SetActive(false);
            this._babCameraHUDB.SetActive(false);
        }

        private void OnCurrentPlayerFired(object sender, PlayerFiredEventArgs e)
        {
            // Moves the BulletExploded handler from the previous bullet to the new one, so only
            // the latest bullet can start a shake.
            if (this._currentBulletCtrl != null) {
                this._currentBulletCtrl.BulletExploded -= this.OnBulletExploded;
            }
            this._currentBulletCtrl = e.BulletCtrl;
            this._currentBulletCtrl.BulletExploded += this.OnBulletExploded;
            this.Follow(e.BulletCtrl.transform);
            this.StartFollowing(e.BulletCtrl.transform.position, !e.BulletCtrl.KeepCameraFar);
        }

        private void OnBulletExploded(object sender, EventArgs e)
        {
            this._isShaking = true;
            // The current position becomes the centre of the shake that LateUpdate plays.
            this._firstPos = this.transform.position;
        }

        private void OnTeamHadAPowerup(object sender, HadAPowerupEventArgs e)
        {
            var ctrl = TheNeighbourhoodCtrl.FindSingleControllerOf<Powerup, AbstractPowerupCtrl>(e.Powerup);
            // Only a rain-of-bombs powerup zooms out; every other powerup leaves the camera as it
            // is.
            if (ctrl != null && ctrl is RainOfBombsPowerupCtrl) {
                this.ZoomToGlobal();
            }
        }

        private void OnRoundPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AbstractModel.GetPropertyName(() => RoundCtrl.Model.State)) {
                switch (RoundCtrl.Model.State) {
                    case RoundState.Started:
                        // Team powerup handlers are attached once the round has started, and they
                        // are removed in OnDestroy.
                        this.SubscribeToTeams();
                        break;
                    case RoundState.Ended:
                        this.ZoomToGlobal();
                        break;
                }
            }
        }

        private void OnRoundSpecialEventStarted(object sender, EventArgs e)
        {
            this.ZoomToGlobal();
        }

        private void OnCurrentPlayerAimed(object sender, EventArgs e)
        {
            // The first team in the round's list gets HUD A and any other team gets HUD B; both
            // are hidden again when the current player changes.
            if (this._currentPlayerCtrl.Model.Team == RoundCtrl.Model.Teams[0]) {
                this._babCameraHUDA.SetActive(true);
            }
            else {
                this._babCameraHUDB.SetActive(true);
            }

            // Puts the secondary camera 1.6 units above the aiming character and keeps its own z.
            this._babCamera.transform.position = new Vector3(this._currentPlayerCtrl.CharacterCtrl.transform.position.x, this._currentPlayerCtrl.CharacterCtrl.transform.position.y + 1.6f, this._babCamera.transform.position.z);
            this.ZoomToGlobal();
        }

        private void OnDrawGizmos()
        {
            // Editor-only gizmo: a wire quad from the camera's top edge at its own depth to the
            // bottom edge at the far clip plane, using farClipPlane·tan(fov/2) as the extent.
            var height = UnityEngine.Camera.main.farClipPlane * Mathf.Tan(UnityEngine.Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
            var width = height * UnityEngine.Camera.main.aspect;
            var minX = UnityEngine.Camera.main.transform.position.x - width;
            var maxX = UnityEngine.Camera.main.transform.position.x + width;
            var minY = UnityEngine.Camera.main.transform.position.y - height;
            var maxY = UnityEngine.Camera.main.transform.position.y;
            var Z1 = UnityEngine.Camera.main.transform.position.z;
            var Z2 = UnityEngine.Camera.main.transform.position.z + UnityEngine.Camera.main.farClipPlane;
            var v1 = new Vector3(minX, maxY, Z1);
            var v2 = new Vector3(maxX, maxY, Z1);
            var v3 = new Vector3(maxX, minY, Z2);
            var v4 = new Vector3(minX, minY, Z2);

            Mesh myMesh = new Mesh();
            myMesh.vertices = new Vector3[] { v1, v2, v3, v4 };
            myMesh.triangles = new int[] { 0, 1, 2, 0, 3, 2 };
            myMesh.normals = new Vector3[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward };
            myMesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireMesh(myMesh);
            // The mesh is made anew on each gizmo draw and is destroyed at once so none build up.
            DestroyImmediate(myMesh);
        }
    }
}
