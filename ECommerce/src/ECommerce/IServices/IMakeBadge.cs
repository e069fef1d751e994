/*
 * Contract to set a badge with a count and background color on a tab position, or to remove it.
 */
using Xamarin.Forms;

namespace ECommerce.IServices
{
    public  interface IMakeBadge
	{
        void makeBagde(int  count, int positionTab,Color BackColor);
        void removeBagde(int tabPosition);
	}
}
