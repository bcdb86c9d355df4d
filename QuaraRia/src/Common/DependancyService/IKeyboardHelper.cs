namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's on-screen keyboard.
    /// </summary>
    public interface IKeyboardHelper
    {
        /// <summary>
        /// Takes no field and acts on the keyboard as a whole.
        /// </summary>
        void HideKeyboard();
    }
}
