/*
 * Reads an attribute of a chosen type from the member that an enum value names.
 */
namespace Gallerel.Model.Helpers
{
	public static class Enums
	{
		public static T GetAttributeOfType<T>(this Enum enumVal, bool inherit = false) where T : Attribute
		{
			var type = enumVal.GetType();
			var memInfo = type.GetMember(enumVal.ToString());
			// Only the first matching attribute is returned, and null when the member has none.
			var attributes = memInfo[0].GetCustomAttributes(typeof(T), inherit);
			return attributes.Length > 0
			  ? (T)attributes[0]
			  : null;
		}
	}
}
