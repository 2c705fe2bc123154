/*
 * Draws an IMGUI drop-down list: a button showing the current item that, when clicked, opens a
 * scrollable single-column selection grid beneath it. Show must be called on every OnGUI pass; it
 * reads the current event, draws the button and, while open, the list, and returns the selected
 * index. The open state lives per instance, but the two static fields are shared by all instances,
 * so opening one combo box makes another one close on a later Show call. IsChanged is recomputed
 * on each Show call.
 */
using UnityEngine;

public class ComboBox
{
    public Rect Rect
    {
        get { return this.rect; }
        set { this.rect = value; }
    }

    public GUIContent[] ListContent
    {
        get { return listContent; }
        // Assigning a list moves the index back to 0, and when the list is non-null the button
        // also shows its first entry.
        set
        {
            listContent = value;

            if (listContent != null)
            {
                buttonContent = listContent[0];
            }
            selectedItemIndex = 0;
        }
    }

    public GUIContent SelectedItem
    {
        get { return listContent[SelectedItemIndex]; }
    }

    public string SelectedText
    {
        get { return SelectedItem.text; }
    }

    /// <summary>
    /// Builds a white-text style with 3-pixel padding on all sides, using a fresh 2x2 texture as
    /// the hover and on-hover background.
    /// </summary>
    public static GUIStyle GetDefaultStyle()
    {
        GUIStyle ret = new GUIStyle();
        GUIStyleState gui;

        ret.normal.textColor = Color.white;

        Texture2D tt = new Texture2D(2, 2);
        gui = ret.onHover;
        gui.background = tt;
        gui = ret.hover;
        gui.background = tt;
        ret.padding.left = ret.padding.right = ret.padding.top = ret.padding.bottom = 3;

        return ret;
    }

    /// <summary>
    /// Shared by every instance: once set, the next Show call on any instance clears it and closes
    /// that instance's list.
    /// </summary>
    private static bool forceToUnShow = false;

    /// <summary>
    /// Control ID of the combo box that last claimed the open list; -1 until any button is clicked.
    /// </summary>
    private static int useControlID = -1;
    private bool isClickedComboButton = false;
    private int selectedItemIndex = 0;

    private Rect rect;
    private GUIContent buttonContent;
    private GUIContent[] listContent;
    private string buttonStyle;
    private string boxStyle;
    private GUIStyle listStyle;

    private bool isChanged = false;
    private Vector2 scrollPos = Vector2.zero;

    public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, GUIStyle listStyle)
    {
        this.rect = rect;
        this.buttonContent = buttonContent;
        this.listContent = listContent;
        this.buttonStyle = "button";
        this.boxStyle = "box";
        this.listStyle = listStyle;
    }

    public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, string buttonStyle, string boxStyle, GUIStyle listStyle)
    {
        this.rect = rect;
        this.buttonContent = buttonContent;
        this.listContent = listContent;
        this.buttonStyle = buttonStyle;
        this.boxStyle = boxStyle;
        this.listStyle = listStyle;
    }

    /// <summary>
    /// Setting the list through the property puts its first entry on the button, or leaves the
    /// button content unset when the list is null.
    /// </summary>
    public ComboBox(Rect rect, GUIContent[] list_content)
    {
        this.rect = rect;
        this.ListContent = list_content;
        this.buttonStyle = "button";
        this.boxStyle = "box";
        this.listStyle = GetDefaultStyle();
    }

    public ComboBox(Rect rect)
        : this(rect, (GUIContent[])null)
    { }

    public bool IsChanged { get { return isChanged; } protected set { isChanged = value; } }

    public int Show()
    {
        // With no list, nothing is drawn and -1 is returned, as happens with the single-argument
        // constructor.
        if (ListContent == null)
            return -1;

        isChanged = false;
        int prevSelectedItemIndex = SelectedItemIndex;

        if (forceToUnShow)
        {
            forceToUnShow = false;
            isClickedComboButton = false;
        }

        bool done = false;
        int controlID = GUIUtility.GetControlID(FocusType.Passive);
        // A mouse-up while the list is open marks it for closing, but only after the list is drawn
        // below, so a click on an item still reaches the selection grid.
        switch (Event.current.GetTypeForControl(controlID))
        {
            case EventType.MouseUp:
                {
                    if (isClickedComboButton)
                    {
                        done = true;
                    }
                }
                break;
        }

        if (GUI.Button(rect, buttonContent, buttonStyle))
        {
            if (useControlID == -1)
            {
                useControlID = controlID;
                isClickedComboButton = false;
            }

            // A click on a different combo box than the one that last claimed the list takes
            // ownership and raises the shared close flag.
            if (useControlID != controlID)
            {
                forceToUnShow = true;
                useControlID = controlID;
            }
            isClickedComboButton = true;
        }

        if (isClickedComboButton)
        {
            // The list starts one item height below the button's top and is one item height per
            // entry tall, all measured from the first entry.
            Rect listRect = new Rect(rect.x, rect.y + listStyle.CalcHeight(listContent[0], 1.0f),
                              rect.width, listStyle.CalcHeight(listContent[0], 1.0f) * listContent.Length);

            Rect scrollRect = listRect; 
			scrollRect.height = 300;  
			// When the 300-pixel scroll area would pass the screen bottom, both rects have yMin
			// moved up by their height plus one item while yMax stays, so each grows upward.
			if(Screen.height < scrollRect.yMax)
			{
				scrollRect.yMin -= (scrollRect.height + listStyle.CalcHeight(listContent[0], 1.0f));
				listRect.yMin -= (listRect.height + listStyle.CalcHeight(listContent[0], 1.0f)); 
			}
		
			// The list rect is the scroll content, so lists taller than 300 pixels scroll.
			scrollPos = GUI.BeginScrollView(scrollRect, scrollPos, listRect);
			GUI.Box(listRect, string.Empty, boxStyle);
			int newSelectedItemIndex = GUI.SelectionGrid(listRect, selectedItemIndex, listContent, 1, listStyle);
			if (newSelectedItemIndex != selectedItemIndex)
			{
				selectedItemIndex = newSelectedItemIndex;
				buttonContent = listContent[selectedItemIndex];
			}
			GUI.EndScrollView();
        }

        if (done)
        {
            isClickedComboButton = false;
        }

        // Compares against the index saved at the start of this call, so IsChanged is true for
        // just the pass in which a new item was picked.
        IsChanged = prevSelectedItemIndex != SelectedItemIndex;
        return selectedItemIndex;
    }

    /// <summary>
    /// The setter only stores the index; the button content is not updated from it.
    /// </summary>
    public int SelectedItemIndex
    {
        get { return selectedItemIndex; }
        set { selectedItemIndex = value; }
    }
}
