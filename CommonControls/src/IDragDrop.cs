/*
 * Lets a control start a drag-and-drop with given data and allowed effects.
 */
using System.Windows.Forms;

namespace CommonControls
{
    public interface IDragDrop
    {
        void DoMyDragDrop(object data, DragDropEffects allowedEffects);
    }
}
