/*
 * Infers the taskbar's edge and its offset on the primary screen by comparing the screen's full
 * bounds with its working area.
 */
using ZalviTor.Data.Enums;
using WForms = System.Windows.Forms;

namespace ZalviTor.Utils
{
    public static class Utilities
    {
        public static TaskBarLocation GetTaskBarLocation()
        {
            // Bottom is the result whenever neither the width nor the top differs, including when
            // the working area equals the bounds.
            var location = TaskBarLocation.Bottom;

            // A narrower working area means a side taskbar, and a positive left edge places it on
            // the left, e.g. WorkingArea.Left 40 gives Left.
            if (WForms.Screen.PrimaryScreen.WorkingArea.Width != WForms.Screen.PrimaryScreen.Bounds.Width)
            {
                location = WForms.Screen.PrimaryScreen.WorkingArea.Left > 0 ? TaskBarLocation.Left : TaskBarLocation.Right;
            }
            else if (WForms.Screen.PrimaryScreen.WorkingArea.Top > 0)
            {
                location = TaskBarLocation.Top;
            }

            return location;
        }

        public static int GetTaskBarSize()
        {
            var primaryScreen = WForms.Screen.PrimaryScreen;
            // Bounds top minus working-area top is 0 unless the working area starts lower, e.g. 0
            // and 40 give -40.
            return primaryScreen.Bounds.Top - primaryScreen.WorkingArea.Top;
        }
    }
}
