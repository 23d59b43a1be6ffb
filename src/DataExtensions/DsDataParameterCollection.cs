using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.ReportingServices.DataProcessing;
using System.Diagnostics;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// Parameter list of the extension data. 
    /// </summary>
    public class DsDataParameterCollection : ArrayList, IDataParameterCollection
    {
        #region IDataParameterCollection Members

        /// <summary>
        /// Indexer per parameter name
        /// </summary>
        /// <param name="index">name of parameter in position</param>
        /// <returns>IDataParameter object with the value inside</returns>
        public object this[string index]
        {
            get
            {
                // The parameter is found as GetByName finds it. An unknown name gives IndexOf -1,
                // and indexing with -1 throws ArgumentOutOfRangeException.
                return this[this.IndexOf(GetByName(index))];
            }
            set
            {
                this[this.IndexOf(GetByName(index))] = value;
            }
        }

        /// <summary>
        /// search for the parameter name in the list "memorized" in this
        /// object
        /// </summary>
        /// <param name="parameterName">Name of parameter</param>
        /// <returns>IDataParameter object with the value inside</returns>
        public DsDataParameter GetByName(string parameterName)
        {
            DsDataParameter result = null;
            IEnumerator ie = GetEnumerator();
            while (ie.MoveNext())
            {
                DsDataParameter temp = (DsDataParameter)ie.Current;
                // Names are compared without regard to case. The first match wins, and null is
                // returned when nothing matches.
                if (temp.ParameterName.ToLower() == parameterName.ToLower())
                {
                    result = temp;
                    break;
                }
            }
            return result;
        }

        #endregion

        #region IList Members

        public int Add(IDataParameter value)
        {
            Trace.WriteLine("DataSet Extension: Add(IDataParameter value");
            // The cast throws for any parameter type other than DsDataParameter. Unnamed
            // parameters are rejected so that lookups by name always have a name to match.
            if (((DsDataParameter)value).ParameterName != null)
            {
                return base.Add(value);
            }
            else
            {
                throw new System.ArgumentException("parameter must be named");
            }
        }

        public override int Add(object value)
        {
            // Every object added goes through the typed Add, so the naming rule also applies to
            // the ArrayList overload. A null value throws on ToString here.
            Trace.WriteLine("Add value" + value.ToString());
            return this.Add((IDataParameter)value);
        }
        #endregion
    }
}
