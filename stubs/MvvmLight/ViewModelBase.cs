// Stand-in for MVVM Light's GalaSoft.MvvmLight.ViewModelBase (view-model base with a messenger).
using GalaSoft.MvvmLight.Messaging;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : ObservableObject
    {
        protected IMessenger MessengerInstance => Messenger.Default;
    }
}
