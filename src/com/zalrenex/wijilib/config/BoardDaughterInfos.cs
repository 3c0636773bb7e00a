/*
 * Holds the interrupt numbers a daughter board offers. The getter never returns null: when nothing
 * has been set, it returns one shared empty array.
 */
namespace com.zalrenex.wijilib.config
  {
  public class BoardDaughterInfos : IBoardDaughterInfos
    {
    protected int[] _availableInterrupts;
    protected static int[] _emptyInterrupts = new int[] { };
    #region IBoardDaughterInfos 成员

    public void setAvailableInterrupts(int[] value)
      {
      _availableInterrupts = value;
      }

    public int[] getAvailableInterrupts()
      {
      if (_availableInterrupts == null)
        return _emptyInterrupts;
      return _availableInterrupts;
      }

    #endregion IBoardDaughterInfos 成员
    }
  }
