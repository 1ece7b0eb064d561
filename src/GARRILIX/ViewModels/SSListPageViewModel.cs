/*
 * Lists saved JrSx records and lets the user act on one of them. Whenever the page is reached
 * other than by going back, SetupJrSxList loads the list from JrSxRepository with IsBusy set,
 * which disables every command. Tapping an item stores it as ActiveJrSx and opens a context menu
 * whose entries run the view and remove commands. Add leads to the property list page, and a back
 * navigation carrying that page's key is forwarded to the performance page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

using Cyrotor.ViewModels;
using Cyrotor.Services;

using GARRILIX.Models;
using System.Collections.Generic;
using Cyrotor.Interfaces;

namespace GARRILIX.ViewModels
{
    public class SSListPageViewModel : ViewModelBase
    {
        public SSListPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            
            // ObservesProperty makes Prism re-run the can-execute check whenever the named
            // property changes, so commands disable themselves during loading without manual
            // RaiseCanExecuteChanged calls.
            AddCommand = new DelegateCommand( ExecuteAdd, CanAdd)
                .ObservesProperty(() => IsBusy);

            RemoveJrSxCommand = new DelegateCommand(ExecuteRemoveJrSx, CanRemoveJrSx)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => ActiveJrSx);

            ViewJrSxCommand = new DelegateCommand(ExecuteViewJrSx, CanViewJrSx)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => ActiveJrSx);

            JrSxSelectedCommand = new DelegateCommand<JrSx>(ExecuteJrSxSelected, CanExecuteJrSxSelected)
                .ObservesProperty(() => IsBusy);

            // The menu entries reuse the same command instances, so their enabled state follows
            // ActiveJrSx and IsBusy.
            CommandItemList = new List<CommandableListItem>();
            CommandItemList.Add(new CommandableListItem { Command = ViewJrSxCommand, ItemText = String.Concat("\uF041 ", st.View) });
            CommandItemList.Add(new CommandableListItem { Command = RemoveJrSxCommand, ItemText = String.Concat("\uF00D ", st.Remove) });
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            // navMode stays null when parameters is null, so that case reaches the else branch and
            // loads the list.
            var navMode = parameters?.GetNavigationMode();
            // Back navigation keeps the list already shown instead of reloading it.
            if (parameters != null && navMode == NavigationMode.Back)
            {
                //If a property list page needs to be navigated to, pass it through here to get to the performance page.
                if(parameters?.ContainsKey(st.PropertyListPage) ?? false)
                {
                    // The received parameters are passed on unchanged, so whatever the property
                    // list page returned reaches the performance page.
                    await _navigationService.NavigateAsync("NavigationPage/SSPerformancePage", parameters, useModalNavigation: true);
                }
            }
            else
            {
                await SetupJrSxList();
            }
        }
        
        private ObservableCollection<JrSx> _jrSxList = new ObservableCollection<JrSx>();
        public ObservableCollection<JrSx> JrSxList
        {
            get => _jrSxList;
            set => SetProperty(ref _jrSxList, value);
        }

        public List<CommandableListItem> CommandItemList { get; set; }

        private JrSx _ActiveJrSx;
        public JrSx ActiveJrSx
        {
            get => _ActiveJrSx;
            set => SetProperty(ref _ActiveJrSx, value);
        }

        private bool _showContextMenu;
        public bool ShowContextMenu
        {
            get => _showContextMenu;
            set => SetProperty(ref _showContextMenu, value);
        }

        public DelegateCommand<JrSx> JrSxSelectedCommand { get; set; }
        private void ExecuteJrSxSelected(JrSx jrSx)
        {
            ActiveJrSx = jrSx;
            // The menu opens only when an item was actually supplied.
            ShowContextMenu = ActiveJrSx != null;
        }
        private bool CanExecuteJrSxSelected(JrSx jrSx)
        {
            if (jrSx == null) { return false; }
            return !IsBusy;
        }

        public DelegateCommand AddCommand { get; set; }
        private async void ExecuteAdd()
        {
            await _navigationService.NavigateAsync(st.PropertyListPage, null);
        }
        private bool CanAdd()
        {
            return !IsBusy;
        }

        public DelegateCommand ViewJrSxCommand { get; set; }
        private async void ExecuteViewJrSx()
        {
            // The selected record is passed under the st.JrSx key, and the performance page is
            // pushed modally inside its own navigation page.
            var navParams = new NavigationParameters();
            navParams.Add(st.JrSx, ActiveJrSx);
            await _navigationService.NavigateAsync("NavigationPage/SSPerformancePage", navParams, useModalNavigation: true);
        }
        private bool CanViewJrSx()
        {
            if (ActiveJrSx == null) { return false; }
            return !IsBusy;
        }

        public DelegateCommand RemoveJrSxCommand { get; set; }
        private async void ExecuteRemoveJrSx()
        {
            await JrSxRepository.RemoveJrSxAsync(ActiveJrSx);
            ActiveJrSx = null;
        }
        private bool CanRemoveJrSx()
        {
            // Removal needs a selection and no load in progress, and the record's LocalStatusID
            // must be neither the accepted nor the submitted value from AppSettings.
            if(ActiveJrSx == null) { return false; }
            return !IsBusy && ActiveJrSx.LocalStatusID != AppSettings._JrSxAccepted
                    && !(ActiveJrSx.LocalStatusID == AppSettings._JrSxSubmitted);
        }

        async Task SetupJrSxList()
        {
            IsBusy = true;
            Logger.BeginContext(st.SSListPage);
            try
            {
                // If loading throws, this assignment is skipped and the previous list stays on
                // screen.
                JrSxList = await JrSxRepository.GetJrSxListAsync();
            }catch(Exception e)
            {
                Logger.LogError(e);
                // The alert text is built from the messages gathered in the logger context opened
                // above.
                await _pageDialogService.DisplayAlertAsync(st.Probems_were_encountered, Logger.FormatContextMessages(st.SSListPage), st.Close);
            }finally
            {
                // Running in finally closes the logger context and clears IsBusy even when loading
                // or the alert fails, so the commands become usable again.
                Logger.EndContext(st.SSListPage);
                IsBusy = false;
            }
        }

    }
}
