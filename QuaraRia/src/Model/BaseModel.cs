/*
 * Base class for models that tell bindings about property changes. OnPropertyChanged raises
 * PropertyChanged, and if a handler throws, it logs the exception instead of rethrowing it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuaraRia.Model
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            try
            {
                // If one handler throws, the handlers after it in the invocation list are not
                // called for this change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(OnPropertyChanged), typeof(BaseModel).ToString(), "");
            }
        }
    }
}
