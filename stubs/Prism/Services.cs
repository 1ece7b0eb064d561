// Stand-in for Prism.Services (Prism is not served here): dialogs through the page a person sees.
using System.Threading.Tasks;
using Prism.Navigation;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        /// <summary>
        /// Prism's interface also has an action-sheet call taking IActionSheetButton items; only
        /// these string-based calls exist in this stub.
        /// </summary>
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PageUtilities.GetCurrentPage(PageUtilities.GetTopPage()).DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PageUtilities.GetCurrentPage(PageUtilities.GetTopPage()).DisplayAlert(title, message, acceptButton, cancelButton);
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return PageUtilities.GetCurrentPage(PageUtilities.GetTopPage()).DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
        }
    }
}
