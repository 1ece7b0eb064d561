/*
 * Bindable list row: ItemText and ItemTextColor notify bound views through Prism's SetProperty,
 * while Command is a plain auto-property that raises no change notification when it is replaced.
 */
using System.Windows.Input;
using Xamarin.Forms;

using Prism.Mvvm;

namespace Cyrotor.Interfaces {
    public class CommandableListItem : BindableBase {
    
        string _ItemText;
        public string ItemText {
            get => _ItemText;
            set => SetProperty(ref _ItemText, value);
        }

        Color _itemTextColor;
        public Color ItemTextColor {
            get => _itemTextColor;
            set => SetProperty(ref _itemTextColor, value);
        }

        public ICommand Command { get; set; }
    }
}
