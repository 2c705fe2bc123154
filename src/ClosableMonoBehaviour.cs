/*
 * Base for closable behaviours: Close runs the subclass's DoClose once and ignores later calls
 * until Awake clears the flag; subclasses set IsInitialized themselves.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;

public abstract class ClosableMonoBehaviour : Sirenix.OdinInspector.SerializedMonoBehaviour
{
    protected bool IsDidClose 
    { 
        get; private set; 
    } = false;

    public bool IsInitialized
    {
        get; protected set;
    } = false;

    public void Close(bool animation = true)
    {
        if (! IsDidClose)
        {
            IsDidClose = true;
            DoClose();
        }
    }

    protected abstract void DoClose();

    protected virtual void Awake()
    {
        IsDidClose = false;
    }
}
