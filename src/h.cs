/// <summary>
/// Holder of the program's hidden strings. The strings stay hidden: ap only returns a placeholder
/// naming the entry asked for.
/// </summary>
public static class h
{
    public static string ap(int index)
    {
        return "h.ap(" + index + ")";
    }
}
