/*
 * Selectable UI item and its listener, both generic over LIVE_MODEL: an item holds
 * HomeHScrollSelectUiData set through SetInfo, and its listener receives OnSelected and OnClicked
 * with that item.
 */
using UnityEngine;

namespace Evnonex
{
public interface ISelectUiItemListener<LIVE_MODEL>
{
	void OnSelected(ISelectUiItem<LIVE_MODEL> item);
	void OnClicked(ISelectUiItem<LIVE_MODEL> item);
}

public interface ISelectUiItem<LIVE_MODEL>
{
	RectTransform rTransform { get; }
	BoxCollider2D boxCollider { get; }
	ISelectUiItemListener<LIVE_MODEL> listener { get; set; }

	void SetInfo(HomeHScrollSelectUiData<LIVE_MODEL> data);
	HomeHScrollSelectUiData<LIVE_MODEL> Data { get; }
	void Clear();
	void SetActive(bool active);
}

} // namespace Evnonex
