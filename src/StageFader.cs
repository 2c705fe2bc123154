using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
    /// <summary>
    /// Full-screen cover between rooms: FadeOut covers the stage with imgFade, FadeIn uncovers it.
    /// Fades run in unscaled time, and a new fade takes over from wherever the last one stopped.
    /// </summary>
    public class StageFader : MonoBehaviourSingleton<StageFader>
    {
        public Image imgFade;
        public float fadeTime = 0.4f;

        private Coroutine routineFade;

        protected override void DoClose()
        {
            imgFade = null;
            base.DoClose();
        }

        public void FadeOut()
        {
            StartFade(1f);
        }

        public void FadeIn()
        {
            StartFade(0f);
        }

        private void StartFade(float target_alpha)
        {
            if (routineFade != null) StopCoroutine(routineFade);
            imgFade.enabled = true;
            routineFade = StartCoroutine(CO_Fade(target_alpha));
        }

        private IEnumerator CO_Fade(float target_alpha)
        {
            var from = imgFade.color.a;
            float elapsed = 0f;
            while (elapsed < fadeTime)
            {
                elapsed += Time.unscaledDeltaTime;
                SetAlpha(from + (target_alpha - from) * Mathf.Clamp01(elapsed / fadeTime));
                yield return null;
            }
            SetAlpha(target_alpha);
            // A clear cover is switched off so it blocks nothing.
            imgFade.enabled = target_alpha > 0f;
            routineFade = null;
        }

        private void SetAlpha(float a)
        {
            var c = imgFade.color;
            c.a = a;
            imgFade.color = c;
        }
    }
}
