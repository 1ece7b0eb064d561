namespace Cyrotor.Models {
    public class ValidationResult {
        public ValidationResultState _state;
        public bool _success = true;    // Supports boolean check of result. True by default.
        public string _message = "";    // When an issue, may supply an error message or a warning

        public ValidationResult() {
        }
    }
}
