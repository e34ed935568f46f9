namespace Zalvavia.eValidator.SharedLib.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Height including top and bottom margins, for stacking controls.
        /// </summary>
        public static int GetTotalHeight(this Control control)
        {
            return control.Margin.Top + control.Height + control.Margin.Bottom;
        }

        /// <summary>
        /// Only shrinks the form; a form that already fits is left where it is.
        /// </summary>
        public static void EnsureWindowHeightFitsInScreen(this Form form)
        {
            // Get the form's screen
            Screen screen = Screen.FromControl(form);

            // If the form's height exceeds the working area's height, adjust it
            if (form.Size.Height > screen.WorkingArea.Height)
            {
                // Moved to the top first so the reduced height starts at the screen's upper edge.
                form.Location = new Point(form.Location.X, 0);
                form.Height = screen.WorkingArea.Height;
            }
        }
    }
}
