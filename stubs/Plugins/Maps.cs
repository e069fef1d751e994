// Stands in for Xamarin.Forms.Maps (NuGet Xamarin.Forms.Maps, not served here): a Map view that keeps the
// region it was moved to and its pins; nothing draws a map.
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public MapSpan VisibleRegion { get; private set; }

        public IList<Pin> Pins { get; } = new List<Pin>();

        /// <summary>
        /// Here VisibleRegion takes the span at once; in Xamarin.Forms.Maps, MoveToRegion only asks
        /// the native map to move, and VisibleRegion follows when the map reports its new region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }
    }

    public class Pin
    {
        public string Label { get; set; }

        public string Address { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }
    }

    public enum PinType
    {
        Place
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }
}
