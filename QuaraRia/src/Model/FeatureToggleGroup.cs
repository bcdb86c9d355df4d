/*
 * Names and describes a group of feature toggles and whether it is visible.
 */
namespace QuaraRia.Model
{
    public class FeatureToggleGroup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsVisible { get; set; }
    }
}
