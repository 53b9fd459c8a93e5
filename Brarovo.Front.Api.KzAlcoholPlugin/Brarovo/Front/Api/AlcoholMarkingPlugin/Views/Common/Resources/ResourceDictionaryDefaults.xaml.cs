/*
 * Code-behind class for a XAML resource dictionary; its constructor performs no setup.
 */
using System.Windows;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources
{
  public partial class ResourceDictionaryDefaults: ResourceDictionary
  {
    public ResourceDictionaryDefaults()
    {
    }
  }
}
