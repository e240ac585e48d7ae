/*
 * Names the screen edge where the taskbar sits, as reported by Utilities.GetTaskBarLocation.
 */
namespace ZalviTor.Data.Enums
{
    public enum TaskBarLocation
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
