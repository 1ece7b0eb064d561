/*
 * Lists the user's contract sites. Tapping one goes back to the list page with the site under
 * st.Property and the st.PropertyListPage key, which the list page forwards to a new report.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using Cyrotor.ViewModels;
using Cyrotor.Services;

using GARRILIX.Models;

namespace GARRILIX.ViewModels
{
    public class PropertyListPageViewModel : ViewModelBase
    {
        public PropertyListPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // ObservesProperty re-checks CanExecute whenever IsBusy changes, so site taps are
            // refused while the list is loading.
            ContractSiteSelectedCommand = new DelegateCommand<ContractSite>(ExecuteContractSiteSelected, CanExecuteContractSiteSelected)
                .ObservesProperty(() => IsBusy);
        }

        /// <summary>
        /// The list is reloaded each time the page is navigated to, including on return from
        /// another page.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            await SetupContractSiteList();
        }

        private ObservableCollection<ContractSite> _contractSiteList = new ObservableCollection<ContractSite>();
        public ObservableCollection<ContractSite> ContractSiteList
        {
            get => _contractSiteList;
            set => SetProperty(ref _contractSiteList, value);
        }

        public DelegateCommand<ContractSite> ContractSiteSelectedCommand { get; set; }
        /// <summary>
        /// Navigates back rather than forward, so this page is popped and the previous page
        /// receives the parameters.
        /// </summary>
        private async void ExecuteContractSiteSelected(ContractSite site)
        {
            var navParams = new NavigationParameters();
            navParams.Add(st.PropertyListPage, true);
            navParams.Add(st.Property, site);
            await _navigationService.GoBackAsync(navParams);
        }
        /// <summary>
        /// A null site returns false as well as the busy state, so an empty selection cannot run
        /// the command.
        /// </summary>
        private bool CanExecuteContractSiteSelected(ContractSite site)
        {
            if (site == null) { return false; }
            return !IsBusy;
        }

        /// <summary>
        /// IsBusy stays set and log entries are grouped under the st.PropertyListPage context while
        /// loading. The finally block ends that context and clears IsBusy whether loading succeeded
        /// or failed.
        /// </summary>
        async Task SetupContractSiteList()
        {
            IsBusy = true;
            Logger.BeginContext(st.PropertyListPage);
            try
            {
                // The whole collection is replaced through SetProperty rather than refilled, so
                // bindings switch to the new instance.
                ContractSiteList = new ObservableCollection<ContractSite>(await ContractSitesRepository.GetContractSitesAsync());
            }
            catch (Exception e)
            {
                Logger.LogError(e);
                // On failure the list keeps its previous contents. The alert text comes from the
                // st.PropertyListPage log context, which is still open here because EndContext
                // runs only in finally.
                await _pageDialogService.DisplayAlertAsync(st.Probems_were_encountered, Logger.FormatContextMessages(st.PropertyListPage), st.Close);
            }
            finally
            {
                Logger.EndContext(st.PropertyListPage);
                IsBusy = false;
            }
        }
    }
}
