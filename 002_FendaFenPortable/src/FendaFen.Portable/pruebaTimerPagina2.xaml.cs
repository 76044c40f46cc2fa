/*
 * Shows a page whose XAML bindings read from a shared Timer instance fetched when the page is
 * constructed.
 */
namespace FendaFen.Portable
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class pruebaTimerPagina2 : global::Xamarin.Forms.ContentPage
    {
        
        public pruebaTimerPagina2()
        {
            this.InitializeComponent();
            initTimer();
        }

        private void initTimer()
        {
            FendaFen.Portable.Auxiliares.Timer timer = Auxiliares.Timer.GetInstance(0);
            // This is set after InitializeComponent, so the page's bindings resolve against the
            // timer object.
            base.BindingContext = timer;

        }
    }
}
