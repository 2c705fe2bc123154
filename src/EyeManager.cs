/*
 * Animates an actor's eye sprite with a scheduler coroutine. The coroutine steps through the blink
 * frames, then shows an open-eye sprite for the current look direction and waits a randomised
 * delay. Before each render it pushes the sprite texture and the flash colour and amount into a
 * property block, so a flash shader can tint the eye. Awake registers the component with the
 * parent actor view.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.U2D;

namespace Evnonex
{
	public class EyeManager : MonoBehaviour, IFlashingView, ISpriteAtlasUser, IActorEyeDrawer
	{
		[SerializeField]
		SpriteAtlas atlas;
		public Sprite[] blinkSprites;
		public Sprite upSprite;
		public Sprite downSprite;
		public float blinkTime = 0.25f;
		public float blinkDelay = 1.2f;
		SpriteRenderer cachedRenderer;
		MaterialPropertyBlock matProp;
		/// <summary>
		/// While set, the coroutine keeps the eye marked open and restarts the blink from its first
		/// frame once released.
		/// </summary>
		public bool holdBlink;

		bool isEyeOpen = true;
		ActorEyeDirectionTypes eyeDirection = ActorEyeDirectionTypes.FRONT;


		public Color FlashColor { get; set; } = Color.white;

		[ShowInInspector]
		public SpriteAtlas Atlas {
			get { return atlas; }
			set { atlas = value; }
		}

		void Awake ()
		{
			cachedRenderer = GetComponent<SpriteRenderer> ();
			var parent = GetComponentInParent<GenericActorView> ();
			if (parent != null) {
				parent.cachedEye = this;
			}
		}

		void Start ()
		{
			matProp = new MaterialPropertyBlock ();
			CO_Blink ().StartSchedulerUpdate (ref handleBlink);
		}

		void OnDestroy ()
		{
			atlas = null;
			matProp = null;
			handleBlink.Invalidate ();
			cachedRenderer = null;
			blinkSprites = null;
			upSprite = downSprite  = null;
		}

		Scheduler.UpdateHandle handleBlink;

		IEnumerator CO_Blink ()
		{
			int blink_idx = 0;
			while (true) {
				// Pauses the cycle while the object is inactive in the hierarchy.
				yield return this.WaitUntil (() => gameObject.activeInHierarchy);
				if (holdBlink) {
					isEyeOpen = true;
					blink_idx = 0;
					yield return null;
				}
				else {
					// After the last frame the eye opens and waits between blinkDelay and 1.3
					// times that in scaled time, e.g. 1.2 to 1.56 seconds.
					if (blink_idx >= blinkSprites.Length) {
						// Open and wait
						isEyeOpen = true;
						SetEyeOpenSprite ();
						yield return ScheduleExtension.WaitScaledSec (blinkDelay + Random.Range (0, blinkDelay * 0.3f));

						blink_idx = 0;
					}
					else {
						isEyeOpen = false;
						// Do blinking
						float step = blinkTime / blinkSprites.Length;
						cachedRenderer.enabled = true;
						cachedRenderer.sprite = blinkSprites [blink_idx];
						blink_idx++;
						yield return ScheduleExtension.WaitScaledSec (step);
					}
				}
			}
		}

		/// <summary>
		/// FRONT disables this renderer instead of showing a sprite; UP and DOWN show their own
		/// sprites.
		/// </summary>
		void SetEyeOpenSprite ()
		{
			switch (eyeDirection) {
			case ActorEyeDirectionTypes.UP:
				cachedRenderer.enabled = true;
				cachedRenderer.sprite = upSprite;
				break;
			case ActorEyeDirectionTypes.DOWN:
				cachedRenderer.enabled = true;
				cachedRenderer.sprite = downSprite;
				break;
			case ActorEyeDirectionTypes.FRONT:
				//  sorry. will use default sprite
				cachedRenderer.enabled = false;
				break;
			}
		}

		public ActorEyeDirectionTypes EyeDirection {
			get {
				return eyeDirection;
			}
			set {
				eyeDirection = value;

				// During a blink the new direction is only stored; the next open phase applies it.
				if (isEyeOpen) {
					SetEyeOpenSprite ();
				}
			}
		}

		void OnWillRenderObject ()
		{
			// A sprite whose texture is missing is replaced by the atlas sprite with the same name
			// before its texture is used.
			if (cachedRenderer.sprite.texture == null) {
				cachedRenderer.sprite = atlas.GetSprite (cachedRenderer.sprite.name);
			}
			cachedRenderer.GetPropertyBlock (matProp);
			matProp.SetTexture (ShaderConsts.MainTex, cachedRenderer.sprite.texture);
			matProp.SetColor (ShaderConsts.FlashColor, FlashColor);
			matProp.SetFloat (ShaderConsts.FlashAmount, FlashAmount);
			cachedRenderer.SetPropertyBlock (matProp);
		}

		public float FlashAmount { get; set; }
	}
}
