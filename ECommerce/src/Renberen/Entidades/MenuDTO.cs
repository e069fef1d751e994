/*
 * Describes one menu item; SortOrder is nullable, and ParentId refers to another item's id as a
 * string.
 */
namespace Renberen.Entidades
{
	public class MenuDTO
	{
		public string MenuItemId { get; set; }
		public string PageId { get; set; }
		public int? SortOrder { get; set; }
		public string ParentId { get; set; }
		public string Url { get; set; }
		public string CategoryId { get; set; }
		public string Title { get; set; }
	}
}
