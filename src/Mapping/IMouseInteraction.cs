using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    //
    // This interface is used to enable MapItems to be dragged around (for instance
    // waypoint or airspace symbols).
    //
    internal interface IMouseInteraction
    {
        // If MouseDown returns true, the event is considered consumed, otherwise it might affect the map
        bool MouseDown(object o, EarthPosition position, MouseButtons button, out bool canDrag);
        /// <summary>
        /// Drag calls after DragStarted carry only a position, so the implementer keeps track of
        /// the item being dragged.
        /// </summary>
        void DoubleClick(object o);
        void DragStarted(object o, EarthPosition position);
        void DragMove(EarthPosition position);
        /// <summary>
        /// Called with cancelled set to true when the drag ends without being applied.
        /// </summary>
        void DragStopped(EarthPosition position, bool cancelled);
        MapControl MapControl { get; set; }
    }
}
