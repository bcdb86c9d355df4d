/*
 * A predefined zone with an id, a sort order and a name. DirectZone.ZoneName returns this Name
 * whenever a zone has a PredefinedZone.
 */
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class PredefinedZone : ValidatableBase
    {
        private string _name;

        public int Id { get; set; }
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public int Order { get; set; }
    }
}
