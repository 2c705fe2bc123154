/*
 * Holds either a SortingGroup or, when the transform has none, its Renderer, so that callers can
 * read and write a single sorting order through whichever component was found.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace Evnonex {
  public struct SortingOrderHelper
  {
    public SortingGroup group;
    public Renderer renderer;

    public void Grab(Transform t)
    {
      this.Invalidate();

      if(t == null) {
        return;
      }

      this.group = t.GetComponent<SortingGroup>();
      if(group == null) {
        renderer = t.GetComponent<Renderer>();
      }
    }

    public void Invalidate()
    {
      this.group = null;
      this.renderer = null;
    }

    public bool IsValid
    {
      get { return group != null || renderer != null; }
    }

    public int SortingOrder
    {
      get
      {
        // With neither component grabbed, this reads through a null renderer, so callers check
        // IsValid first.
        return group != null ? group.sortingOrder : renderer.sortingOrder;
      }
      set
      {
        if(group != null) {
          group.sortingOrder = value;
        } else {
          renderer.sortingOrder = value;
        }
      }
    }

  }
}
