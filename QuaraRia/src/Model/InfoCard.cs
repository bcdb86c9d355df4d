/*
 * Holds the image, title, text and link for an information card; the link is shown only when
 * CardLinkAddress is non-empty.
 */
namespace QuaraRia.Model
{
    public class InfoCard
    {
        public string ImageSource { get; set; }
        public string CardTitle { get; set; }
        public string CardText { get; set; }
        public string CardLinkText { get; set; }
        public string CardLinkAddress { get; set; }

        public bool CardLinkVisible { get => !string.IsNullOrEmpty(CardLinkAddress); }
    }
}
