namespace Rewired.UI.ControlMapper {
    using UnityEngine;
    
    /// <summary>
    /// Handles a Button.
    /// </summary>
    [AddComponentMenu("")] // Do not show in component menu. It must be added by the ControlMapper correctly.
    public class ButtonInfo : UIElementInfo {
    }
}
