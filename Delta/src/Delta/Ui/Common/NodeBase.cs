using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Ui.Common
{
    /// <summary>
    /// Base for list nodes. Subclasses override SetInfo to redraw their view and OnClickNode to
    /// handle a click.
    /// </summary>
    public class NodeBase : MenuBase
    {
        /// <summary>All change of View. Call this function</summary>
        public virtual void SetInfo()
        {

        }
        public virtual void OnClickNode()
        {

        }
    }
}
