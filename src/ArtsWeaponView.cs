/*
 * Drives the weapon visuals attached to a WeaponActor. Awake finds the motion and hand nodes under
 * this object and registers the view on the parent actor. Init then spawns the weapon views and
 * hand objects for a model. Update repositions and rotates this object only after Direction has
 * changed. Each weapon slot is a ViewContext that owns its spawned view and passes hide, show and
 * broken-state calls to its renderer and flashing component. Clear drops the spawned visuals so
 * Init can run again, while DoClose also releases the nodes.
 */
namespace Evnonex {
	using System;
	using UnityEngine;

	public class ArtsWeaponView : ClosableMonoBehaviour, IGameObjectDestroyable {
		/// <summary>
		/// Small negative z given to spawned hand objects, relative to their hand nodes.
		/// </summary>
		private const float kWEAPON_Z_OFFSET = 0.0001f;
		private Vector2 dir;
		/// <summary>
		/// Starts true so the first Update positions the object even if Direction is never set.
		/// </summary>
		private bool needUpdate = true;

		public ArtsWeaponView() {}
		public WeaponActor Actor { get; protected set; }
		public WeaponLiveModel Model { get; protected set; }
		public Rigidbody2D CachedRigidBody2D { get; protected set; }
		public ViewContext Weapon { get; protected set; }
		public ViewContext Weapon2 { get; protected set; }
		[HideInInspector] public Transform NodeLeftHand { get; protected set; }
		[HideInInspector] public Transform NodeRightHand { get; protected set; }
		/// <summary>
		/// True only for FIST and DAGGER, and that is what makes Init load a second view into
		/// Weapon2; any other enum value throws. It reads Model, so Init must set Model before
		/// calling it.
		/// </summary>
		public bool IsTwoHandWeapon {
			get {
				switch (Model.Arts.weaponType) {
					case WeaponTypes.FIST:
					case WeaponTypes.DAGGER:
						return true;

					case WeaponTypes.GREATSWORD:
					case WeaponTypes.SPEAR:
					case WeaponTypes.REAPER:
					case WeaponTypes.AXE:
					case WeaponTypes.SWORD:
					case WeaponTypes.STAFF:
						return false;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}
		protected override void Awake() {
			base.Awake();
			Actor = GetComponentInParent<WeaponActor>();
			// The parent actor must exist here or this assignment throws; after it, the actor
			// reaches this view through WeaponView.
			Actor.WeaponView = this;
			Weapon = new ViewContext( transform.GetChild1Depth("@WP-MOTION") );
			Weapon2 = new ViewContext( transform.GetChild1Depth("@WP-MOTION2") );
			NodeLeftHand = transform.GetChild1Depth("@L-HAND-MOTION");
			NodeRightHand = transform.GetChild1Depth("@R-HAND-MOTION");
			CachedRigidBody2D = GetComponent<Rigidbody2D>();
			IsVisible = true;
		}

		protected override void DoClose() {
			Weapon?.Close();
			Weapon = null;
			Weapon2?.Close();
			Weapon2 = null;
			CachedRigidBody2D = null;
			NodeRightHand = NodeLeftHand = null;
		}
		public void Clear() {
			Weapon?.Clear();
			Weapon2?.Clear();
			if (NodeLeftHand != null) {
				NodeLeftHand.DestroyChildren1Depth();
			}
			if (NodeRightHand != null) {
				NodeRightHand.DestroyChildren1Depth();
			}
		}
		public void Init(WeaponLiveModel model) {
			Model = model;
			// Requires Awake to have built Weapon and Weapon2; Model is assigned first because
			// IsTwoHandWeapon reads it.
			Weapon.Init(Model.baseModel.SafeView1Path);
			if (IsTwoHandWeapon) {
				Weapon2.Init(Model.baseModel.SafeView2Path);
			}
			// Both hand nodes are activated. Heroes then get separate left and right hand assets,
			// AI actors reuse one asset for both hands, and any other live model gets no hand
			// objects.
			ActivateLeftHand();
			ActivateRightHand();
			// 손 초기화
			switch (Actor.LiveModel) {
				case HeroLiveModel baseModel:
					baseModel.baseModel.pathHandLeft.NewNow(NodeLeftHand).SetLocalXYZ(0.0f, 0.0f, -kWEAPON_Z_OFFSET);
					baseModel.baseModel.pathHandRight.NewNow(NodeRightHand).SetLocalXYZ(0.0f, 0.0f, -kWEAPON_Z_OFFSET);
					break;

				case AiActorLiveModel aiInfo:
					var wartsPath = aiInfo.baseModel.pathWartsHand;
					wartsPath.NewNow(NodeLeftHand).SetLocalXYZ(0.0f, 0.0f, -kWEAPON_Z_OFFSET);
					wartsPath.NewNow(NodeRightHand).SetLocalXYZ(0.0f, 0.0f, -kWEAPON_Z_OFFSET);
					break;
			}
		}
		public void ActivateLeftHand() {
			NodeLeftHand.gameObject.SetActive(true);
		}
		public void ActivateRightHand() {
			NodeRightHand.gameObject.SetActive(true);
		}
		public void DeactivateLeftHand() {
			NodeLeftHand.gameObject.SetActive(false);
		}
		public void DeactivateRightHand() {
			NodeRightHand.gameObject.SetActive(false);
		}
		/// <summary>
		/// Example: Offset (0, 0.5), Direction (1, 0) and Radius 0.3 give local position (0.3,
		/// 0.5), with rotation taken from Direction. Only a change of Direction sets the flag
		/// again.
		/// </summary>
		public void UpdatePosition() {
			if (!needUpdate) {
				return;
			}
			needUpdate = false;
			LocalPosition2D = Offset + Direction * Radius;
			transform.SetRotation2D(Direction);
		}
		public Vector2 Offset { get; set; }
		public float Radius { get; set; }
		public Vector2 Direction {
			get { return dir; }
			set {
				if (dir == value) {
					return;
				}
				needUpdate = true;
				dir = value;
			}
		}
		public bool IsVisible { get; protected set; }
		public void Hide() {
			IsVisible = false;
			Weapon.Hide();
			Weapon2.Hide();
			// Turning off simulation takes the weapon body out of physics until Show turns it back
			// on.
			CachedRigidBody2D.simulated = false;
		}
		public void Show() {
			IsVisible = true;
			Weapon.Show();
			Weapon2.Show();
			CachedRigidBody2D.simulated = true;
		}
		public void HideHands() {
			DeactivateLeftHand();
			DeactivateRightHand();
		}
		private void Update() {
			UpdatePosition();
		}
		public void OnBroken() {
			Weapon?.OnBroken();
			Weapon2?.OnBroken();
		}
		public void OnRecovered() {
			Weapon?.OnRecovered();
			Weapon2?.OnRecovered();
		}

		GameObject IGameObjectDestroyable.gameObject => gameObject;

		public class ViewContext : IClosable, IActWeapon {
			public Transform nodeMotion;
			public UnityEngine.Rendering.SortingGroup sortingGroup;
			public GameObject view;
			public Renderer renderer;
			public BoxCollider2D collider;
			public WeaponFlashingView flashingView;

			public ViewContext(Transform node_motion) {
				nodeMotion = node_motion;
			}
			public Transform nodeHead { get; protected set; }
			public Transform nodeTail { get; protected set; }
			public float Length => (nodeHead.position.XY() - nodeTail.position.XY() ).magnitude;
			public float Breadth => collider.size.y;
			public bool HasView => view != null;

			public void Init(AssetPath view_path) {
				view = view_path.NewNow( nodeMotion );
				view.transform.localPosition = Vector3.zero;
				renderer = view.GetComponent<Renderer>();
				collider = view.GetComponent<BoxCollider2D>();
				nodeHead = view.transform.GetChild1Depth("@HEAD");
				nodeTail = view.transform.GetChild1Depth("@TAIL");
				flashingView = view.GetComponent<WeaponFlashingView>();
			}
			/// <summary>
			/// Empties this slot but keeps nodeMotion, so Init can spawn a new view under the same
			/// node; Close also drops nodeMotion.
			/// </summary>
			public void Clear() {
				flashingView = null;
				view.SafeDestroy();
				view = null;
				sortingGroup = null;
				renderer = null;
				collider = null;
				nodeTail = nodeHead = null;
			}
			public void Close() {
				Clear();
				nodeMotion = null;
			}
			public void Hide() {
				if ( renderer != null) {
					renderer.enabled = false;
				}
			}
			public void Show() {
				if ( renderer != null ) {
					renderer.enabled = true;
				}
			}
			public void OnBroken() {
				if ( flashingView != null ) {
					flashingView.StartFlashing();
				}
			}
			public void OnRecovered() {
				if ( flashingView != null ) {
					flashingView.StopFlashing();
				}
			}
		}
	}
}
