namespace Renberen.Entidades
{
	/// <summary>
	/// Pairs a business with one language it offers, both given by id strings.
	/// </summary>
	public class BusinessLanguagesVM
	{
		public string BusinessId { get; set; }
		public string LanguageId { get; set; }
	}
}
