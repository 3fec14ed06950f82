/*
 * Marks an element as a HUD part or a window, with fixed values.
 */
namespace DraggableUI
{
    public enum ElementKind
    {
        Hud = 0,
        Window = 1,
    }
}
