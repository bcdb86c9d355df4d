/*
 * Pairs an integer temperature value with the text shown for it in a carousel.
 */
namespace QuaraRia.Model
{
    public class TemperatureCarouselItem
    {
        public string DisplayText { get; set; }
        public int Value { get; set; }
    }
}
