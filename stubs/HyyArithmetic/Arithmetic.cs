// Stand-in for the HyyArithmetic library (not served by the package registry) that the test component depends on.
namespace HyyArithmetic
{
    public class Arithmetic
    {
        public double Add(double a, double b) => a + b;

        public double Subtract(double a, double b) => a - b;

        public double Multiply(double a, double b) => a * b;

        public double Divide(double a, double b) => a / b;
    }
}
