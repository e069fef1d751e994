namespace Renberen.Entidades
{
    /// <summary>
    /// The user's points. Convertion is the money one point is worth.
    /// </summary>
    public class PointsUserVM
    {
        public int Remaining { get; set; }
        public decimal Convertion { get; set; }
    }
    /// <summary>
    /// The business's points settings.
    /// </summary>
    public class PointsSettingVM
    {
    }
    /// <summary>
    /// One points movement.
    /// </summary>
    public class PointsTransactionVM
    {
    }
}
