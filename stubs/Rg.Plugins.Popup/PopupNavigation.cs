// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Contracts, .Services, .Extensions): the application's popup
// stack. A pushed popup joins the element tree under the Application (resources and binding context as for any
// page) and appears; a removed one disappears and leaves the tree.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        /// <summary>
        /// The popup stack, top last.
        /// </summary>
        private sealed class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                _stack.Add(page);
                page.Parent = Application.Current;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true) => _stack.Count == 0 ? Task.CompletedTask : RemovePageAsync(_stack[_stack.Count - 1], animate);

            public async Task PopAllAsync(bool animate = true)
            {
                while (_stack.Count > 0)
                {
                    await PopAsync(animate);
                }
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (_stack.Remove(page))
                {
                    page.SendDisappearing();
                    page.Parent = null;
                }
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// The app imports this namespace without calling anything in it; a namespace exists only with a type in it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
