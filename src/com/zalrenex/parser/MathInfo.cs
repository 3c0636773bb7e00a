/*
 * Describes the kinds of token the parser recognises: blocks with paired begin and end delimiters,
 * separators, variables and operators, each with a name and a priority. Each info is a factory
 * through getNewElement. Blocks and separators hand back one shared NoValueElement, while
 * variables and operators create a new element per call. VariableInfo also scans source text to
 * decide whether a range can be a variable name and strips prefix and delimiters to get the real
 * name. Operator infos carry operand limits and either run an OperationFunction delegate or, for
 * context operators, hand the work to the IContext.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.parser
{
  /// <summary>
  /// Base for every token description; name, priority and operand limits together decide equality.
  /// </summary>
  public abstract class MathInfo : IEqualityComparer<MathInfo>, IEquatable<MathInfo>, IComparable
  {
    protected string _name;
    protected int _priority;

    /// <summary>
    /// Retrieve a new MathElement of this type/operator.
    /// </summary>
    public abstract MathElement getNewElement();


    public string getName()
    {
      return _name;
    }

    /// <summary>
    /// Compares count characters of str from index with the start of _name; a null or empty name
    /// matches anything. Example: _name "max", str "a max(b", index 2, count 3 returns true. Both
    /// strings are indexed directly, so count must fit within _name and within str.
    /// </summary>
    public virtual bool isNameStartsWith(string str, int index, int count)
    {
      if (string.IsNullOrEmpty(_name)) return true;
      int j = 0;
      for (int i = index; i < index + count; i++)
      {
        if (_name[j++] != str[i])
          return false;
      }
      return true;
    }

    public virtual bool isNameEquals(string str)
    {
      // A null or empty name equals every string, consistent with isNameStartsWith.
      if (string.IsNullOrEmpty(_name)) return true;
      return _name.Equals(str);
    }

    /// <summary>
    /// Priority of operator. The highest is the most priority.
    /// </summary>
    public int getPriority()
    {
      return _priority;
    }

    /// <summary>
    /// Minimum operands number. If 0, it's a variable or a block
    /// </summary>
    public virtual int getMinOperandsCount()
    {
      return 0;
    }

    /// <summary>
    /// Maximum operands number. If 0, it's a variable or a block. If -1 it's unlimited
    /// </summary>
    public virtual int getMaxOperandsCount()
    {
      return 0;
    }

    /// <summary>
    /// Example: min 1 and max -1 (unlimited) give true; blocks and variables, with 0 and 0, give
    /// false.
    /// </summary>
    public bool isVariableOperands()
    {
      return !(this.getMinOperandsCount() == this.getMaxOperandsCount());
    }


    public MathInfo(string name, int priority)
    {
      _name = name;
      _priority = priority;
    }

    #region IPriority    
    /// <summary>
    /// Equal when name, priority and both operand limits match, whatever the concrete type; two
    /// nulls are equal.
    /// </summary>
    public bool Equals(MathInfo x, MathInfo y)
    {
      if (x == null && y == null) return true;
      if (x == null || y == null) return false;
      return x.getName() == y.getName()
        && x.getPriority() == y.getPriority()
        && x.getMinOperandsCount() == y.getMinOperandsCount()
        && x.getMaxOperandsCount() == y.getMaxOperandsCount();
    }

    public int GetHashCode(MathInfo obj)
    {
      if (obj == null) return 0;
      // Example: name "+", priority 10, min 2, max 2 hashes to the hash of "+" plus 0, since each
      // shift leaves 0 for these small values; a max of -1 adds -1 because the shift keeps the
      // sign.
      return (obj.getName()?.GetHashCode() ?? 0) + (obj.getPriority() >> 26) + (obj.getMinOperandsCount() >> 20) + (obj.getMaxOperandsCount() >> 16);
    }

    public bool Equals(MathInfo other)
    {
      return Equals(this, other);
    }

    public int CompareTo(object obj)
    {
      // Orders by hash code, not by priority; an argument that is not a MathInfo hashes as 0.
      return this.GetHashCode(this).CompareTo(this.GetHashCode(obj as MathInfo));
    }
    #endregion

    #region object
    public override bool Equals(object obj)
    {
      return Equals(obj as MathInfo);
    }
    public override int GetHashCode()
    {
      return GetHashCode(this);
    }
    public override string ToString()
    {
      return _name + "[" + this.GetType().Name + " : " + getPriority() + "," + getMinOperandsCount() + "," + getMaxOperandsCount() + "]";
    }
    #endregion
  }

  /// <summary>
  /// One half of a delimiter pair; begin and end point at each other through _other, and each half
  /// owns a single NoValueElement that the parser reuses for every occurrence.
  /// </summary>
  public class BlockInfo : MathInfo
  {
    protected bool _begin;
    protected NoValueElement _element;
    protected BlockInfo _other;


    public BlockInfo(string name) : this(name, 0)
    {

    }

    /// <summary>
    /// Creates the end half, whose constructor links both halves; the new end is reachable only
    /// through that link.
    /// </summary>
    public BlockInfo(string begin, string end, int priority) : this(begin, priority)
    {
      new BlockInfo(end, this);
    }

    public BlockInfo(string name, int priority) : base(name, priority)
    {
      _element = new NoValueElement(this);
      _begin = true;
    }

    /// <summary>
    /// The end's priority is one above its begin's, e.g. "(" at 5 gives ")" at 6. Linking also
    /// points the begin's _other back at this end.
    /// </summary>
    public BlockInfo(string name, BlockInfo begin) : base(name, begin.getPriority() + 1)
    {
      _element = new NoValueElement(this);
      _begin = false;
      _other = begin;
      if (_other != null) _other._other = this;
    }

    /// <summary>
    /// Return the begin member (can be null if not defined)
    /// </summary>
    public BlockInfo getBeginBlockInfo()
    {
      // A begin returns itself; an end returns its partner.
      if (!_begin) return _other;
      return this;

    }

    /// <summary>
    /// Return the end member (can be null if not defined)
    /// </summary>
    public BlockInfo getEndBlockInfo()
    {
      if (_begin) return _other;
      return this;
    }

    public string getBegin()
    {
      if (!_begin)
        return _other?._name;
      return _name;
    }

    public string getEnd()
    {
      if (_begin)
        return _other?._name;
      return _name;
    }

    public NoValueElement getBeginElement()
    {

      if (!_begin)
        return _other?._element;
      return _element;
    }

    public NoValueElement getEndElement()
    {
      if (_begin)
        return _other?._element;
      return _element;
    }

    /// <summary>
    /// Returns the same shared element on every call, not a new instance.
    /// </summary>
    public override MathElement getNewElement()
    {
      return this._element;
    }

    public bool isBegin()
    {
      return _begin;
    }

    #region object
    public override string ToString()
    {
      return "Block " + (_begin ? "begin" : "end") + " " + _name + " " + _other._name;
    }
    #endregion    
  }

  /// <summary>
  /// Like a block half, a separator hands out one shared NoValueElement.
  /// </summary>
  public class SeparatorInfo : MathInfo
  {
    protected NoValueElement _element;

    public SeparatorInfo(string name, int priority) : base(name, priority)
    {
      _element = new NoValueElement(this);
    }

    public override MathElement getNewElement()
    {
      return _element;
    }
  }

  /// <summary>
  /// _name is the variable prefix, empty when there is none; _block, when set, is the delimiter
  /// pair that may wrap the name after the prefix.
  /// </summary>
  public class VariableInfo : MathInfo
  {
    protected BlockInfo _block;

    public VariableInfo(string prefix, BlockInfo block) : base(prefix, 0)
    {
      // A null prefix becomes empty so that later Length and IndexOf calls work and every text
      // passes the prefix test.
      if (_name == null) _name = string.Empty;
      _block = block;
    }

    public override MathElement getNewElement()
    {
      return new VariableElement(null, this);
    }
    public virtual MathElement getNewElement(string name)
    {
      return new VariableElement(name, this);
    }

    public BlockInfo getBlockInfo()
    {
      return _block;
    }

    /// <summary>
    /// After the prefix, and the opening delimiter if it directly follows, each character must be a
    /// valid name character. Inside a block any character outside the closing delimiter is allowed,
    /// and a closing delimiter at the end of the range is skipped. Example with prefix "$" and
    /// block "{","}": "${a b}" passes, since the space is inside the block and the final "}" is
    /// skipped.
    /// </summary>
    public bool operatorCanBeginWith(string s, int index, int length)
    {
      int decllength = getBeginLength(s, index);
      if (decllength < 0)
        return false;

      // Clips the range to the end of the string.
      int end = (index + length) < s.Length ? (index + length) : s.Length;
      decllength += index;
      for (int i = decllength; i < end; i++)
      {
        if (_block != null && i == (end - _block.getEnd().Length) && s.IndexOf(_block.getBegin(), index, end - index) >= 0
            && s.IndexOf(_block.getEnd(), decllength, end - decllength) == (end - _block.getEnd().Length))
          continue; // end of string
        if (!isValidNameCharacter(s[i], i == decllength, _block != null && s.IndexOf(_block.getBegin(), index, end - index) >= 0))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Stricter than operatorCanBeginWith: a range that contains the opening delimiter is rejected
    /// unless it ends with the closing delimiter, so partial text can start a variable without
    /// being a complete name.
    /// </summary>
    public bool isValidVariableName(string s, int index, int length)
    {
      if (operatorCanBeginWith(s, index, length))
      {
        int end = (index + length) < s.Length ? (index + length) : s.Length;
        if (_block != null && s.IndexOf(_block.getBegin(), index, end - index) >= 0 && s.LastIndexOf(_block.getEnd(), end, end - index) != (end - _block.getEnd().Length))
          return false;
        return true;
      }
      return false;
    }
    /// <summary>
    /// Returns the length of the prefix, plus the opening delimiter when it directly follows the
    /// prefix. Returns -1 when s is empty or the prefix is not at index.
    /// </summary>
    protected int getBeginLength(string s, int index)
    {
      if (s.Length > 0)
      {
        if (_name.Length == 0 || s.IndexOf(_name, index) == index)
        {
          if (_block == null)
            return _name.Length;
          else if (s.IndexOf(_block.getBegin(), index + 1) == (index + _name.Length))
            return _name.Length + _block.getBegin().Length;
          else
            // imagine variable ! and operator !! 
            return _name.Length;
        }
      }
      return -1;
    }

    /// <summary>
    /// Strips the prefix when s starts with it. When the opening delimiter sits at position 1, it
    /// also strips that delimiter and as many trailing characters as the closing delimiter has.
    /// Example with prefix "$" and block "{","}": "${abc}" and "$abc" both give "abc".
    /// </summary>
    public string getRealVariableName(string s)
    {
      if (s == null) return null;
      int endindex = 0;
      int beginindex = s.IndexOf(_name) == 0 ? _name.Length : 0;
      if (_block != null && s.IndexOf(_block.getBegin()) == 1)
      {
        beginindex += _block.getBegin().Length;
        endindex = _block.getEnd().Length;
      }
      return s.Substring(beginindex, s.Length - beginindex - endindex);
    }

    public virtual bool isValidNameCharacter(char c, bool first, bool inblock)
    {
      // With a prefix or block, first is cleared, so digits are refused only as the first
      // character of a bare name, and "$1" is accepted.
      if (_name.Length > 0 || _block != null) first = false;
      // Inside a block any character not found in the closing delimiter is valid, including
      // spaces.
      if (inblock)
        return _block.getEnd().IndexOf(c) < 0;
      return (c >= '0' && c <= '9' && !first)
        || (c >= 'a' && c <= 'z')
        || (c >= 'A' && c <= 'Z')
        || c == '_'
        || c == '.';
    }
  }

  /// <summary>
  /// Same parsing rules, but creates ContextElement instances, whose values live in the IContext,
  /// rather than VariableElement instances holding their own value.
  /// </summary>
  public class ContextVariableInfo : VariableInfo
  {
    public ContextVariableInfo(string prefix, BlockInfo block) : base(prefix, block)
    {

    }

    public override MathElement getNewElement()
    {
      return new ContextElement(null, this);
    }

    public override MathElement getNewElement(string name)
    {
      return new ContextElement(name, this);
    }
  }

  /// <summary>
  /// Matches any identifier-like name as a function: 0 to unlimited operands, priority 100,
  /// arguments in the block from MathParser.getParenthesisBlockInfo(). There is no delegate, so
  /// DoOperation returns null.
  /// </summary>
  public class UnknownOperatorInfo : OperatorInfo
  {
    public UnknownOperatorInfo(string name) : base(name, 0, -1, 100, MathParser.getParenthesisBlockInfo(), null)
    {

    }

    /// <summary>
    /// Shared instance with a null name.
    /// </summary>
    public static UnknownOperatorInfo Default = new UnknownOperatorInfo(null);

    /// <summary>
    /// Checks the whole string, so an empty string matches.
    /// </summary>
    public override bool isNameEquals(string str)
    {
      return this.isNameStartsWith(str, 0, str.Length);
    }

    /// <summary>
    /// Ignores _name and accepts letters, '_' and '~' anywhere, and digits anywhere except position
    /// 0 of str. Example: "f2" passes, "2f" fails, "a+b" fails at '+'.
    /// </summary>
    public override bool isNameStartsWith(string str, int index, int count)
    {
      for (int i = index; i < index + count; i++)
      {
        if ((str[i] < 'a' || str[i] > 'z')
            && (str[i] < 'A' || str[i] > 'Z')
            && str[i] != '_' && str[i] != '~'
            && (i <= 0 || str[i] < '0' || str[i] > '9'))
          return false;
      }
      return true;
    }
  }

  /// <summary>
  /// An operator or function: operand limits, where max -1 means unlimited, an optional delegate
  /// computing the result, an optional block wrapping function arguments and an optional forced
  /// constant flag.
  /// </summary>
  public class OperatorInfo : MathInfo
  {
    protected int _minOperandsCount;
    protected int _maxOperandsCount;
    protected OperationFunction _function;
    protected BlockInfo _functionBlock;
    /// <summary>
    /// Null lets Operator.isConstant decide from the operands; only the seven-argument constructor
    /// sets it.
    /// </summary>
    protected bool? _isConstant;

    /// <summary>
    /// Fixed arity: min and max are both operandsCount, with no block.
    /// </summary>
    public OperatorInfo(string op, int operandsCount, int priority, OperationFunction function) : this(op, operandsCount, operandsCount, priority, null, function)
    {
    }

    public OperatorInfo(string op, int minOperandsCount, int maxOperandsCount, int priority, BlockInfo functionBlock, OperationFunction function) : base(op, priority)
    {
      _minOperandsCount = minOperandsCount;
      _maxOperandsCount = maxOperandsCount;
      _function = function;
      _functionBlock = functionBlock;
    }

    public OperatorInfo(string op, int minOperandsCount, int maxOperandsCount, int priority, BlockInfo functionBlock, OperationFunction function, bool isConstant) : base(op, priority)
    {
      _minOperandsCount = minOperandsCount;
      _maxOperandsCount = maxOperandsCount;
      _function = function;
      _functionBlock = functionBlock;
      _isConstant = isConstant;
    }

    /// <summary>
    /// Do effectively the operation if needed (conditional operators like and, or, if, ... 
    /// can be overriden to treat operands as needed)
    /// </summary>
    /// <param name="context"></param>
    /// <param name="ops"></param>
    public virtual ValueElement DoOperation(IContext context, params MathElement[] ops)
    {
      if (_function != null)
        return _function(ops, context);
      // Without a delegate the result is null, which Operator stores and returns unchanged.
      return null;
    }

    public override MathElement getNewElement()
    {
      return new Operator(this);
    }

    public override int getMinOperandsCount()
    {
      return _minOperandsCount;
    }

    public override int getMaxOperandsCount()
    {
      return _maxOperandsCount;
    }

    public BlockInfo getBlockInfo()
    {
      return _functionBlock;
    }

    public NoValueElement getBeginBlockElement()
    {
      if (_functionBlock != null)
        return _functionBlock.getBeginElement();
      return null;
    }

    public NoValueElement getEndBlockElement()
    {
      if (_functionBlock != null)
        return _functionBlock.getEndElement();
      return null;
    }

    public bool? isConstant()
    {
      return _isConstant;
    }
  }

  /// <summary>
  /// Operators computed by the context: DoOperation hands itself and the operands to
  /// IContext.DoContextOperation.
  /// </summary>
  public class ContextOperatorInfo : OperatorInfo
  {
    protected string[] _recalcInfos;

    public ContextOperatorInfo(string op, int operandsCount, int priority) : base(op, operandsCount, priority, null)
    {
    }

    public ContextOperatorInfo(string op, int minOperandsCount, int maxOperandsCount, int priority, BlockInfo functionBlock) : base(op, minOperandsCount, maxOperandsCount, priority, functionBlock, null)
    {
    }

    /// <summary>
    /// Do effectively the operation if needed (conditional operators like and, or, if, ... 
    /// This method force operation execution by the context itself. Can't be overriden except by the context.
    /// </summary>
    public override ValueElement DoOperation(IContext context, params MathElement[] ops)
    {
      if (context != null)
        return context.DoContextOperation(this, ops, context);
      // Without a context the result is NullElement rather than the null the base returns.
      return ValueElement.NullElement;
    }

    public string[] getRecalcInfos()
    {
      return _recalcInfos;
    }

    /// <summary>
    /// Mutates this instance and returns it for chaining after construction; calling with no
    /// argument clears the list.
    /// </summary>
    public ContextOperatorInfo withRecalcInfos(string[] recalcInfos = null)
    {
      _recalcInfos = recalcInfos;
      return this;
    }

  }
}
