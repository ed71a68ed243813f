using Xamarin.Forms;

namespace Titan.Views
{
	public partial class PageWorkPerformance : ContentPage
	{
	}
}
