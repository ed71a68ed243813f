using Xamarin.Forms;

namespace Titan.Views
{
    public partial class PageSettings : ContentPage
    {
    }
}
