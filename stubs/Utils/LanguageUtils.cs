// Stand-in for the repository server, its client library and sign-in, which can't be had here:
// object titles by culture.
using System.Globalization;

namespace CrystalDecisions.Enterprise.Utils
{
	public class LanguageUtils
	{
		/// <summary>
		/// The object's name in SI_LOC_NAMES for the culture's name, else its SI_NAME.
		/// </summary>
		public static string GetLocalizedTitle(InfoObject obj, CultureInfo culture)
		{
			Property names = obj.Properties["SI_LOC_NAMES"];
			Property name = names == null ? null : names.Properties[culture.Name];
			return (string)(name == null ? obj.Properties["SI_NAME"] : name).Value;
		}
	}
}
