using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace MobileControls.Common.Validation
{
    /// <summary>
    /// Base of the app's models: change notification, and validation of a property by the
    /// DataAnnotations attributes it carries, with the messages kept in <see cref="Errors"/>.
    /// </summary>
    public abstract class ValidatableBase : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>The validation messages per property; <c>Errors[name]</c> is the first one.</summary>
        [JsonIgnore]
        public ValidationErrors Errors { get; } = new ValidationErrors();

        /// <summary>Whether a validated property has failed.</summary>
        public bool HasErrors => Errors.Errors.Count > 0;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>Sets the field and raises PropertyChanged when the value changes.</summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value raises nothing, so a binding that writes back the same value does not
            // loop.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Raises PropertyChanged for the property.</summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Validates the property by its attributes, records its messages and says whether it is valid.</summary>
        public bool ValidateProperty(string propertyName)
        {
            var results = new List<ValidationResult>();
            // propertyName must name a public property of the runtime type. Otherwise GetProperty
            // returns null and this line throws.
            var value = GetType().GetProperty(propertyName).GetValue(this);
            // Only the attributes of this one property are checked; other properties and rules on
            // the class are not.
            Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results);
            // The messages are stored before HasErrors is raised, so a binding reads the new
            // state.
            Errors.Set(propertyName, results.Select(r => r.ErrorMessage).ToList());
            RaisePropertyChanged(nameof(HasErrors));
            return results.Count == 0;
        }

        #endregion
    }

    /// <summary>
    /// The validation messages of a model, by property name.
    /// </summary>
    public class ValidationErrors : INotifyPropertyChanged
    {
        /// <summary>The messages per property name.</summary>
        public Dictionary<string, List<string>> Errors { get; } = new Dictionary<string, List<string>>();

        /// <summary>The first message of the property, or null when it is valid.</summary>
        public string this[string propertyName] => Errors.TryGetValue(propertyName, out var messages) ? messages.FirstOrDefault() : null;

        public event PropertyChangedEventHandler PropertyChanged;

        internal void Set(string propertyName, List<string> messages)
        {
            // An empty list is removed instead of stored, so HasErrors counts only the properties
            // that fail.
            if (messages.Count > 0)
            {
                Errors[propertyName] = messages;
            }
            else
            {
                Errors.Remove(propertyName);
            }

            // "Item[]" tells bindings on the indexer, such as Errors[Name], to read their value
            // again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
