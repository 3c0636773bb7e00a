/*
 * An application exception for failures while setting values, optionally carrying the name of the
 * field concerned, given at construction or set later through setFieldName.
 */
using System;

namespace com.zalrenex.welrilio.model
{
    public class SetValuesException : System.ApplicationException
    {
        private String _fieldName;

        public String getFieldName()
        {
            return _fieldName;
        }

        public void setFieldName(String fieldName)
        {
            _fieldName= fieldName;
        }

        public SetValuesException():base()
        {
        }

        public SetValuesException(String message) : base(message)
        {

        }

        /// <summary>
        /// The message goes to the base exception and the field name is stored only here;
        /// constructors that take no field name leave it null.
        /// </summary>
        public SetValuesException(String fieldName, String message): this(message)
        {
            _fieldName= fieldName;
        }

        public SetValuesException(String message, Exception inner) : base(message, inner)
        {
        }

        public SetValuesException(String fieldName, String message, Exception inner) : this(message, inner)
        {
            _fieldName = fieldName;
        }

        protected SetValuesException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }
}
