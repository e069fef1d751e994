/*
 * Contract with one parameterless CloseApplication method that returns nothing.
 */
namespace ECommerce
{
	public interface ICloseApplication
	{
		void CloseApplication();
	}
}
