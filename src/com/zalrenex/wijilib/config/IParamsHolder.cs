/*
 * Declares the contracts of a named-parameter store and its helpers. IParamsHolder reads values by
 * name through ParamReturnType options and writes them with setValue. It adds blocks by template
 * name and removes them, moves its configuration to and from JSON, and groups edits between
 * beginTRansaction and commitTransaction. ITransaction holds changes as a map from INodeBlock to
 * INodeChange and links to a parent and to child transactions, while NodeChangeType lists the
 * kinds of node change.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.parser;
using Enumerable = System.Linq.Enumerable;

namespace com.zalrenex.wijilib.config
{
    public interface IParamsHolder
    {
        event EventHandler<ModifiableParametersEventArgs> ValueRequested;
        /// <summary>
        /// beginTRansaction and commitTransaction share no parameter, so whatever ties a commit to
        /// its begin must be kept by the holder between the two calls.
        /// </summary>
        void                            beginTRansaction(TransactionOrigin origin);
        string                          cleanDefinitionName(string name);
        ITransaction                    commitTransaction();
        Dictionary<string, object>      getAllParameters(ParamReturnType returnOptions);
        Dictionary<string, object>      getAllParameters(ParamReturnType returnOptions, bool addParams);
        Dictionary<string, object>      getAllParameters(string name, ParamReturnType returnOptions);
        List<IBlockInfo>                getAvailableTemplates();
        IBlockInfo                      getBaseTemplate();
        ParamsMathContext               getDefaultMathContext();
        IContext                        getMathContext(string prefix);
        IFieldInfoWithContext           getDefinition(string name);
        IFieldInfo                      getDefinitionOld(string name);
        IParamsHolderHelper             getHelper();
        IBlockInfo                      getTemplateFromName(string name);
        /// <summary>
        /// returnDefault defaults to ALL, which is 0 and sets none of the NO_ options.
        /// </summary>
        object                          getValue(string name, ParamReturnType returnDefault = ParamReturnType.ALL);
        object[]                        getValues(string name, ParamReturnType returnType);
        /// <summary>
        /// newValue is passed by ref, so the call can replace the caller's value in place; the bool
        /// result is returned apart from it.
        /// </summary>
        bool                            OnValueRequested(string name, ref object newValue);
        /// <summary>
        /// Returns an IParamsHolder, so calls can be chained.
        /// </summary>
        IParamsHolder                   setAvailableTemplates(List<IBlockInfo> availableTemplates);
        void                            setBaseTemplate(IBlockInfo tmpl);
        bool                            setValue(string name, object value, bool validate, bool fromUi);
        bool                            removeBlock(string name);
        string                          addBlock(string templateName);
        IParamsHolder                   clone();
        Dictionary<string, object>      getRealValues(Dictionary<string, object> allValues);
        string configToJson();
        void configFromJson(string value);
        int OnEvent(string eventName);
        void AddExtraValue(string name, string value);
        string getExtraValue(string name);
    }

    /// <summary>
    /// The base options are distinct powers of two (1, 2, 4, 8, 16), so a sum of them equals their
    /// bitwise OR, and one option can be tested with &amp;. For example BASIC = NO_IN 2 + NO_OUT 4
    /// = 6.
    /// </summary>
    public enum ParamReturnType
    {
        ALL         =  0,
        NO_DEFAULT  =  1,
        NO_IN       =  2, 
        NO_OUT      =  4, 
        NO_CALC     =  8, 
        BASIC       = NO_IN  + NO_OUT, 
        /// <summary>
        /// NO_DEFAULT 1 + NO_OUT 4 + NO_IN 2 + NO_CALC 8 = 15, every option below TRANSFORM_OUT.
        /// </summary>
        ONLY_CURRENT=  NO_DEFAULT + NO_OUT + NO_IN + NO_CALC,
        TRANSFORM_OUT= 16,
        // Other names the callers use, each the combination that gives what it names.
        addCronCommand = TRANSFORM_OUT,
        /// <summary>
        /// AllReal, direct, getValueNeedSecurity and Math are all 0, the same as ALL.
        /// </summary>
        AllReal = ALL,
        /// <summary>
        /// ASINOUT, default_, stored, valueInParamUnit and VALUEORDEFAULT are all 4, NO_OUT alone.
        /// </summary>
        ASINOUT = NO_OUT,
        ASINOUT_NODEFAULT = NO_OUT + NO_DEFAULT,
        ASOUTPUT = TRANSFORM_OUT,
        ASSIGNED = NO_DEFAULT,
        default_ = NO_OUT,
        direct = ALL,
        getValueNeedSecurity = ALL,
        Math = ALL,
        /// <summary>
        /// ASINOUT_NODEFAULT, RAW, rawValue, Value, VALUE, value and VALUE_IN_HOLDER all equal 5
        /// (NO_OUT 4 + NO_DEFAULT 1). They compare as equal, and turning 5 back into a name can
        /// give any of them.
        /// </summary>
        RAW = NO_OUT + NO_DEFAULT,
        rawValue = NO_OUT + NO_DEFAULT,
        stored = NO_OUT,
        Value = NO_OUT + NO_DEFAULT,
        VALUE = NO_OUT + NO_DEFAULT,
        value = NO_OUT + NO_DEFAULT,
        VALUE_IN_HOLDER = NO_OUT + NO_DEFAULT,
        valueInParamUnit = NO_OUT,
        VALUEORDEFAULT = NO_OUT,
    }

    public interface IParamsInfosMapWithContext<K, V> : INodeMap<K, V> where V : paramsHolder.INode
    {
        IContext                       getMathContext();
    }

    /// <summary>
    /// Each set overload returns the typed entry for the value kind it takes. setb, setd, seti and
    /// seto take the value as a string and return a Bool, Double, Int or Object entry.
    /// </summary>
    public interface IParamsInfosMapRW<K, V> : IWithMathParser, IParamInfosMap<K, V> where V : paramsHolder.INodeP<IContext>
    {
        void                        del(K name);
        FieldParamInfoString        set(K name, string value);
        FieldParamInfoInt           set(K name, int     value);
        FieldParamInfoDouble        set(K name, double  value);
        FieldParamInfoBool          set(K name, bool    value);
        FieldParamInfoList          set(K name, string[] value, bool distinct, bool allowNull);
        FieldParamInfoString        set(K name, string  value, bool forceCalc, bool valueToLower);
        FieldParamInfoBool          setb(K name, string  value, bool forceCalc);
        FieldParamInfoDouble        setd(K name, string  value, bool forceCalc);
        FieldParamInfoInt           seti(K name, string  value, bool forceCalc);
        FieldParamInfoObject        seto(K name, string value, bool force);
    }

    /// <summary>
    /// All four members take a begin string. getValueDictionary returns a SortedDictionary, so its
    /// entries come back ordered by key.
    /// </summary>
    public interface ITagsMap<V> : IParamInfosMap<string, V> where V : IFieldParamInfo
    {
        List<string>                getNames(string begin);
        string[]                    getsa(string begin, string delimiter, IContext context);
        SortedDictionary<string, string> getValueDictionary(string begin, IContext context);
        bool                        hasValueArray(string begin);
    }

    public interface ITabFileReader
    {
        string                      readTabFile(byte[] bytes);
        byte[]                  writeTabFile(string tabValue);   
    }

    public interface IParamsHolderHelper
    {
        ValueElement                        DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] op, IContext context, IBlockInfo template);
        IBoardInfosReader                   getBoardsInfoReader();
        string                              getTemplatesVariant();
        string getTemplateEdit();
    }

    public enum TransactionOrigin
    {
        UI      = 0,
        BACK    = 1,
        LOAD    = 2,
        TranslationOrMigration = 3,
        INTELLIGENT_ACQUIRE = 4,
        New = 5
    }

    public interface ITransaction
    {
        int                                         getId();
        /// <summary>
        /// Changes are keyed by INodeBlock, so a node block has at most one entry at a time.
        /// </summary>
        Dictionary<paramsHolder.INodeBlock, INodeChange>  changedValues();
        TransactionOrigin                           getOrigin();
        ITransaction                                getParent();
        void                                        addTransaction(ITransaction child);
        /// <summary>
        /// A WeakReference does not keep its target alive, so a child transaction can be collected
        /// and its Target then reads as null.
        /// </summary>
        IList<WeakReference>                        getChildren();
        bool                                        isAutocommit();
        /**
         * Merge ce changement avec le précédent
         * @param n     Node
         * @param change    Changement à appliquer
         * @return  changement résultant de la fusion
         */
        INodeChange                                 addChange(paramsHolder.INodeBlock n, INodeChange change);
        /**
         * Remplace le changement en cours par un nouveau (pour les contraintes qui se controdisent)
         * @param n
         * @param change
         * @return
         */
        INodeChange                                 replaceChange(paramsHolder.INodeBlock n, INodeChange change);
    }

    public enum NodeChangeType
    {
        ADD=0,
        DELETE=1,
        CHANGE=2,
        CALC=3,
        MOVE=4, 
        /// <summary>
        /// UI_ONLY has no explicit value, so it takes the number after MOVE, 5.
        /// </summary>
        UI_ONLY
    }
}
