/*
 * The common node contract: a type and flags such as calculated or language-dependent, a math
 * context, and the list of dependent nodes. setValue, updateValue and applyConstraints each report
 * their outcome as a bool.
 */
using parserContext=com.zalrenex.parser.IContext;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public interface INode : IBaseNode, IBaseInfos
    {
        ConfigType  getType();
        bool        isInDouble();
        bool        isCalc();
        bool        isLangDependant();
        parserContext   getMathContext();
        bool        isAlwaysRecalc();
        List<INode>           getDependantNodes();
        bool        setValue(object value);

        // Met à jour la valeur du node à partir de ses params
        bool        updateValue();

        bool        applyConstraints();
    }
}
