/*
 * Lets a ListView run a bound command when a row is tapped, passing the tapped row's item as the
 * parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.Common.Behaviors
{
    /// <summary>
    /// Attached Command of a ListView: a tapped row executes it with the row's item.
    /// </summary>
    public static class ItemTappedAttached
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(ItemTappedAttached),
            propertyChanged: OnCommandChanged);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        private static void OnCommandChanged(BindableObject view, object oldValue, object newValue)
        {
            // On anything but a ListView the value is stored but does nothing.
            if (view is ListView listView)
            {
                // Unsubscribing first keeps a replaced command from wiring the handler twice; a
                // null command leaves it unsubscribed.
                listView.ItemTapped -= OnItemTapped;
                if (newValue != null)
                {
                    listView.ItemTapped += OnItemTapped;
                }
            }
        }

        private static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Read at tap time, so the current command is used.
            var command = GetCommand((ListView)sender);
            if (command != null && command.CanExecute(e.Item))
            {
                command.Execute(e.Item);
            }
        }
    }
}
