namespace Renberen.Entidades
{
    /// <summary>
    /// One delivery destination: a city within a department within a country.
    /// </summary>
    public class RouteVM
    {
        public string DestinationId { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string City { get; set; }
    }
}
