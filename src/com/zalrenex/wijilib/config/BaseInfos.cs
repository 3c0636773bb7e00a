/*
 * Stores a dotted full name and derives a short name from it when first asked.
 */
using System;

namespace com.zalrenex.wijilib.config
  {
  public class BaseInfos : IBaseInfos
    {
    protected string _fullName;
    protected string _name;

    public BaseInfos(string fullName)
      {
      _fullName = fullName;
      }

    #region IBaseInfos 成员

    public string fullName()
      {
      return _fullName;
      }

    #endregion IBaseInfos 成员

    public string name()
      {
      if (_name == null)
        {
        // The short name is the text after the last dot, cached in _name, so "board.uart.Tx" gives
        // "Tx" and an undotted name comes back whole.
        int i = _fullName.LastIndexOf('.');
        if (i >= 0)
          _name = _fullName.Substring(i + 1);
        else
          _name = _fullName;
        }
      return _name;
      }
    }
  }
