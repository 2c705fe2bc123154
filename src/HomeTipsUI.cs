/*
 * Pages through a fixed array of tips, each with a screenshot sprite and localization keys for a
 * title and a body. Start shows the tip at tipIndex, wires the paging buttons, then waits for an
 * enclosing IInitializable before marking itself ready. Paging moves tipIndex with wrap-around and
 * redraws through ShowTips.
 */
using System;
using System.Collections;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
	public class HomeTipsUI : SerializedMonoBehaviour, IInitializable, ILayerableUi
	{
		public Canvas canvas
		{
			get { return GetComponent<Canvas>(); }
		}

		public CanvasGroup canvasGroup
		{
			get { return GetComponent<CanvasGroup>(); }
		}

		public event Action<LayeredUiReturnTypes, System.Object> RequestUiClose;

		public bool IsBlocked { get; set; }

		GameObject ILayerableUi.gameObject
		{
			get { return gameObject; }
		}

		public bool IsInitialized { get; protected set; }


		/// <summary>
		/// Holds keys rather than text; ShowTips localizes them when a tip is displayed, so the
		/// text follows the locale active at that moment.
		/// </summary>
		[Serializable]
		public struct TipData
		{
			[SerializeField]
			public Sprite image;
			[SerializeField]
			public string subjectKey;
			[SerializeField]
			public string tipKey;
		}

		[SerializeField]
		public TipData[] tips;

		public TMP_Text tSubject;
		public TMP_Text tTip;
		public Image imgScreenshot;

		public Button btnPrev;
		public Button btnNext;

		/// <summary>
		/// Position in tips, kept between 0 and tips.LastIndex() by the paging handlers.
		/// </summary>
		private int tipIndex = 0;

		private void OnDestroy()
		{
			tips = null;
			tSubject = null;
			tTip = null;
			btnPrev = null;
			btnNext = null;
		}

		private IEnumerator Start()
		{
			// The first tip is drawn before the wait on the parent, so the panel shows content
			// straight away.
			ShowTips();

			btnPrev.onClick.AddListener(Handle_ClickPrev);
			btnNext.onClick.AddListener(Handle_ClickNext);

			var pre_init = gameObject.transform.GetComponentInParentExcludeSelf<IInitializable>();
			if (pre_init != null && pre_init.IsInitialized == false)
			{
				yield return this.WaitUntil(() => pre_init.IsInitialized);
			}

			IsInitialized = true;
		} /* Start() */

		private void ShowTips()
		{
			var data = tips[tipIndex];
			
			imgScreenshot.sprite = data.image;

			tSubject.text = data.subjectKey.ToLocalized();
			tTip.text = data.tipKey.ToLocalized();
		}

		private void Handle_ClickNext()
		{
			// Next steps the index down; going below 0 wraps to tips.LastIndex().
			tipIndex--;
			if (tipIndex < 0)
			{
				tipIndex = tips.LastIndex();
			}

			ShowTips();
		}

		private void Handle_ClickPrev()
		{
			// Prev steps the index up; going past tips.LastIndex() wraps back to 0.
			tipIndex++;
			if (tipIndex > tips.LastIndex())
			{
				tipIndex = 0;
			}

			ShowTips();
		}
	}

} /* namespace Evnonex */
