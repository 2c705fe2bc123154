/*
 * Per-row state for the weapon scroll view: the live model, its position and vertical extent in
 * content coordinates, and the pooled cell bound to it, if any.
 */
#pragma warning disable 649
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;
using System;

namespace Evnonex
{
    public class HomeWeaponVScrollCellData
    {
        public int index;
        public WeaponLiveModel model = null!;
        public Vector2 pos;
        public float top; // 컨텐츠 좌표계에서
        public float bottom;
        public IWeaponVScrollCellUi? linkedCell;
    }
}
