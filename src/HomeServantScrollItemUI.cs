/*
 * One entry in the servant selection scroll. SetInfo writes the name and a two-digit level, then
 * spawns a servant unit under nodeAttach that draws just above the parent canvas. A 2D trigger
 * overlap with a SelectUIHitCollider turns the highlight on or off and reports the selection to
 * the listener. A pointer click reports a click to the listener.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Timers;
using System.Collections.Concurrent;
using Timer = System.Timers.Timer;
using UnityAsync;

using TMPro;

using UnityEngine.Purchasing;



namespace Evnonex
{
////////////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////
public class HomeServantScrollItemUI : MonoBehaviour
    , ISelectUiItem<ServantLiveModel>
    , UnityEngine.EventSystems.IPointerClickHandler
{
    public UnityEngine.UI.Image imgSelectLight;
    public UnityEngine.RectTransform nodeAttach;
    public TMPro.TMP_Text tName;
    public TMPro.TMP_Text tLevel;
    /// <summary>
    /// The unit spawned for the model on show, kept so SetInfo can reuse it when the same model
    /// comes back.
    /// </summary>
    ServantUnit servant;

    public RectTransform rTransform {get; protected set;}
    public BoxCollider2D boxCollider {get; protected set;}
    public ISelectUiItemListener<ServantLiveModel> listener { get; set; }



    void Awake()
    {
        rTransform = GetComponent<RectTransform>();
        // The collider is searched for in children too, so it may sit on a child object; it is
        // what overlaps the selector's hit collider.
        boxCollider = GetComponentInChildren<BoxCollider2D>();
    }



    void OnDestroy()
    {
        servant = null;
        imgSelectLight = null;
        nodeAttach = null;
        tName = tLevel = null;
        rTransform = null;
        boxCollider = null;
        listener = null;
    }



    public void SetInfo(
        HomeHScrollSelectUiData<ServantLiveModel> data
    )
    {
        Data = data;
        var model = data.liveModel;

        tName.text = model.baseModel.nameKey;
        // "{0:00}" pads to at least two digits: level 5 shows "LV.05", level 123 shows "LV.123".
        tLevel.text = string.Format("LV.{0:00}", model.instanceModel.level);

        // Models are compared by reference, so a different instance of the same servant still
        // rebuilds the unit.
        if (servant == null || servant.LiveModel != model)
        {
            if (servant != null)
            {
                Destroy(servant.gameObject);
                servant = null;
            }

            var ins = ServantUnit.CreateWithSelectAi(model);
            ins.transform.parent = nodeAttach;
            ins.transform.Reset();
            var srt = ins.gameObject.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>();
            srt.sortingLayerID = CommonConsts.kSORTING_LAYER_ID_UI;
            // Needs an ILayerableUi ancestor with a canvas; the unit sorts one above that canvas
            // so it renders over its UI.
            srt.sortingOrder = this.GetComponentInParent<ILayerableUi>().canvas.sortingOrder + 1;
            ins.transform.SetLayerAllChildren(CommonConsts.kLAYER_UI);
            servant = ins;
        }
    }

    public HomeHScrollSelectUiData<ServantLiveModel> Data { get; protected set; }
    /// <summary>
    /// Clear drops only Data; the text and the spawned unit stay as they were.
    /// </summary>
    public void Clear()
    {
        Data = null;
    }



    public void SetActive(bool active)
    {
        this.gameObject.SetActive(active);
    }



    /// <summary>
    /// Selection is driven by physics overlap, and only colliders carrying SelectUIHitCollider
    /// count.
    /// </summary>
    void OnTriggerEnter2D(Collider2D c)
    {
        var hit = c.GetComponent<SelectUIHitCollider>();
        if (hit != null)
        {
            Do_SelectItem(true);
        }
    }



    void OnTriggerExit2D(Collider2D c)
    {
        var hit = c.GetComponent<SelectUIHitCollider>();
        if (hit != null)
        {
            Do_SelectItem(false);
        }
    }



    void Do_SelectItem(bool selected)
    {
        imgSelectLight.enabled = selected;
        // The listener must be set before any trigger contact, since it is called here without a
        // null check.
        listener.OnSelected(this);
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        listener?.OnClicked(this);
    }
}
}
