using System.Collections.ObjectModel;
using MobileControls.Models.Interfaces;

namespace MobileControls.Models
{
    /// <summary>
    /// Several paragraphs, some of them links, as the body of a common dialog.
    /// </summary>
    public class MultiParagraphContent : ICommonDialogContent
    {
        /// <summary>
        /// Get-only, so paragraphs are added to this collection, whose changes notify bound views.
        /// </summary>
        public ObservableCollection<Paragraph> TextCollection { get; } = new ObservableCollection<Paragraph>();

        /// <summary>Paragraphs are only read.</summary>
        public bool Validate() => true;
    }
}
