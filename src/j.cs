/// <summary>
/// Holder of the program's hidden strings. The strings stay hidden: ax only returns a placeholder
/// naming the entry asked for.
/// </summary>
public static class j
{
    public static string ax(int index)
    {
        return "j.ax(" + index + ")";
    }
}
