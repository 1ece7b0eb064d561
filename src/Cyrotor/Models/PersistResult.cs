/*
 * Save outcome holder: success defaults to true, message to empty.
 */
namespace Cyrotor.Models {
    public class PersistResult {
        public bool _success = true;
        public string _message = "";

        public PersistResult() {
        }
    }
}
