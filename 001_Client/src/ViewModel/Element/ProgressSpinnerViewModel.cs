/*
 * Holds the text shown with a progress spinner, raising change notification on the UI thread only
 * when the text actually changes.
 */
using CyviNor.Client.Base;

namespace CyviNor.Client.ViewModel.Element {
    public class ProgressSpinnerViewModel : NotifyPropertyBase {

        private string m_progressText;
        public string ProgressText {
            get => m_progressText;
            set {
                if (m_progressText == value) return;
                m_progressText = value;
                RaisePropertyChangedOnUiThread(nameof(ProgressText));
            }
        }

        public ProgressSpinnerViewModel() { }
    }
}
