namespace com.zalrenex.parser
{
  /// <summary>
  /// An element that remembers where it stands in the parsed text (start and end index).
  /// </summary>
  public interface _MathElementWithPosition
  {
    int getStartPosition();
    void setStartPosition(int position);
    int getEndPosition();
    void setEndPosition(int position);
    void setPosition(int start, int end);
  }
}
