/*
 * Code-behind for the SS list page: it passes a tapped row, as a JrSx, to the view model's
 * JrSxSelectedCommand when allowed, and hides the context menu when a menu item is clicked.
 */
using GARRILIX.Models;
using GARRILIX.ViewModels;
using Xamarin.Forms;

namespace GARRILIX.Views
{
    public partial class SSListPage : ContentPage
    {
        public SSListPage()
        {
            InitializeComponent();
        }

        SSListPageViewModel ViewModel => (SSListPageViewModel)BindingContext;

        void OnJrSxTapped(object sender, ItemTappedEventArgs e)
        {
            if (ViewModel.JrSxSelectedCommand.CanExecute(e.Item as JrSx))
                ViewModel.JrSxSelectedCommand.Execute(e.Item as JrSx);
        }

        void OnMenuItemClicked(object sender, System.EventArgs e)
        {
            ViewModel.ShowContextMenu = false;
        }
    }
}
