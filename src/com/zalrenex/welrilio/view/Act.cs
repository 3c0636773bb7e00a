namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Delegate with five arguments, used where no standard delegate is used.
    /// </summary>
    public delegate void Act<A1, A2, A3, A4, A5>(A1 x1, A2 x2, A3 x3, A4 x4, A5 a5);
}
