/*
 * Defines a Xamarin.Forms list cell whose layout is compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WooTalk.Views.Cells {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class OutgoingViewCell : ViewCell {
		public OutgoingViewCell () {
			InitializeComponent ();
		}
	}
}
