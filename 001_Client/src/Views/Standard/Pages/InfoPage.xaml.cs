/*
 * Fills the page's two rich text documents with the terms of service and license texts, read as
 * RTF from paths in SettingsUtil, and replaces default wheel scrolling with an offset shift by the
 * wheel delta.
 */
using System.IO;
using CyviNor.Client.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CyviNor.Client.Views.Standard.Pages
{
  /// <summary>
  /// Interaction logic for InfoPage.xaml
  /// </summary>
  public partial class InfoPage : UserControl
  {
    public InfoPage()
    {
      InitializeComponent();
      LoadContents(ToSRichBoxFlowDocument, SettingsUtil.TermsOfServicePath);
      LoadContents(LicenseRichBoxFlowDocument, SettingsUtil.LicensesPath);
    }

    /// <summary>
    /// A missing file is skipped silently, leaving the document as its XAML defined it; an existing
    /// one replaces the whole content range.
    /// </summary>
    private void LoadContents(FlowDocument doc, string filename)
    {
      if (File.Exists(filename))
      {
        TextRange sourceDocument = new TextRange(doc.ContentStart, doc.ContentEnd);
        using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
          sourceDocument.Load(fs, DataFormats.Rtf);
        }
      }
    }

    private void RichBox_OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
      var scr = (ScrollViewer)sender;
      scr.ScrollToVerticalOffset(scr.VerticalOffset - e.Delta);
      e.Handled = true;
    }
  }
}
