/*
 * Base cell view for the scroll lists. Both SetData overloads do nothing, so subclasses override
 * whichever one their controller calls.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using Script.Model;
using UnityEngine.EventSystems;
using Script.Global;
namespace Script.Scene.Scroller
{
    public class BaseCellView : EnhancedScrollerCellView
    {
        public virtual void SetData(BaseCellData data)
        {

        }
        public virtual void SetData(BaseCellData data, bool calculateLayout)
        {

        }
    }
}
