using Microsoft.ReportingServices.DataProcessing;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    ///<summary>
    /// Represents a parameter to an document
    ///</summary>
    public class DsDataParameter : IDataMultiValueParameter
    {
        string m_paramName; // parameter name
        object m_value;     // parameter value

        /// <summary>
        /// Holds the multi value form of the parameter and is kept apart from m_value; setting one
        /// leaves the other unchanged.
        /// </summary>
        object[] m_values;

        ///<summary>
        ///Constructor
        ///</summary>
        public DsDataParameter()
        {
        }

        ///<summary>
        ///Constructor
        ///</summary>
        ///<param name="parameterName">parameter name</param>
        ///<param name="value">parameter value</param>
        public DsDataParameter(string parameterName, object value)
        {
            this.m_paramName = parameterName;
            this.Value = value;
        }

        #region IDataParameter Members
        /// <summary>
        /// Gets or sets the name of this <see cref="DsDataParameter"/>.
        /// </summary>
        /// <value>The parameter name.</value>
        public string ParameterName
        {
            get { return m_paramName; }
            set { m_paramName = value; }
        }

        /// <summary>
        /// Gets or sets the value of this parameter
        /// </summary>
        /// <value>The  parameter value.</value>
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
        #endregion

        #region IDataMultiValueParameter Members
        /// <summary>
        /// Gets or sets the values of this <see cref="DsDataParameter"/>.
        /// </summary>
        /// <value>The parameter values.</value>
        public object[] Values
        {
            get
            {
                return m_values;
            }
            set
            {
                m_values = value;
            }
        }
        #endregion
    }
    #region "custom enums"
    /// <summary>
    /// The numeric values are fixed and must match the integers the server uses.
    /// </summary>
    enum YesNo
    {
        Yes = 1,
        No = 0,
    }
    enum Status
    {
        active = 1,
        stopped = 0,
    }
    /// <summary>
    /// Lower numbers stand for more privileged levels, from 0 for SuperUser to 9 for Operator.
    /// </summary>
    enum UserLevel
    {
        SuperUser = 0,
        User = 5,
        Operator = 9,
    }
    #endregion
}
