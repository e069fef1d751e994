namespace Renberen.Storage
{
	/// <summary>
	/// Interface for swap string key with an auto generated ID
	/// </summary>
	public interface IkeyObject
	{
		/// <summary>
		/// Implementers expose their identifier as this string.
		/// </summary>
		string Key { get; set; }
	}
}
