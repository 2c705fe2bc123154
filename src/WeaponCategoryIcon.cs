/*
 * Maps eight weapon types to sprites assigned in the Inspector and puts the matching sprite on the
 * icon Image. categoryTypes lists the same eight types in a fixed order for other code to iterate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Evnonex
{
    public class WeaponCategoryIcon : SerializedMonoBehaviour
    {
        public Image icon;

        [BoxGroup( "icon" )] public Sprite iconGS;
        [BoxGroup( "icon" )] public Sprite iconStaff;
        [BoxGroup( "icon" )] public Sprite iconDagger;
        [BoxGroup( "icon" )] public Sprite iconReaper;
        [BoxGroup( "icon" )] public Sprite iconSword;
        [BoxGroup( "icon" )] public Sprite iconAxe;
        [BoxGroup( "icon" )] public Sprite iconSpear;
        [BoxGroup( "icon" )] public Sprite iconFist;

        /// <summary>
        /// This listing order differs from the switch's order. Every type listed here has a case in
        /// GetWeaponIcon.
        /// </summary>
        public static readonly WeaponTypes[] categoryTypes =
        {
            WeaponTypes.GREATSWORD,
            WeaponTypes.SPEAR,
            WeaponTypes.AXE,
            WeaponTypes.DAGGER,
            WeaponTypes.FIST,
            WeaponTypes.REAPER,
            WeaponTypes.SWORD,
            WeaponTypes.STAFF,
        };

        private void OnDestroy() {
            this.icon = null;
            // A chained assignment that clears all eight sprite fields at once.
            this.iconGS = this.iconStaff = this.iconDagger = this.iconReaper = this.iconSword = this.iconAxe = this.iconSpear = this.iconFist = null;
        }

        public Sprite GetWeaponIcon( WeaponTypes type ) {
            switch ( type )
            {
                case WeaponTypes.FIST:  return iconFist;
                case WeaponTypes.GREATSWORD: return iconGS;
                case WeaponTypes.SPEAR: return iconSpear;
                case WeaponTypes.DAGGER: return iconDagger;
                case WeaponTypes.REAPER: return iconReaper;
                case WeaponTypes.AXE: return iconAxe;
                case WeaponTypes.SWORD: return iconSword;
                case WeaponTypes.STAFF: return iconStaff;
            }
            // Any value other than the eight types throws, so SetWeaponIcon leaves the current
            // sprite unchanged.
            throw new ArgumentOutOfRangeException( "type", type, null );
        }

        public void SetWeaponIcon( WeaponTypes type ) {
            this.icon.sprite = GetWeaponIcon( type );
        }
    };

};
