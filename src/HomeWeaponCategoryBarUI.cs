/*
 * Builds a row of weapon-category buttons from one template button, one per entry of
 * categoryTypes, and reports clicks through DidClickCategory. Init, run from Start, builds the
 * buttons. SelectCategory must come after that, because it records the highlighted category and
 * enables only the weapon types a hero can use. A click only raises the event with the button's
 * type; the highlight changes only when SelectCategory is called again.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityAsync;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex {
    /// <summary>
    /// 무기 분류 선택하는 바
    /// </summary>
    public class HomeWeaponCategoryBarUI : SerializedMonoBehaviour, IInitializable {
        [BoxGroup("src button")]
        public RectTransform nodeSrcButton;
        [BoxGroup("icon")]
        public Sprite iconGS;
        [BoxGroup("icon")]
        public Sprite iconStaff;
        [BoxGroup("icon")]
        public Sprite iconDagger;
        [BoxGroup("icon")]
        public Sprite iconReaper;
        [BoxGroup("icon")]
        public Sprite iconSword;
        [BoxGroup("icon")]
        public Sprite iconAxe;
        [BoxGroup("icon")]
        public Sprite iconSpear;
        [BoxGroup("icon")]
        public Sprite iconFist;
        
        /// <summary>
        /// Left-to-right order of the buttons; index 0 reuses the template itself.
        /// </summary>
        public static readonly WeaponTypes[] categoryTypes = {
            WeaponTypes.GREATSWORD,
            WeaponTypes.SPEAR,
            WeaponTypes.AXE,
            WeaponTypes.DAGGER,
            WeaponTypes.FIST,
            WeaponTypes.REAPER,
            WeaponTypes.SWORD,
            WeaponTypes.STAFF
        };

        /// <summary>
        /// Filled by BuildButton in the same order as categoryTypes.
        /// </summary>
        List<ButtonItem> buttons;
        public event Action<WeaponTypes> DidClickCategory;

        private ButtonItem selected;
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Drops scene references and every event subscriber when the object is destroyed.
        /// </summary>
        private void OnDestroy() {
            nodeSrcButton = null;
            iconFist = null;
            iconGS = iconStaff = iconDagger = iconReaper = iconSword = iconAxe = iconSpear = null;
            selected = null;
            DidClickCategory = null;
        }

        private void Start() {
            Init();
        }

        private async void Init() {
            if(IsInitialized) {
                return;
            }

            BuildButton();
            IsInitialized = true;
        }

        void BuildButton() {
            int count = categoryTypes.Length;
            buttons = new List<ButtonItem>(count);
            buttons.Add(MakeItem(nodeSrcButton, categoryTypes[0]));

            var startPos = nodeSrcButton.anchoredPosition;
            for(int i = 1; i < count; i++) {
                var dup = Instantiate(nodeSrcButton, transform);
                // Each copy sits 24.5 units right of the template per index: for i = 3 the x
                // offset is 73.5, while y stays at the template's.
                dup.anchoredPosition = startPos + new Vector2(24.5f * i, 0);

                var item = MakeItem(dup, categoryTypes[i]);
                buttons.Add(item);
            }
        }

        void Handle_ClickCategoryButton(ButtonItem item) {
            if(DidClickCategory == null) {
                return;
            }

            DidClickCategory(item.type);
        }

        /// <summary>
        /// The node must carry a Button and a SelectableButtonImageSwap and have an Image on its
        /// first child, whose sprite is set from the type.
        /// </summary>
        private ButtonItem MakeItem(RectTransform node, WeaponTypes type) {
            var item = new ButtonItem {
                type      = type,
                btn       = node.GetComponent<Button>(),
                imageSwap = node.GetComponent<SelectableButtonImageSwap>(),
                icon      = node.GetChild(0).GetComponent<Image>(),
            };

            item.icon.sprite = GetWeaponIcon(type);
            // The lambda captures this item, so each button reports its own type.
            item.btn.onClick.AddListener(() => { Handle_ClickCategoryButton(item); });

            return item;
        }

        public Sprite GetWeaponIcon(WeaponTypes type) {
            switch(type) {
                case WeaponTypes.FIST:      return iconFist;
                case WeaponTypes.GREATSWORD: return iconGS;
                case WeaponTypes.SPEAR:     return iconSpear;
                case WeaponTypes.DAGGER:    return iconDagger;
                case WeaponTypes.REAPER:    return iconReaper;
                case WeaponTypes.AXE:       return iconAxe;
                case WeaponTypes.SWORD:     return iconSword;
                case WeaponTypes.STAFF:     return iconStaff;
            }

            // Reached for any type other than the eight that have icons above.
            throw new ArgumentOutOfRangeException("type", type, null);
        }

        /// <summary>
        /// Types missing from masteries get the disabled sprite and can't be clicked. The rest show
        /// the selected sprite if they are the current selection, otherwise the normal one.
        /// Example: masteries {SPEAR, AXE} with AXE selected leaves six buttons disabled, SPEAR
        /// normal and AXE selected.
        /// </summary>
        private void UpdateButtonState(WeaponTypes[] masteries) {
            int count = buttons.Count;
            for(int i = 0; i < count; ++i) {
                var item = buttons[i];
                if(masteries.IndexOf(item.type) < 0) {
                    item.imageSwap.SetDisabledSprite();
                    item.btn.interactable = false;
                }
                else {
                    if(selected == item) {
                        item.imageSwap.SetSelectedSprite();
                    }
                    else {
                        item.imageSwap.SetNormalSprite();
                    }

                    item.btn.interactable = true;
                }
            }
        }

        public void SelectCategory(HeroInstanceDbModel imodel, WeaponTypes type) {
            selected = buttons.FindIfFast(type, (item, t) => item.type == t);
            // With no hero every category is usable; otherwise only the hero base model's two
            // weapon masteries are.
            if(imodel == null) 
                UpdateButtonState(categoryTypes);
            else {
                var baseModel = imodel.GetBaseModel<HeroBaseModel>();
                UpdateButtonState(new[] {baseModel.weaponMastery1, baseModel.weaponMastery2});
            }
        }

        private class ButtonItem {
            public WeaponTypes type;
            public Button btn;
            public SelectableButtonImageSwap imageSwap;
            public Image icon;
        }
    }
}
