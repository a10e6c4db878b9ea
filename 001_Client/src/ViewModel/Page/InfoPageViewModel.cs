/*
 * Exposes the running assembly's version to the info page as a display string.
 */
using GalaSoft.MvvmLight;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace CyviNor.Client.ViewModel.Page
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Referenced through MVVM binding engine in Resources.xaml")]
    public class InfoPageViewModel : ViewModelBase
    {
        public string Version => string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly()
            .GetName().Version.Major, Assembly.GetExecutingAssembly().GetName().Version.Minor, Assembly.GetExecutingAssembly().GetName().Version.Build);
    }
}
