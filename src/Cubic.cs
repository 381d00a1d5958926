/// <summary>
/// One segment of a natural cubic spline on one axis, a + b*u + c*u^2 + d*u^3 for u in [0, 1],
/// with the coefficients that NCSpline's Regenerate methods build.
/// </summary>
public class Cubic
{
    private float a, b, c, d;

    public Cubic(float a, float b, float c, float d)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.d = d;
    }

    public float eval(float u)
    {
        return ((d * u + c) * u + b) * u + a;
    }

    public float tangent(float u)
    {
        return (3.0f * d * u + 2.0f * c) * u + b;
    }
}
