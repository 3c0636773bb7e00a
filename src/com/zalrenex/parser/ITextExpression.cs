namespace com.zalrenex.parser
{
  /// <summary>
  /// A piece of a split template (HaackFormatter): literal text or a placeholder.
  /// </summary>
  public interface ITextExpression
  {
    /// <summary>
    /// Text of this piece with the values of o.
    /// </summary>
    string Eval(ISimpleDic o, System.IFormatProvider formatProvider);

    /// <summary>
    /// Matches this piece against length characters of entry from begin, storing read values in
    /// o; returns the index where the match begins, or -1 if it does not match.
    /// </summary>
    int UnEval(ISimpleDic o, System.IFormatProvider formatProvider, string entry, int begin, int length);
  }
}
