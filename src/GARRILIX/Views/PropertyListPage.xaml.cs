/*
 * Code-behind for the property list page: a tapped row is passed, as a ContractSite, to the view
 * model's ContractSiteSelectedCommand when that command allows it.
 */
using GARRILIX.Models;
using GARRILIX.ViewModels;
using Xamarin.Forms;

namespace GARRILIX.Views
{
    public partial class PropertyListPage : ContentPage
    {
        public PropertyListPage()
        {
            InitializeComponent();
        }

        void OnContractSiteTapped(object sender, ItemTappedEventArgs e)
        {
            var command = ((PropertyListPageViewModel)BindingContext).ContractSiteSelectedCommand;
            // A row that is not a ContractSite reaches the command as null.
            if (command.CanExecute(e.Item as ContractSite))
                command.Execute(e.Item as ContractSite);
        }
    }
}
