/*
 * Makes the data source and data member parameter names from DsDBConstants reachable as public
 * static strings.
 */
using Microsoft.ReportingServices.DataProcessing;
using System;
using CALVENEX.RS.Extensions.DataExtensions;

namespace CALVENEX.RS.Extensions
{
    public class Util
    {
        public static String DATA_SOURCE = DsDBConstants.DATASOURCE;
        public static String DATA_MEMBER = DsDBConstants.DATAMEMBER;
    }
}
