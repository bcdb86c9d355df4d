using Akavache;
using Newtonsoft.Json;
using Prism.Events;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuaraRia.Constants;
using QuaraRia.Controls;
using QuaraRia.Enums;
using QuaraRia.Events;
using QuaraRia.Extensions;
using QuaraRia.Managers;
using QuaraRia.Models;
using QuaraRia.Popups;
using Microsoft.AppCenter.Analytics;
using QuaraRia.Resources;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogCopyToDay : CustomPopupPage
    {
    }
}
