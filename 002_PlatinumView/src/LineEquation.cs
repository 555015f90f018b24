/*
 * Stores the line y = a·x + b through two points and evaluates it in either direction.
 */
namespace PlatinumView
{
    using System.Windows;

    public class LineEquation
    {
        private double aCoef;
        private double bCoef;

        public LineEquation(Point p1, Point p2)
        {
            // Dividing by x and subtracting removes a. Example: (1,3),(2,5) gives k1 = k2 = -0.5,
            // so b = 1 and a = 2.
            double k1 = p2.Y / p2.X - p1.Y / p1.X;
            double k2 = 1 / p2.X - 1 / p1.X;
            this.bCoef = k1 / k2;
            this.aCoef = (p1.Y - this.bCoef) / p1.X;
        }

        // return value in ordinate
        public double FX(double x)
        {
            double result = this.aCoef * x + this.bCoef;
            return result;
        }

        // return value in abcisse
        public double FY(double y)
        {
            double result = (y - this.bCoef) / this.aCoef;
            return result;
        }
    }
}
