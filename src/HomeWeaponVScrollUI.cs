/*
 * Base class for a pooled vertical weapon list grouped by weapon type. Init waits for the parent's
 * initialization, creates the shared context and the category state machine, asks the subclass to
 * fill celldataTable, then builds a fixed pool of six cells. Switching category lays out that
 * category's rows and resizes the content. Each frame, rows outside the viewport return their cell
 * to the pool, and newly visible rows claim one and bind it. Selection is stored in the context,
 * and all bound cells are redrawn when it changes.
 */
#pragma warning disable 649, 219

using System;
using System.Collections.Generic;
using UnityEngine;
using Evnonex;
using TMPro;
using UnityEngine.U2D;
using UnityEngine.UI;
using UnityAsync;
using P_Signal = UnityEngine.UI.Button.ButtonClickedEvent;
using UnityEngine.Events;
using Sirenix.OdinInspector;

namespace Evnonex
{
    public abstract class HomeWeaponVScrollUI<CELL_UI>: SerializedMonoBehaviour, IInitializable, ILayerableUi
        where CELL_UI: Component, IWeaponVScrollCellUi
    {
        #region Implements
        // IInitializable
        public bool IsInitialized { get; protected set; }
        /// <summary>
        /// Drops references and clears RequestUiClose subscribers when the view is destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
            tTitle = null!;
            tHeader = null!;
            categoryUi = null!;
            HeroModel = null!;
            OldSelected = null!;
            RequestUiClose = null;
        }
        #endregion

        #region Member variables
        /// <summary>
        /// Created in Init and handed to every pooled cell, so cell clicks reach OnClickedCell.
        /// </summary>
        [SerializeField] protected HomeWeaponVScrollContext context = null!;
        [SerializeField] public TMP_Text tTitle = null!;
        [SerializeField] public TMP_Text tHeader = null!;
        public Scrollbar scrollbar = null!;
        /// <summary>
        /// Filled by BuildWeaponList; Handle_CategoryChanged indexes it by the chosen type.
        /// </summary>
        protected Dictionary<WeaponTypes, List<HomeWeaponVScrollCellData>> celldataTable = null!;

        const int kCELL_QUEUE_NUM = 6;

        /// <summary>
        /// When true, each category change passes HeroModel to the category bar; when false, it
        /// passes null.
        /// </summary>
        protected bool                  mastertyWeaponOnly      = true;

        private CELL_UI                 cellSrc                 = null!;

        private HomeWeaponCategoryBarUI categoryUi              = null!;
        /// <summary>
        /// Holds cells not bound to any row; ClaimCell takes from it and ReleaseCell returns to it.
        /// </summary>
        private Queue<CELL_UI>          cellQueue               = new Queue<CELL_UI>(kCELL_QUEUE_NUM);

        public float contentsMargin  = 1f;
        public float cellGap         = 1f;
        public RectTransform nodeContents   = null!;
        public RectTransform nodeViewport   = null!;
        private List<CELL_UI>           cells                   = null!;
        private Vector2                 cellSize;
        /// <summary>
        /// Rows of the current category, null until the first category is applied; these are the
        /// same list objects stored in celldataTable.
        /// </summary>
        protected List<HomeWeaponVScrollCellData>? currentDatas    = null!;
        #endregion

        #region Public Accessor
        public HeroInstanceDbModel HeroModel { get; set; } = null!;
        /// <summary>
        /// If set when Init finishes, its weapon's category is opened and its row is selected and
        /// scrolled to.
        /// </summary>
        public WeaponInstanceDbModel? OldSelected { get; set; }
        #endregion

        #region Life Cycle 
        protected HomeWeaponVScrollUI() { }
        protected abstract void BuildWeaponList();

        protected virtual void Awake() { }
        private void Start()
        {
            Init();
        }
        /// <summary>
        /// Started from Start as async void and returns at once if already initialized. It first
        /// waits for the nearest parent IInitializable, which is where HeroModel comes from.
        /// </summary>
        private async void Init()
        {
            if(IsInitialized)
                return;

            // HomeWeaponPopUpUI에서 먼저 Init해줘야만 HeroModel이 설정된다. 기다린다
            var pre_init = transform.GetComponentInParentExcludeSelf<IInitializable>();
            if(pre_init != null)
            {
                await Await.Until(() => pre_init.IsInitialized);
            }

            #region contexts 준비
            context = new HomeWeaponVScrollContext()
            {
                OnClickedCell = OnClickedCell,
                selectedIndex = -1
            };
            #endregion

            // Starts at NULL, which the change handler ignores, so nothing is laid out until a
            // real type is set.
            CategoryType = new BasicFSM<HomeWeaponVScrollUI<CELL_UI>, WeaponTypes>(this, WeaponTypes.NULL);
            CategoryType.SetOnChanged(Handle_CategoryChanged);
            // Data is built before the cells, and both exist before any category change reads
            // celldataTable.
            BuildWeaponList();
            BuildCells();

            #region 관련 Sub-UI 초기화
            categoryUi = GetComponentInChildren<HomeWeaponCategoryBarUI>();
            categoryUi.DidClickCategory += Handle_DidClickCategory;
            #endregion

            // 초기화 완료
            IsInitialized = true;

            // Category가 초기화하기 기다리기
            if (!categoryUi.IsInitialized)
            {
                await Await.Until(() => categoryUi.IsInitialized);
            }
            // Subclass hook that runs after the category bar is ready and before the first
            // category is chosen.
            OnAfterInitialized();
            if (OldSelected != null)
            {
                SetSelect(OldSelected);
            }
            else
            {
                // Without a preselected weapon, opens the hero's first mastery type, so HeroModel
                // must already be set by the parent.
                CategoryType.Value = HeroModel.GetBaseModel<HeroBaseModel>().weaponMastery1;
            }
        }
        protected virtual void OnAfterInitialized()
        {

        }
        protected virtual void OnUpdate(){}
        #endregion
        
        #region Category
        public BasicFSM<HomeWeaponVScrollUI<CELL_UI>, WeaponTypes> CategoryType { get; protected set; } = null!;
        /// <summary>
        /// Clears the selection, updates the header and the category bar, then lays out the new
        /// category's rows.
        /// </summary>
        void Handle_CategoryChanged(HomeWeaponVScrollUI<CELL_UI> sender, WeaponTypes oldvalue, WeaponTypes newvalue)
        {
            if(newvalue == WeaponTypes.NULL)
                return;

            context.selectedIndex = -1;
            tHeader.text = $"{newvalue}";   // 좀 비효율적? 근데 뭐 그렇게 큰 데이터도 아니니..

            if(mastertyWeaponOnly)
                categoryUi.SelectCategory(HeroModel, newvalue);
            else
                categoryUi.SelectCategory(null, newvalue);

            // Throws KeyNotFoundException if BuildWeaponList added no list for this type.
            this.ResetScrollData(celldataTable[newvalue]);
        }
        private void Handle_DidClickCategory(WeaponTypes type)
        {
            CategoryType.Value = type;
        }
        #endregion

        #region Cell 할당
        /// <summary>
        /// Builds the pool from the first CELL_UI under nodeContents: five clones plus the template
        /// itself, named cell1 to cell6. Each is parked at x -500, hidden and bound to the context.
        /// The template's size becomes cellSize for every row.
        /// </summary>
        private void BuildCells()
        {
            const int kINIT_CELL_POOL_CAPACITY = 6;

            cellSrc = nodeContents.GetComponentInChildren<CELL_UI>()!;
            this.cellSize = cellSrc.rTransform.rect.size;

            cells = new List<CELL_UI>();
            for (int i = 1; i < kINIT_CELL_POOL_CAPACITY; ++i)
            {
                var uicell = Instantiate(cellSrc, nodeContents);
                uicell.name                      = $"cell{i}";
                uicell.rTransform.anchoredPosition = new Vector2(-500, 0);
                uicell.SetContext(context);
                uicell.SafeSetActive(false);

                cellQueue.Enqueue(uicell);
            }
            cellSrc.name = $"cell{kINIT_CELL_POOL_CAPACITY}";
            cellSrc.rTransform.anchoredPosition = new Vector2(-500, 0);
            cellSrc.SetContext(context);
            cellSrc.SafeSetActive(false);
            cellQueue.Enqueue(cellSrc);
        }
        /// <summary>
        /// Returns the cells bound to the old rows to the pool, then gives each new row its index
        /// and position.
        /// </summary>
        private void ResetScrollData(List<HomeWeaponVScrollCellData> datas)
        {
            #region 기존 할당된 데이터 monoblock을 pool로 귀환, 해제
            if (currentDatas != null)
            {
                foreach (var item in currentDatas)
                {
                    if (item.linkedCell != null)
                    {
                        this.ReleaseCell(item.linkedCell as CELL_UI);
                        item.linkedCell = null;
                    }
                }
            }
            #endregion

            currentDatas = datas;
            // 데이터의 길이에 따라 content 총길이 조정, 데이터 위치 설정
            float cur_y = 0 - contentsMargin;
            float scalegap = cellSize.y + cellGap;
            for (int i = 0; i < currentDatas.Count; ++i)
            {
                var data = currentDatas[i];
                data.index = i;
                // With contentsMargin 1, cell height 100 and cellGap 1, row 0 sits at y -1 (top
                // -1, bottom -101) and row 1 at y -102.
                data.pos = new Vector2(0, cur_y - scalegap * i);
                data.top = data.pos.y;
                data.bottom = data.pos.y - cellSize.y;
            }

            int len = currentDatas.Count;
            // In the same example three rows give -1 + 300 + 2 + 2 = 303. An empty list gives
            // contentsMargin minus cellGap, which is 0 with both at 1.
            float size = cur_y + cellSize.y * len + cellGap * (len - 1) + contentsMargin * 2;
            nodeContents         .SetSizeDeltaHeight(size);
            // Scrolls back to the top; rows are bound to cells on the next Update.
            nodeContents         .anchoredPosition = Vector2.zero;
        }
        private void Update()
        {
            if (!IsInitialized) return;

            if(currentDatas != null) // 초기화때 스크롤이 튀는 거 방지
                this.UpdateCellVisible();
            OnUpdate();
        }
        /// <summary>
        /// Scroll 여부에 따른 오브젝트 할당 관리 
        /// </summary>
        private void UpdateCellVisible()
        {
            #region Viewport rect의 위, 아래 경계
            // Viewport bounds in content coordinates: content moved up by 250 gives top -250, and
            // with a viewport 400 high, bottom -650.
            float top;
            {
                var y = nodeContents.anchoredPosition.y;
                top = -y;
            }
            float bottom;
            {
                var height = nodeViewport.rect.height;
                bottom = top - height;
            }
            #endregion

            int len = currentDatas.Count;
            for (int i = 0; i < len; ++i)
            {
                #region 범위 밖이면 할당 해제 후 다음 타일 진행
                var data = currentDatas[i];

                // A row is out when it lies wholly below or above the viewport. In the example, a
                // row spanning -102 to -202 is above top -250 and loses its cell.
                if (data.top < bottom || data.bottom > top)
                {
                    if (data.linkedCell != null)
                    {
                        IWeaponVScrollCellUi c = data.linkedCell;
                        this.ReleaseCell(c as CELL_UI);
                        data.linkedCell = null;
                    }
                    continue;
                }
                #endregion

                //선언 혹은 업데이트
                if (data.linkedCell == null)
                {
                    // Rows already bound are left unchanged; only a newly visible row claims a
                    // cell, is placed at its pos and is bound. The pool holds six cells, and
                    // Queue.Dequeue throws InvalidOperationException if more rows are visible at
                    // once.
                    var cell               = this.ClaimCell();
                    cell.rTransform.anchoredPosition = data.pos;
                    cell.UpdateContent(data);
                    data.linkedCell        = cell;
                }
            }

        }
        /// <summary>
        /// Hides the cell and enqueues it only if it is not already queued, so a cell released
        /// twice is not handed out twice.
        /// </summary>
        private void ReleaseCell(CELL_UI cell)
        {
            cell.SafeSetActive(false);

            // 중복 점검
            if (cellQueue.FindIf(c => c == cell) == null)
            {
                cellQueue.Enqueue(cell);
            }
        }
        private CELL_UI ClaimCell()
        {
            var cell = cellQueue.Dequeue();
            cell.SafeSetActive(true);
            return cell;
        }
        #endregion

        #region 선택
        /// <summary>
        /// Sets CategoryType to the weapon's type, and the change handler registered in Init loads
        /// that category's rows into currentDatas. It then finds the row whose live model holds
        /// this exact instance and scrolls to it.
        /// </summary>
        private void SetSelect(WeaponInstanceDbModel imodel)
        {
            var bmodel = imodel.BaseModelKey.GetKeyedModel<WeaponModel>();
            CategoryType.Value = bmodel.artsProxy.Value.weaponType;
            KyExtension.DWarning($"weapon type:{CategoryType.Value}, curDatas:{currentDatas?.Count}");
            HomeWeaponVScrollCellData data = currentDatas.FindIfFast(imodel, (HomeWeaponVScrollCellData d, WeaponInstanceDbModel im) =>
            {
                KyExtension.DWarning($"\td.model.i:{d.model.instanceModel.GetDbKey()}, im:{im.GetDbKey()}");
                return d.model.instanceModel == im;
            });

            SelectAndMoveToCell(data);
        }
        private void OnClickedCell(IWeaponVScrollCellUi cell)
        {
            KyExtension.DLog($"clicked: {cell.index}");
            // cell.index was copied from the row by UpdateContent, so it is the row's position in
            // currentDatas.
            var d = currentDatas![cell.index];
            // Selects without scrolling, since the clicked row is already visible.
            SelectAndMoveToCell(d, false);
        }
        private void SelectAndMoveToCell(HomeWeaponVScrollCellData d, bool move = true)
        {
            context.selectedIndex = d.index;
            if (move)
            {
                // Negating the row's y puts its top at the viewport top, e.g. pos y -102 gives
                // content y 102.
                nodeContents.SetAnchoredY(-d.pos.y);
            }
            // Redraws every bound cell after the selection change.
            currentDatas.ForEach(cd =>
            {
                cd.linkedCell?.UpdateContent(cd);
            });

        }
        #endregion

        #region ILayerableUi

        /// <summary>
        /// Both properties call GetComponent on each access rather than caching.
        /// </summary>
        public Canvas canvas => GetComponent<Canvas>();
        public CanvasGroup canvasGroup => GetComponent<CanvasGroup>();
        public event Action<LayeredUiReturnTypes, object?> RequestUiClose = null!;
        public bool IsBlocked { get; set; }

        /// <summary>
        /// Lets subclasses raise RequestUiClose; does nothing when there are no subscribers.
        /// </summary>
        protected void InvokeRequestUiClose(LayeredUiReturnTypes type, object? model) => RequestUiClose?.Invoke(type, model);

        #endregion

        GameObject ILayerableUi.gameObject => gameObject;
    }
}
