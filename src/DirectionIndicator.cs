/*
 * Singleton view that sits at a weapon actor's body centre and orbits a marker around it in the
 * weapon's facing direction. It tints the marker and a distance circle by how far the current
 * target is. Link wires it both ways with the player's weapon actor, and Update redraws it each
 * frame.
 */
using UnityEngine;

namespace Evnonex
{
	public class DirectionIndicator : MonoBehaviourSingleton<DirectionIndicator>
	{
		public Transform nodeDistanceCircle;

		public Color nearColor;
		public Color normalColor;
		public Color farColor;


		/// <summary>
		/// 바라보는 방향으로 회전하는 구체
		/// </summary>
		public Transform nodeDirection;
		SpriteRenderer sprRenderer;
		Renderer circleRenderer;
		float radius;

		public WeaponActor Actor { get; set; }

		protected override void Awake ()
		{
			base.Awake ();
			// The marker's starting local x is taken as the orbit radius, so the prefab places it
			// on the +x axis at the wanted distance.
			radius = nodeDirection.localPosition.x;
			sprRenderer = nodeDirection.GetComponent<SpriteRenderer> ();
			circleRenderer = nodeDistanceCircle.GetComponent<Renderer> ();
		}

		public void Link (Evnonex.AiHero.PlayerHeroAi player)
		{
			player.WeaponActor.Indicator = this;
			Actor = player.WeaponActor;
		}

		protected override void DoClose ()
		{
			Actor = null;
			sprRenderer = null;
			circleRenderer = null;
			nodeDistanceCircle = null;
		}

		// ----------------------------------
		// MARK: Public static functions
		// ----------------------------------

		private const string kPATH = "Unit/HERO-INDICATOR";

		/// <summary>
		/// Loads the prefab under the battle stage's node only when no shared instance exists, then
		/// returns Shared.
		/// </summary>
		public static DirectionIndicator GetOrCreate ()
		{
			if (Shared == null) {
				CacheManagerExtension.NewResourceGameObjectAsset<DirectionIndicator> (kPATH, BattleStage.Shared.NodeObject);

			}
			return Shared;
		}

		public void Update ()
		{
			if (Actor == null || Actor.WeaponView == null)
				return;
			Vector2 direction = Actor.WeaponView.Direction;
			transform.position = Actor.BodyCenterPosition.ToXY0 ();
			// Places the marker at radius along the facing, e.g. facing (0,1) with radius 2 gives
			// local position (0,2).
			nodeDirection.SetLocalXY (direction * radius);
			nodeDirection.SetRotationZ (direction.ToDegree ());

			if (Actor.TargetingController == null)
				return;
			switch (Actor.TargetingController.GetTargetDistance ()) {
			case WeaponTargetDistances.NEAR:
				sprRenderer.color = nearColor;
				// sharedMaterial changes the material asset itself, so every renderer using that
				// material takes the same tint.
				circleRenderer.sharedMaterial.SetColor (ShaderConsts.Tint, nearColor);
				break;
			case WeaponTargetDistances.FAR:
				sprRenderer.color = farColor;
				circleRenderer.sharedMaterial.SetColor (ShaderConsts.Tint, farColor);
				break;
			default:
				sprRenderer.color = normalColor;
				circleRenderer.sharedMaterial.SetColor (ShaderConsts.Tint, normalColor);
				break;
			}
		}
	}
}
