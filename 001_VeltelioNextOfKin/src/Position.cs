/*
 * Plain latitude, longitude and accuracy triple, all non-nullable.
 */
namespace Veltelio.NextOfKin
{
	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Accuracy { get; set; }
	}
}
