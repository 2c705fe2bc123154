/*
 * Vertical scroll cell with an index, a RectTransform and an active toggle; its content comes from
 * SetContext and UpdateContent.
 */
using UnityEngine;

namespace Evnonex
{

public interface IWeaponVScrollCellUi
{
	int index { get; set; }
	RectTransform rTransform { get; }
	void SetActive(bool active);
	void SetContext(HomeWeaponVScrollContext context);
	void UpdateContent(HomeWeaponVScrollCellData data);
}

} // namespace Evnonex
