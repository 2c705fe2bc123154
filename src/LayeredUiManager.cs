/*
 * Keeps layered UI canvases on a stack. A push blocks the current top, renders the new canvas
 * through the UI camera five sorting steps above the one below, and subscribes to its close
 * request. A close pops the top layer, destroys it, sends a UiReturn to the listener given at push
 * time, and unblocks the new top. UiStackChanged reports the new count after each push and close.
 * DoClose destroys every remaining layer and nulls the stack, so the manager can't be used
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Evnonex
{
    public class LayeredUiManager : ClosableBase
    {
        /// <summary>
        /// Pairs a layer with the optional listener that is told when that layer closes.
        /// </summary>
        private struct LayerUiData
        {
            public ILayerableUi ui;
            public IUiReturnListener returnListener;
        }

        /// <summary>
        /// Sorting order is 20 plus this step times the depth: 20, then 25, then 30.
        /// </summary>
        private const int kUI_ORDER_STEP = 5;
        private Stack<LayerUiData> uiDataStack = new Stack<LayerUiData>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action<int> _evtOnUiStackChanged;
        public event Action<int> UiStackChanged
        {
            add { _evtOnUiStackChanged += value; }
            remove { _evtOnUiStackChanged -= value; }
        }

        public LayeredUiManager( Camera ui_camera )
        {
            this.UiCamera = ui_camera;
        }

        protected override void DoClose()
        {
            if ( this.uiDataStack != null )
            {
                while ( this.uiDataStack.Count > 0 )
                {
                    LayerUiData data = this.uiDataStack.Pop();
                    try
                    {
                        // Exceptions are swallowed, so the remaining layers still get destroyed.
                        data.ui.gameObject.SafeDestroy();
                    } catch ( System.Exception ) { };
                }
            }
            this.uiDataStack = null;

            this.UiCamera = null;
            this._evtOnUiStackChanged = null;
        }

        public Camera UiCamera { get; protected set; }

        public int Count { get { return this.uiDataStack.Count; } }
        public ILayerableUi PeekTopUi { get { return this.uiDataStack.Count > 0 ? this.uiDataStack.Peek().ui : null; } }


        public void PushUi( ILayerableUi ui, IUiReturnListener listener = null )
        {
            if ( this.uiDataStack.Count > 0 )
            {
                var data = this.uiDataStack.Peek();
                data.ui.canvasGroup.interactable = false;
                data.ui.IsBlocked = true;
            }

            // Removing before adding keeps a UI that is pushed again from being subscribed twice.
            ui.RequestUiClose -= this.HandleRequestUiClose;
            ui.RequestUiClose += this.HandleRequestUiClose;

            ui.gameObject.SetActive( true );
            ui.canvas.renderMode = RenderMode.ScreenSpaceCamera;
            ui.canvas.worldCamera = this.UiCamera;
            // Read before the push, so Count is the number of layers below this one.
            ui.canvas.sortingOrder = 20 + kUI_ORDER_STEP * this.uiDataStack.Count;
            ui.canvas.pixelPerfect = true;
            ui.canvasGroup.interactable = true;
            ui.IsBlocked = false;

            var newData = new LayerUiData
            {
                ui = ui,
                returnListener = listener, 
            };
            this.uiDataStack.Push( newData );
            if (this._evtOnUiStackChanged != null)
            this._evtOnUiStackChanged.Invoke( this.Count );
        }

        /// <summary>
        /// Any pushed UI's request closes the top of the stack, whichever UI raised it.
        /// </summary>
        private void HandleRequestUiClose( LayeredUiReturnTypes type, object return_value )
        {
            this.CloseUi( type, return_value );
        }

        public void CloseUi( LayeredUiReturnTypes type, object return_value )
        {
            var rtn = new UiReturn
            {
                type = type,
                value = return_value,
            };
            // Stack.Pop throws InvalidOperationException when the stack is empty.
            var data = this.uiDataStack.Pop();

            data.ui.gameObject.SafeDestroy();

            // The listener runs after the layer is destroyed but before the layer below is
            // re-enabled.
            if ( data.returnListener != null )
                data.returnListener.OnChildUiReturn( rtn );

            if ( this.uiDataStack.Count > 0 )
            {
                var next_data = uiDataStack.Peek();
                next_data.ui.canvasGroup.interactable = true;
                next_data.ui.IsBlocked = false;
            }
            if (this._evtOnUiStackChanged != null)
            this._evtOnUiStackChanged.Invoke( this.Count );
        }

        public void CancelUi()
        {
            this.CloseUi(LayeredUiReturnTypes.CANCEL, null);
        }

        public struct UiReturn
        {
            public LayeredUiReturnTypes type;
            public object value;
        }
    };

};
