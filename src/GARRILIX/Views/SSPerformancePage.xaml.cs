/*
 * Handles the performance page's three pick overlays, for operations, crewmembers and facilities.
 * Each handler passes the tapped element's item to the view model's matching command and then
 * clears the flag that shows its overlay.
 */
using System;
using System.Windows.Input;
using GARRILIX.Models;
using GARRILIX.ViewModels;
using Xamarin.Forms;

namespace GARRILIX.Views
{
    public partial class SSPerformancePage : ContentPage
    {
        public SSPerformancePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws InvalidCastException if BindingContext is not a SSPerformancePageViewModel.
        /// </summary>
        SSPerformancePageViewModel ViewModel => (SSPerformancePageViewModel)BindingContext;

        // Each overlay runs the pick's command with the item of the button tapped, then closes.
        static void RunPick(ICommand command, object sender)
        {
            object item = ((BindableObject)sender).BindingContext;
            if (command.CanExecute(item))
                command.Execute(item);
        }

        void OnOperationPicked(object sender, EventArgs e)
        {
            RunPick(ViewModel.OperationSelectedCommand, sender);
            // The flag is cleared even when CanExecute refused the item, so the overlay closes
            // either way.
            ViewModel.PerformSelectOperation = false;
        }

        void OnCrewmemberPicked(object sender, EventArgs e)
        {
            RunPick(ViewModel.CrewmemberSelectedCommand, sender);
            ViewModel.PerformSelectCrewmember = false;
        }

        void OnFacilityPicked(object sender, EventArgs e)
        {
            RunPick(ViewModel.FacilitySelectedCommand, sender);
            ViewModel.PerformSelectFacility = false;
        }
    }
}
