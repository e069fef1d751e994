/*
 * Holds IP-based geolocation fields under snake_case names, so a JSON deserializer that maps by
 * property name can fill them without attributes. Coordinates are doubles and metro_code is an
 * int.
 */
namespace Renberen.Entidades
{
    public class Location
    {
        public string ip { get; set; }
        public string country_code { get; set; }
        public string country_name { get; set; }
        public string region_code { get; set; }
        public string region_name { get; set; }
        public string city { get; set; }
        public string zip_code { get; set; }
        public string time_zone { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public int metro_code { get; set; }
    }
}
