/*
 * Nests an enum naming two layouts, LIST (0) and MOSAIC (1).
 */
namespace ECommerce.View.Pagination
{
  public class PaginationType
  {
    public PaginationType()
    {
    }

    public enum Type
    {
      LIST = 0,
      MOSAIC = 1,
    }
  }
}
