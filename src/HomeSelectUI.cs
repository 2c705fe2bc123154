/*
 * Shows a horizontally scrolling list of entries while keeping only a small pool of item views
 * alive. Start waits for the local database, the asset manager and any parent initializer. Init
 * then has the subclass fill datas, computes every entry's position and bounds, and sizes the
 * contents. Every frame and on each scroll change, an entry whose bounds enter the viewport
 * borrows a pooled item, and an entry that leaves returns it. Items call back through the listener
 * interface: OnSelected updates the counter text and raises DidItemSelected, while ScrollMoveTo
 * eases the scrollbar to an entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityAsync;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Evnonex
{
    /// <summary>
    /// One list entry. linkedItem is non-null only while a pooled view is bound to it, and the
    /// position and bounds are in the contents' anchored coordinates.
    /// </summary>
    public class HomeHScrollSelectUiData<LIVE_MODEL>
    {
        public int index;
        public LIVE_MODEL liveModel;
        public bool isUnlocked;

        // for position 
        public Vector2 itemPos;
        public float itemBoundLeft;
        public float itemBoundRight;

        public ISelectUiItem<LIVE_MODEL> linkedItem;
    }

    public abstract class HomeSelectUI<LIVE_MODEL, ITEM_UI> : ClosableMonoBehaviour,
        ISelectUiItemListener<LIVE_MODEL>
    where LIVE_MODEL : class
    where ITEM_UI : Component, ISelectUiItem<LIVE_MODEL>
    {
        public RectTransform nodeViewport;
        public RectTransform nodeContents;
        public TMP_Text tScrollInfo;

        float viewportWidth;
        ScrollRect scroll;
        ILayerableUi parentLayerableUi;

        /// <summary>
        /// RefreshSelectedItem looks an entry up by its stored index, so each entry's index should
        /// equal its list position.
        /// </summary>
        protected List<HomeHScrollSelectUiData<LIVE_MODEL>> datas;

        #region Item Predefines
        /// <summary>
        /// The pool starts with the template item plus five clones, and ClaimItem adds more on
        /// demand.
        /// </summary>
        const int kITEM_QUEUE_NUM = 6;
        const float kITEM_GAP = 10.0f;

        ITEM_UI itemSrc;
        float itemSX;
        float itemY;
        float itemWidth;
        float widthStep;

        readonly Queue<ITEM_UI> itemsQueue = new Queue<ITEM_UI>(kITEM_QUEUE_NUM);

        #endregion

        protected override void Awake()
        {
            base.Awake();

            scroll = nodeViewport.GetComponent<ScrollRect>();
            // The viewport width is read once here, and layout and clipping use this cached value.
            viewportWidth = nodeViewport.rect.width;

            if (nodeContents == null)
            {
                nodeContents = transform.GetChild("contents") as RectTransform;
            }
        }

        private void Handle_ScrollChanged(Vector2 scr)
        {
            UpdateItemVisible();
        }

        protected override void DoClose()
        {
            datas = null;
            nodeContents = null;
            scroll = null;
            tScrollInfo = null;
            parentLayerableUi = null;
            DidItemSelected = null;
            handleScroll.Invalidate();
        }

        async void Start()
        {
            // Await.Until keeps checking until the database has data and the asset manager is
            // initialized with no jobs running.
            await Await.Until(() =>
            LocalDB.Shared.CountAllData() > 0 
            && AssetManager.Shared.IsInitialized
            && AssetManager.Shared.CountWorkingJob == 0
            );

            var pre_init = GetComponentInParent<IInitializable>();
            if (pre_init != null)
            {
                await Await.Until(() => pre_init.IsInitialized);
            }

            Init();
        }

        private void OnDisable()
        {
            // Disabling clears IsInitialized, which stops Update from touching items until
            // enabled again.
            IsInitialized = false;
        }

        private void OnEnable()
        {
            // Start runs Init only once, so enabling again restores the flag once Init has built
            // the data.
            IsInitialized = datas != null;
        }

        private void Init()
        {
            if (IsInitialized)
            {
                return;
            }

            parentLayerableUi = GetComponentInParent<ILayerableUi>();
            
            HomeUI.Shared.UiManager.UiStackChanged += Hanlde_UiStackChanged;

            // InitSourceDatas must run first because BuildItems ends in BuildDataBound, which
            // reads datas.
            InitSourceDatas();
            BuildItems();

            scroll.onValueChanged.AddListener(Handle_ScrollChanged);

            // Modify hit area
            var hit = GetComponentInChildren<SelectUIHitCollider>();
            hit.GetComponent<Rigidbody2D>().simulated = true;
            // Set last so Update does nothing until the layout is complete.
            IsInitialized = true;
        }

        private void Hanlde_UiStackChanged(int count)
        {
        }

        protected abstract void InitSourceDatas();

        /// <summary>
        /// Returns every bound view to the pool and drops the models, then rebuilds the entries and
        /// their bounds; views are bound again on the next Update.
        /// </summary>
        public void RefreshDatas()
        {
            foreach (HomeHScrollSelectUiData<LIVE_MODEL> d in datas)
            {
                d.liveModel = null;
                ReleaseItem(d);
            }

            // The rebuilt entries are selected anew as their items come under the hit collider.
            selectedIndex = -1;
            InitSourceDatas();
            BuildDataBound();
        }

        private void BuildItems()
        {
            // The first ITEM_UI under contents is the template, and its y position and collider
            // width define the layout of every entry.
            itemSrc = nodeContents.GetComponentInChildren<ITEM_UI>();
            itemY = itemSrc.rTransform.anchoredPosition.y;
            itemWidth = itemSrc.boxCollider.size.x;

            // Entry 0 is centered at half the viewport width. With a 1000-wide viewport and
            // 200-wide items plus the 10 gap, entries sit at 500, 710, 920 and so on.
            itemSX = viewportWidth * 0.5f;
            widthStep = itemWidth + kITEM_GAP;

            itemsQueue.Enqueue(itemSrc);
            itemSrc.rTransform.SetAnchoredX(itemSX);
            itemSrc.listener = this;
            
            for (var i = 1; i < kITEM_QUEUE_NUM; i++)
            {
                var item = Instantiate(itemSrc, nodeContents);
                item.rTransform.anchoredPosition = new Vector2(itemSX + widthStep * i , itemY - 700);
                item.listener = this;
                item.SafeSetActive(false);

                itemsQueue.Enqueue(item);
            }

            // The template is pooled and hidden like the clones, so every view stays inactive
            // until UpdateItemVisible binds it.
            itemSrc.SafeSetActive(false);

            BuildDataBound();
        }

        private void BuildDataBound()
        {
            var count = datas.Count;
            for (var i = 0; i < count; i++)
            {
                var d = datas[i];
                d.itemPos = new Vector2(itemSX + widthStep * i, itemY);
                d.itemBoundLeft = d.itemPos.x - itemWidth * 0.5f;
                d.itemBoundRight = d.itemPos.x + itemWidth * 0.5f;
            }

            // Contents width is the viewport plus one step for each extra entry: 5 entries with
            // the numbers above give 1000 + 4 * 210 = 1840.
            var fullContentsWidth = viewportWidth + itemWidth * (count - 1) + kITEM_GAP * (count - 1);
            nodeContents.SetSizeDeltaWidth(fullContentsWidth);
        }

        private void Update()
        {
            if (IsInitialized == false)
            {
                return;
            }

            UpdateItemVisible();
        }

        protected virtual void OnDidExitItem(HomeHScrollSelectUiData<LIVE_MODEL> data)
        {
        }
        protected virtual void OnDidEnterItem(HomeHScrollSelectUiData<LIVE_MODEL> data)
        {
        }
        public abstract void OnClicked(ISelectUiItem<LIVE_MODEL> item);

        public event Action<LIVE_MODEL, bool> DidItemSelected;

        /// <summary>
        /// Moves each entry's bounds into viewport space by adding the contents offset plus half
        /// the viewport, then clips against 0 to viewportWidth. With contents at x = 0 and a
        /// 1000-wide viewport, tx is 500. An entry spanning 820 to 1020 then lands at 1320 and is
        /// released, while one spanning 400 to 600 stays bound.
        /// </summary>
        private void UpdateItemVisible()
        {
            var left = 0;
            var right = viewportWidth;
            var tx = nodeContents.anchoredPosition.x - left + viewportWidth * 0.5f;
            int i;
            var count = datas.Count;
            for (i = 0; i < count; ++i)
            {
                var data = datas[i];

                if (data.itemBoundLeft + tx > right ||
                    data.itemBoundRight + tx < left)
                {
                    // clip
                    if (data.linkedItem != null)
                    {
                        // clipping target
                        OnDidExitItem(data);
                        // OnDidExitItem runs before the release, so the subclass still sees the
                        // bound item.
                        ReleaseItem(data);
                    }
                }
                else
                {
                    if (data.linkedItem == null)
                    {
                        // bind
                        var item = ClaimItem();
                        item.SafeSetActive(true);
                        item.rTransform.anchoredPosition = data.itemPos;
                        item.listener = this;
                        item.SetInfo(data);

                        data.linkedItem = item;
                        // The hook runs after linking, so the subclass sees the entry with its
                        // view placed and filled.
                        OnDidEnterItem(data);
                    }
                }
            }
        }

        /// <summary>
        /// Reuses a free pooled view, or clones the template when the pool is empty, so the pool
        /// grows whenever more entries are visible than views exist.
        /// </summary>
        private ITEM_UI ClaimItem()
        {
            if (itemsQueue.Count > 0)
            {
                return itemsQueue.Dequeue();
            }
            
            var cl = GameObject.Instantiate(itemSrc);
            return cl;
        }

        /// <summary>
        /// Clears and hides the view, returns it to the pool and unlinks the entry; an entry with
        /// no view is left untouched.
        /// </summary>
        private void ReleaseItem(HomeHScrollSelectUiData<LIVE_MODEL> data)
        {
            var slot = data.linkedItem;
            if (slot != null)
            {
                slot.Clear();
                slot.SetActive(false);
                itemsQueue.Enqueue(slot as ITEM_UI);

                data.linkedItem = null;
            }
        }

        #region Move Timeline to a point

        public HomeHScrollSelectUiData<LIVE_MODEL> CurrentSelectedData
        {
            get; protected set;
        } = null;

        /// <summary>
        /// Does nothing if the entry is already the current selection; otherwise starts an eased
        /// scroll tracked by handleScroll.
        /// </summary>
        async public void ScrollMoveTo(HomeHScrollSelectUiData<LIVE_MODEL> data)
        {
            if (CurrentSelectedData == data)
            {
                return;
            }

            // The normalized scrollbar target is index / (count - 1); index 3 of 7 gives 0.5. A
            // single item sits at 0.
            var tx = datas.Count > 1 ? (float)data.index / (float)(datas.Count - 1) : 0f;
            
            CO_ScrollMove(tx).StartSchedulerUpdate(ref handleScroll);

            await Await.Until(IsScrollRunning);
        }

        int selectedIndex = -1;
        /// <summary>
        /// An index past the end is clamped to the last entry; an empty list does nothing.
        /// </summary>
        internal void ScrollMoveTo(int index)
        {
            if (datas.Count == 0) { return; }

            if (index >= datas.Count)
            {
                index = datas.Count - 1;
            }

            this.ScrollMoveTo(this.datas[index]);
        }
        
        /// <summary>
        /// Eases the scrollbar from its current value to tx over 0.3 seconds with smoothstep, one
        /// step per frame. Each change fires onValueChanged and so updates item visibility, and the
        /// handle is invalidated at the end so IsScrollRunning reports false.
        /// </summary>
        IEnumerator CO_ScrollMove(float tx)
        {
            var scr = scroll.horizontalScrollbar;
            InterpolationFloat ip = new InterpolationFloat();
            ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.Smoothstep);
            ip.begin = scr.value;
            ip.end = tx;
            ip.Reset(0.3f);

            while (! ip.IsFinished)
            {
                ip.UpdateTime(Time.deltaTime);
                scr.value = ip.value;
                yield return null;
            }
            handleScroll.Invalidate();
        }

        #endregion

        /// <summary>
        /// The counter is 1-based, so index 2 of 7 shows 3/7. The event fires only when the index
        /// changes, so repeated calls for the same item only refresh the text.
        /// </summary>
        public void OnSelected(ISelectUiItem<LIVE_MODEL> item)
        {
            tScrollInfo.text = string.Format("{0}/{1}", item.Data.index + 1, datas.Count);

            if (selectedIndex != item.Data.index)
            {
                var sd = CurrentSelectedData = item.Data;
                selectedIndex = sd.index;
                DidItemSelected?.Invoke(sd.liveModel, sd.isUnlocked);
            }
        }

        public void RefreshSelectedItem()
        {
            // Needs a selection: selectedIndex is -1 after RefreshDatas until an item is selected
            // again. The view is refreshed only while it is bound.
            var dat = datas[selectedIndex];
            dat.linkedItem?.SetInfo(dat);
        }

        private Scheduler.UpdateHandle handleScroll;
        private bool IsScrollRunning()
        {
            return handleScroll.IsValid;
        }
    }
}
