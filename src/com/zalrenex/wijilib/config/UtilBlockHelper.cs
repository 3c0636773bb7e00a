/*
 * Reads descriptive fields from blocks whose template belongs to the "util" family. Each field is
 * looked up by name in the block's nodes, read with the BASIC return type and turned into text by
 * PHU.asString. The type checks compare the fieldType text, and getEnum and getEnumForUser parse
 * the __fieldEnum text into rows for display.
 */
using System;
using System.Linq;

using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    public class UtilBlockHelper
    {
        public static String UTIL_FAMILY = "util";

        public static bool isUtilBlock(BlockNode block)
        {
            if (block != null && block.getTemplate() != null && block.getTemplate().getBlockFamily() == UTIL_FAMILY)
                return true;

            return false;
        }

        public static bool isUtilBlock(IBlockInfo block)
        {
            if (block != null && block.getBlockFamily() == UTIL_FAMILY)
                return true;

            return false;
        }

        /// <summary>
        /// A name missing from the block's nodes gives null, which asString passes through, so
        /// every getter returns null for an absent field.
        /// </summary>
        protected static Object getFieldValue(BlockNode bn, string name)
        {
            IFieldNode n;
            if (bn.getNodes().TryGetValue(name, out n))
                return n.getValue(ParamReturnType.BASIC);
            return null;
        }

        public static string getFieldId(BlockNode bn)
        {
            return PHU.asString(getFieldValue(bn, "__fieldId"));
        }

        public static string getFieldType(BlockNode bn)
        {
            return PHU.asString(getFieldValue(bn, "fieldType"));
        }

        public static string getFieldEnum(BlockNode bn)
        {
            return PHU.asString(getFieldValue(bn, "__fieldEnum"));
        }

        public static string getFieldTranslation(BlockNode bn)
        {
            return PHU.asString(getFieldValue(bn, "fieldTranslation"));
        }

        public static bool isGroup(BlockNode bn)
        {
            return getFieldType(bn) == "group";
        }

        public static bool isCalc(BlockNode bn)
        {
            return getFieldType(bn) == "calc";
        }

        public static bool isBool(BlockNode bn)
        {
            return getFieldType(bn) == "bool";
        }

        /// <summary>
        /// Get UtilInfos from bit.made#util
        /// </summary>
        /// <param name="bn">BlockNode</param>
        /// <returns>Complete list as string[][]</returns>
        public static string[][] getEnum(BlockNode bn)
        {
            string e = getFieldEnum(bn);

            if (String.IsNullOrEmpty(e))
                return null;

            // Rows are split on '\n' and columns on '\t': "1\tOn\n0\tOff" gives
            // [["1","On"],["0","Off"]]. A '\r' before each '\n' stays on its row.
            string[] l = e.Split('\n');
            string[][] lP = new string[l.Length][];
            for (int i = 0; i < l.Length; i++)
            {
                lP[i] = l[i].Split('\t');
            }
            return lP;
        }

        public static string[][] getEnumForUser(BlockNode bn)
        {
            string[][] l = getEnum(bn);
            if (l == null)
                return null;

            string[][] bParams = new string[l.Length][];
            string fieldId = getFieldId(bn);
            string tran = getFieldTranslation(bn);
            for (int i = 0; i < l.Length; i++)
            {
                // Each row becomes its value, "label" and a caption. With fieldId "mode",
                // translation "Mode" and row ["1","On"], the caption is "mode : [UTIL]Mode=On".
                // Single-column rows drop the "=..." part.
                bParams[i] = new String[] { l[i][0], "label", fieldId + " : [UTIL]" + tran + (l[i].Length > 1 ? "=" + l[i][1] : "") };
            }
            return bParams;
        }
    }
}
