/// <summary>
/// An angle in degrees that follows a direct reading only once the reading leaves the band of
/// plus or minus Tolerance around it, and then only as far as the band's edge. Small wobbles of a
/// heading therefore leave it still. Both angles are kept in (-180, 180], as Atan2 gives them.
/// </summary>
public class DampedAngle
{
    /// <summary>Half the width of the band, in degrees.</summary>
    public float Tolerance;

    /// <summary>The last reading, as given.</summary>
    public float Direct { get; private set; }

    /// <summary>The smoothed angle.</summary>
    public float Damped { get; private set; }

    /// <summary>
    /// Set by Zero and at first: the next reading is taken as it is, so a new move starts from its
    /// true direction.
    /// </summary>
    private bool zeroed = true;

    public void SetDirect(float angle)
    {
        Direct = angle;

        if (zeroed)
        {
            Damped = Wrap(angle);
            zeroed = false;
            return;
        }

        // The difference goes the short way round, so 179 and -179 are 2 degrees apart.
        float delta = Wrap(angle - Damped);
        if (delta > Tolerance)
        {
            Damped = Wrap(angle - Tolerance);
        }
        else if (delta < -Tolerance)
        {
            Damped = Wrap(angle + Tolerance);
        }
    }

    /// <summary>
    /// Resets both angles to 0 when the walker stops.
    /// </summary>
    public void Zero()
    {
        Direct = 0f;
        Damped = 0f;
        zeroed = true;
    }

    /// <summary>
    /// Brings an angle into (-180, 180]; for example 190 becomes -170.
    /// </summary>
    static float Wrap(float angle)
    {
        angle %= 360f;
        if (angle > 180f)
        {
            angle -= 360f;
        }
        else if (angle <= -180f)
        {
            angle += 360f;
        }
        return angle;
    }
}
