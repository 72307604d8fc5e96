namespace Brimeto.GNSSDirectUIInvoker
{
  /// <summary>
  /// Names the Strings resources (Strings.resx): App.GetResourceStringName finds the resource base
  /// name by this type's name and namespace. Each resource is stored under the text that
  /// Vernacular.Catalog.GetString is given.
  /// </summary>
  internal class Strings
  {
  }
}
