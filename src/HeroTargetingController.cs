/*
 * Picks and keeps a combat target for a hero actor using two circle-collider sensors on that
 * actor. Awake registers the controller with its BattleActor, and Start runs Init once to cache
 * both sensors and their base radii, set their detect masks and stop them colliding with the
 * hero's own body. Each Update drops an invalid target, refreshes a reused candidate list at most
 * once per Time.time value, and retargets when there is no target, when targetForceLockTime has
 * passed, or when the current target's side flags aren't MONSTER_SIDE while the far sensor sees
 * something. Assigning Target stamps targetedTime and raises TargetChanged.
 */
using System;

using UnityEngine;
using System.Collections.Generic;

namespace Evnonex
{
	public class HeroTargetingController : ClosableMonoBehaviour, ITargetingController
	{
		/// <summary>
		/// Supplies the sensors, body collider, positions and look direction; assigned in Awake and
		/// nulled in DoClose.
		/// </summary>
		private BattleActor actor;

		#region Target Sensor
		private TargetSensor farSensor;
		private CircleCollider2D farCollider;

		private TargetSensor nearSensor;
		private CircleCollider2D nearCollider;

		/// <summary>
		/// Collider radius captured in Init; the scale properties multiply or divide by it, so a
		/// base of 4 with scale 1.5 gives radius 6.
		/// </summary>
		private float farRadiusBase;
		protected float farRadius;
		public float FarRadius
		{
			get { return farRadius; }
			// Writes both the collider and the field so the sensor's reach and the range check in
			// IsValidTarget use the same value.
			set
			{
				float v = value;
				farCollider.radius = v;
				farRadius = v;
			}
		}

		public float FarRadiusScale
		{
			// Reads the live collider radius rather than the cached field.
			get { return farCollider.radius / farRadiusBase; }
			set { FarRadius = value * farRadiusBase; }
		}

		
		private float nearRadiusBase;
		protected float nearRadius;
		public float NearRadius
		{
			get => nearRadius;
			set
			{
				float v = value;
				nearCollider.radius = v;
				nearRadius = v;
			}
		}

		public float NearRadiusScale
		{
			get => nearCollider.radius / nearRadiusBase;
			set => this.NearRadius = value * nearRadiusBase;
		}

		protected override void Awake()
		{
			base.Awake();

			this.actor = this.GetComponent<BattleActor>();
			this.actor.TargetingController = this;

			// Keeps Update idle until Start has run Init.
			this.IsInitialized = false;
		}

		private void Start()
		{
			this.Init();
		}

		protected override void DoClose()
		{
			this.actor = null;

			this.farSensor = null;
			this.farCollider = null;
			this.nearSensor = null;
			this.nearCollider = null;
			this.cachedSensoredObjects = null;
		}

		/// <summary>
		/// Clearing Target raises TargetChanged if a target was set; lastGrabTime is not reset, so
		/// a grab later in the same frame returns the emptied list.
		/// </summary>
		public void Clear()
		{
			this.Target = null;
			this.cachedSensoredObjects.Clear();
		}

		private void Init()
		{
			if(this.IsInitialized) return;
			this.IsInitialized = true;

			// Resetting lastGrabTime lets the first Update grab candidates right away.
			this.cachedSensoredObjects.Clear();
			this.lastGrabTime = 0;


			this.farSensor = this.actor.TargetSensor;
			this.farCollider = farSensor.GetComponent<CircleCollider2D>();
			this.farRadiusBase = this.farCollider.radius;

			this.nearSensor = this.actor.MeleeSensor;
			this.nearCollider = this.nearSensor.GetComponent<CircleCollider2D>();
			this.nearRadiusBase = this.nearCollider.radius;

			this.farSensor.detectMask.Set(BattleSideFlags.MONSTER_SIDE, BattleEntityFlags.CHARACTER);
			this.nearSensor.detectMask.Set(BattleSideFlags.NEUTRAL_SIDE, BattleEntityFlags.OBSTACLE);

			// Keeps each sensor from interacting with the hero's own body collider.
			Physics2D.IgnoreCollision(this.farCollider, this.actor.BodyCollider);
			Physics2D.IgnoreCollision(this.nearCollider, this.actor.BodyCollider);
		}
		#endregion

		#region Target
		public event Action<HeroTargetingController, HpUnit> TargetChanged;
		protected HpUnit target;
		public HpUnit Target
		{
			get { return this.target; }
			set
			{
				// Reassigning the same target neither restarts the lock timer nor raises the
				// event.
				if(this.target == value) return;
				this.target = value;
				// Update measures the force-lock time from this stamp.
				this.targetedTime = Time.time;
				if(this.TargetChanged==null) return;
				this.TargetChanged(this, this.target);
			}
		}

		public WeaponTargetDistances GetTargetDistance()
		{
			if (this.Target == null)
				return WeaponTargetDistances.NONE;

			if (this.HasNearTarget)
				return WeaponTargetDistances.NEAR;

			return WeaponTargetDistances.NORMAL;
		}
		#endregion

		#region Functions
		/// <summary>
		/// 근접 거리에 타겟이 들어 왔는지 확인.
		/// </summary>
		public bool HasNearTarget
		{
			get
			{
				float range = Config.settings.nearDistance;

				// The ray starts at the body center, so BodyRadius is added to measure from the
				// body edge: nearDistance 1 with radius 0.5 casts 1.5. Any damageable unit hit
				// counts, not only Target.
				HpUnit hunit = BattleHelper.RaycastUnitUnordered(this.actor.BodyCenterPosition, this.actor.LookDirection, range + this.actor.BodyRadius, this.actor.DamageableEntityMask);
				return hunit != null;
			}
		}

		/// <summary>
		/// 타겟 방향을 바라본다.
		/// </summary>
		public void LookTarget(bool instantly)
		{
			if (this.Target == null) return;

			this.actor.Look((this.Target.WorldPosition2D - this.actor.WorldPosition2D).normalized, instantly);
		}

		private bool IsValidTarget(HpUnit t)
		{
			if (t.IsValidTarget(false) == false) return false;

			// Squared distance against squared radius avoids a square root.
			if ((this.Target.WorldPosition2D - this.actor.WorldPosition2D).sqrMagnitude > this.farRadius * this.farRadius) return false;

			return true;
		}
		#endregion

		#region Update
		private float targetedTime = 0;
		private float lastGrabTime = 0;
		/// <summary>
		/// Reused every grab to avoid allocations; filled by GetSightNearest.
		/// </summary>
		private List<HpUnit> cachedSensoredObjects = new List<HpUnit>(64);

		void Update()
		{
			if (!this.IsInitialized) return;

			HpUnit new_target = this.Target;

			if (new_target != null && !IsValidTarget(new_target))
				new_target = null;

			float now = Time.time;

			// Refreshes candidates before the retarget decision so it uses this frame's list.
			this.GrabSensoredObjects();

			bool get_new_target = new_target == null;
			if (get_new_target == false)
			{
				get_new_target =
					(now - this.targetedTime) >= Config.settings.targetForceLockTime ||
					(((BattleSideFlags)this.Target.entityInfo) != BattleSideFlags.MONSTER_SIDE && this.farSensor.HasTarget);
					
			}

			if (get_new_target)
			{
				if (this.HasSensoredObject)
				{
					var cur_ctarget = new_target;
					// The first entry of the grabbed list is the candidate.
					var _new_target = this.cachedSensoredObjects[0];
					if (cur_ctarget != null && cur_ctarget != _new_target)
					{
						// Difference of squared distances, compared with the squared scaled
						// threshold: retargetThreshold 5 gives 3.2, squared 10.24; current at 36
						// and candidate at 20 differ by 16, so the target switches.
						float new_dist = (cur_ctarget.WorldPosition2D - this.actor.WorldPosition2D).sqrMagnitude - (_new_target.WorldPosition2D - this.actor.WorldPosition2D).sqrMagnitude;

						float thres = Config.settings.retargetThreshold * 0.64f;
						if(new_dist > thres * thres)
						{
							new_target = _new_target;
						}
					}
					else
						new_target = _new_target;
				}
			}
			
			// Goes through the property, so an unchanged target raises no event.
			this.Target = new_target;
		}

		private bool HasSensoredObject { get { return this.cachedSensoredObjects.Count > 0; } }

		private int GrabSensoredObjects()
		{
			float t = Time.time;
			// Repeat calls within the same Time.time return the cached count without querying the
			// sensors.
			if (t <= this.lastGrabTime) return this.cachedSensoredObjects.Count;
			this.lastGrabTime = t;

			this.cachedSensoredObjects.Clear();

			var a_pos = this.actor.WorldPosition2D;

			// Falls back to the near sensor only when the far sensor has nothing.
			if(!this.farSensor.HasTarget) 
				this.nearSensor.GetSightNearest<HpUnit>(a_pos, null, this.cachedSensoredObjects, null, GrabConverter);
			else
				this.farSensor.GetSightNearest<HpUnit>(a_pos, null, this.cachedSensoredObjects, null, GrabConverter);

			return this.cachedSensoredObjects.Count;
		}

		private HpUnit GrabConverter(DistanceInfo di)
		{
			// Entries whose target isn't an HpUnit convert to null.
			return di.target as HpUnit;
		}
		#endregion
	}
}
