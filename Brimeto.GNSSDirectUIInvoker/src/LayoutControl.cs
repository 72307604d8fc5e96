using System.Windows.Controls;

namespace Brimeto.GNSSDirectUIInvoker
{
  /// <summary>
  /// Holds the content of a permission form inside its dialog.
  /// </summary>
  public class LayoutControl : ContentControl
  {
  }
}
