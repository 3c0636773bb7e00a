/*
 * Describes a board peripheral by its dotted full name, an optional in/out description and an
 * optional interrupt number.
 */
namespace com.zalrenex.wijilib.config
  {
  public class BoardPeriph : BaseInfos, IBoardPeriph
    {
    protected IInOutInfos  _inout;
    /// <summary>
    /// -1 means "no interrupt". Because hasInterrupt treats every negative value as none, calling
    /// setInterrupt(-1) clears the interrupt.
    /// </summary>
    protected int          _interrupt = -1;

    public BoardPeriph(string name)
      : base(name)
      {
      }

    public BoardPeriph(string name, int interrupt)
      : base(name)
      {
      _interrupt = interrupt;
      }

    #region IBoardPeriph 成员

    public void setInterrupt(int value)
      {
      _interrupt = value;
      }

    public void setInOut(IInOutInfos value)
      {
      _inout = value;
      }

    public IInOutInfos getInOutInfos()
      {
      return _inout;
      }

    public int getInterrupt()
      {
      return _interrupt;
      }

    public bool hasInterrupt()
      {
      return _interrupt >= 0;
      }

    #endregion IBoardPeriph 成员
    }
  }
