/*
 * One row of the servant skill list: it holds its rect and a text field, and UpdateInfo writes the
 * given description into that field.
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
using Sirenix.OdinInspector;

namespace Evnonex
{
////////////////////////////////////////////////////////////////////////////////
/////////////////////////////////////////////////////////////////
public class HomeServantSkillItemUI : SerializedMonoBehaviour
{
    public RectTransform rTransform;
    public TMP_Text tDesc;



    void Awake()
    {
    }



    void OnDestroy()
    {
        rTransform = null;
        tDesc = null;
    }



    public void UpdateInfo(string desc)
    {
        // Interpolation turns a null desc into empty text instead of throwing.
        tDesc.text = $"{desc}";
    }
}
}
