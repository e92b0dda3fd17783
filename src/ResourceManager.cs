using System.Globalization;

namespace CrystalDecisions.Enterprise
{
	/// <summary>
	/// The library's UI texts, read from the string resource Strings.resx embedded in this
	/// assembly. The neutral texts serve every culture.
	/// </summary>
	public class ResourceManager
	{
		private static readonly System.Resources.ResourceManager s_resources =
			new System.Resources.ResourceManager("CrystalDecisions.Enterprise.Strings", typeof(ResourceManager).Assembly);

		public static string GetString(string id)
		{
			return s_resources.GetString(id);
		}

		public static string GetString(string id, CultureInfo culture)
		{
			return s_resources.GetString(id, culture);
		}
	}
}
