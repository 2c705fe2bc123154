/*
 * Lets a string draw itself as an IMGUI layout button of fixed height and report clicks.
 */
using UnityEngine;

namespace Evnonex
{
    public static class GUIExtension
    {
        public static bool GUILayoutButton(this string text, float height = 25f)
        {
            return GUILayout.Button(text, GUILayout.Height(height));
        }
    }
}
