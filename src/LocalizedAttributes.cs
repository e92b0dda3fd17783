using System.ComponentModel;

namespace CrystalDecisions.Enterprise.WebControls
{
	/// <summary>
	/// A property browser category whose text is the library's resource string for the id.
	/// </summary>
	public class LocalizedCategoryAttribute : CategoryAttribute
	{
		public LocalizedCategoryAttribute(string id) : base(id) { }

		protected override string GetLocalizedString(string value)
		{
			return ResourceManager.GetString(value);
		}
	}

	/// <summary>
	/// A property browser description whose text is the library's resource string for the id.
	/// </summary>
	public class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string id) : base(ResourceManager.GetString(id)) { }
	}
}
