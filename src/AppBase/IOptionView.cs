namespace AppBase
{
    /// <summary>
    /// A page of an OptionsForm.
    /// </summary>
    public interface IOptionView
    {
        /// <summary>
        /// Writes the page's values to the settings; called when the dialog is closed with OK.
        /// </summary>
        void apply();

        /// <summary>
        /// Called after all settings were reset to their defaults.
        /// </summary>
        void reset();
    }
}
