/*
 * Holds one threshold comparison: a numeric threshold, the operator to apply to it, and the
 * severity attached to the result.
 */
using NMDB;
using System.Security.Principal;
using CALVENEX.RS.Extensions.Utilities;
using CALVENEX.RS.Extensions.DataExtensions;
using Microsoft.ReportingServices.Interfaces;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public class CompareValues
    {
        public double thresholdValue;
        public OPERATOR operatorId;
        public SEVERITY severity;
    }
}
