namespace QuaraRia.Views
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views\\AddEditApplianceBLE.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AddEditApplianceBLE:Xamarin.Forms.ContentPage
    {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.StackLayout mainLayout;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Grid grdHeader;

        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AddEditApplianceBLE));
            mainLayout = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "mainLayout");
            grdHeader = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Grid>(this, "grdHeader");
        }
    }
}
