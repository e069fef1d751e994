/*
 * Describes one mailing list of a business; Where is initialized to null, the same as its default.
 */
namespace Renberen.Entidades
{
	public class MailListVM
	{
		public string MailListId { get; set; }
		public string BusinessId { get; set; }
		public string MailListName { get; set; }
		public bool Deleted { get; set; }
		public string Where { get; set; } = null;
		public string TypeList { get; set; }
	}
}
