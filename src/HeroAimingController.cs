/*
 * Tracks a spread angle for a player hero's shots and holds a zoom-out vote on the battle camera
 * while it runs. Run subscribes to target changes, claims a true token on ShouldZoomOut and starts
 * a per-frame coroutine on the weapon actor. Stop undoes the token and coroutine, and DoClose also
 * unsubscribes. GetFireDirection rotates a shot by a random angle within the current error,
 * HandleFire widens it, and target changes or evasion reset it.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Evnonex
{
	public class HeroAimingController : ClosableBase, IClearInit
	{
		#region Public
		/// <summary>
		/// Upper bound in degrees to which HandleFire clamps aimError.
		/// </summary>
		public const float kERROR_MAX = 65;
		Degree aimError = (Degree)15;
		Degree aimUpPerSec = (Degree)10;
		Degree aimDown = (Degree)3;
		Evnonex.AiHero.PlayerHeroAi heroAi;

		Vector2 aimDirection;
		CoBool.Token zoomOutToken;
		Coroutine routineUpdate;
		#endregion

		public HeroAimingController (Evnonex.AiHero.PlayerHeroAi ai)
		{
			heroAi = ai;
		}

		WeaponActor Actor {
			get {
				return heroAi.WeaponActor;
			}
		}

		protected override void DoClose ()
		{
			Stop ();
			if (Actor != null) {
				Actor.TargetingController.TargetChanged -= TargetController_TargetChanged;
			}
			heroAi = null;
		}

		/// <summary>
		/// Clear state for the restart
		/// </summary>
		public void Clear ()
		{
			isInitialized = false;
			Stop ();
		}

		bool isInitialized = false;
		public void Init ()
		{
			ResetAimError ();
			isInitialized = true;
		}

		public bool IsRunning { get; protected set; }

		public void Run ()
		{
			if (!isInitialized) {
				Init ();
			}
			// Removing before adding keeps repeated Run calls from subscribing twice.
			Actor.TargetingController.TargetChanged -= TargetController_TargetChanged;
			Actor.TargetingController.TargetChanged += TargetController_TargetChanged;

			// Any earlier token is released before a new one is claimed, so the controller holds
			// at most one.
			zoomOutToken?.Release ();
			zoomOutToken = BattleStage.Shared.BattleCamera.ShouldZoomOut.ClaimToken (true);
			zoomOutToken.Value = true;

			Actor.SafeStartCoroutine (ref routineUpdate, CO_Update ());
			IsRunning = true;
		}

		void TargetController_TargetChanged (HeroTargetingController con, HpUnit target)
		{
			ResetAimError ();
		}

		public void Stop ()
		{
			if (Actor != null) {
				Actor.SafeStopCoroutine (ref routineUpdate);
			}
			if (zoomOutToken != null) {
				// Setting the value to false before release withdraws this controller's zoom-out
				// vote.
				zoomOutToken.Value = false;
				zoomOutToken.Release ();
				zoomOutToken = null;
			}
			IsRunning = false;
		}

		IEnumerator CO_Update ()
		{
			var input = heroAi.InputController;
			while (true) {
				UpdateErrorDecrease (Actor.ActorDeltaTime);
				yield return null;
			}
		}

		/// <summary>
		/// Sets the error and both rates to zero, so GetFireDirection then returns directions
		/// unrotated.
		/// </summary>
		void ResetAimError ()
		{
			var lmodel = heroAi.LiveModel;
			aimError = (Degree)0;
			aimUpPerSec = (Degree)0;
			aimDown = (Degree)0;
		}

		void UpdateErrorDecrease (float delta)
		{
		}

		public Vector2 GetFireDirection (Vector2 dir)
		{
			// Picks a uniform angle in [-aimError, aimError], e.g. within ±15 degrees for the
			// initial error.
			float deg = UnityEngine.Random.Range (-(float)aimError, (float)aimError);

			return dir.Rotate (deg);
		}

		public void HandleFire ()
		{
			// Each shot adds aimDown to the error, capped at 65, e.g. 15 plus 3 gives 18.
			aimError = (Degree)Mathf.Min (kERROR_MAX, (float)(aimError + (float)aimDown));
		}
		public void HandleEvasion ()
		{
			// Resets only while running; an evasion while stopped leaves the error unchanged.
			if (IsRunning) {
				ResetAimError ();
			}
		}
	}
}
