/*
 * Resolves a group id to its full path by asking the group server for that group's path and name
 * and joining them with the folder separator.
 */
using NMDB;
using System;
using CALVENEX.RS.Extensions.DataExtensions;
using CALVENEX.RS.Extensions;

namespace CALVENEX.RS.Extensions
{
    class Group
    {
        /// <summary>
        /// Returns path plus separator plus name for the first object matching the id, so path
        /// "Root" and name "Site" give "Root/Site"; when no group matches, the result is an empty
        /// string.
        /// </summary>
        internal static string GetGroupPath(NMDB.Server srv, int iGroupID)
        {
            try
            {
                // Connect to Group SharedBufferServer
                NMDB.SharedBuffer sbGroup = NMDB.SharedBufferFactory.connect(srv, DsDBConstants.SERVER_GROUPS);

                // create an AttrGetFilter which specifies the properties to send from the server
                NMDB.AttrGetFilter attrGetGroup = new AttrGetFilter();
                NMDB.AttrCndFilter attrCndGroup = new AttrCndFilter();
                attrGetGroup.Props(DsDBConstants.PROP_NM_OBJECT_NAME, DsDBConstants.PROP_NM_GROUP_PATH);
                attrCndGroup[DsDBConstants.PROP_NM_ID].eq(iGroupID);

                // Get group sharedbuffer objects
                NMDB.AttrVector allSbGroupObjects = sbGroup.get_objects(0, attrGetGroup, attrCndGroup);
                foreach (NMDB.AttrObject groupObject in allSbGroupObjects)
                {
                    return (string)groupObject[DsDBConstants.PROP_NM_GROUP_PATH] + DsDBConstants.NM_GROUP_FOLDER_SEPERATOR + (string)groupObject[DsDBConstants.PROP_NM_OBJECT_NAME];
                }
                return "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
