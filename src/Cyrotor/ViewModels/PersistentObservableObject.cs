/*
 * Change tracking for bindable objects: after BeginEditMode, any property change raised through
 * OnPropertyChanged sets Updated, and Persist switches edit mode off before clearing Updated.
 */
using Prism.Mvvm;

namespace Cyrotor.ViewModels {
    // Supports change tracking
    public class PersistentObservableObject : BindableBase {

        private bool _Updated = false;

        public bool Updated {
            get => _Updated;
            set => SetProperty(ref _Updated, value);
        }

        public void BeginEditMode() {
            EditMode = true;
        }

        protected bool EditMode { get; set; } = false;

        public void SetUpdated() {
            if (EditMode)
                Updated = true;
        }

        public virtual void Persist() {
            EditMode = false;
            Updated = false;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args) {

            base.OnPropertyChanged(args);

            // Skipping "Updated" matters: without it, setting Updated to false during edit mode
            // would set it straight back to true.
            if (EditMode && args.PropertyName != "Updated")
                Updated = true;
        }

    }
}
