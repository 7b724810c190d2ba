/*
 * A list cell whose XAML layout is compiled at build time and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WooTalk.Views.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IncomingViewCell : ViewCell
	{
		public IncomingViewCell ()
		{
			InitializeComponent ();
		}
	}
}
