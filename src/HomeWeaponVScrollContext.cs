/*
 * Shared by a scroll view and its cells: current selection and click callback.
 */
using System;
using UnityEngine;

namespace Evnonex
{
    public class HomeWeaponVScrollContext
    {
        public int selectedIndex;
        public Action<IWeaponVScrollCellUi> OnClickedCell;
    }
}
