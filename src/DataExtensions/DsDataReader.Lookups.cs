using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.ReportingServices.DataProcessing;
using System.Collections;
using NMDB;
using RT.WMDL;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// This is the reader class that creates the dataset for each reporting component.
    /// The class itself is divided in several areas.
    /// 
    /// 1. Miscellaneous part of the code (invoked by several parts of the whole class)
    ///    e.g. converting of SB-fields or date codes
    /// 2. Determination of the parameter values ('getParameter' methods)
    /// 3. Distribution to the several components (invoked by 'Read' method)
    /// 
    /// 4. Each component created by one method (handling of parameter values and features of each component)
    ///    e.g. GetHistoryList() for CMS HistoryList
    /// 
    /// </summary>
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        /// <summary>
        ///    CMS HistoryList: frame calculation dependent on the required frame
        /// </summary>
        private void SetScheduleTimeFrame(string sScheduleFrame)
        {
            /*
             * SB: "Last Day" (LD)
             */
            if (sScheduleFrame == "LD")
            {
                // Both bounds are built from UtcNow as today's midnight and 23:59:59, then shifted
                // back one day together, so the frame is always the whole previous UTC day.
                this.dtStartUtc = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 0, 0, 0);
                this.dtEndUtc = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 23, 59, 59);
                
                this.dtStartUtc = this.dtStartUtc.AddDays(-1);
                this.dtEndUtc = this.dtEndUtc.AddDays(-1);
            }
            /*
             * SB: "Last Week" (LW)
             */
            if (sScheduleFrame == "LW")
            {
                this.dtStartUtc = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 0, 0, 0);
                this.dtEndUtc = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 23, 59, 59);
                // DayOfWeek counts Sunday as 0, so (DayOfWeek + 6) % 7 days back is this week's
                // Monday and seven more the Monday of the previous week. Example: on Wednesday (3)
                // the start moves back 9 days, on Sunday (0) 13 days.
                int iDayOfWeek = (int)this.dtStartUtc.DayOfWeek;
                /*
                 * Go back to this week's Monday, then one more week
                 * S = 0
                 * M = 1
                 * ...
                 */
                this.dtStartUtc = this.dtStartUtc.AddDays(-((iDayOfWeek + 6) % 7) - 7);
                // The end is derived from the shifted start, not from today, so the frame is
                // exactly seven days, Monday 00:00:00 to Sunday 23:59:59.
                this.dtEndUtc = this.dtStartUtc.AddDays(+7);
                this.dtEndUtc = this.dtEndUtc.AddSeconds(-1);
            }
            /*
             * SB: "Last Month" (LM)
             */
            if (sScheduleFrame == "LM")
            {
                int iMyMonth = DateTime.UtcNow.Month;

                // January is handled on its own because month minus one would be 0, which DateTime
                // rejects; it rolls back to December of the previous year.
                if (iMyMonth == 1)
                {
                    this.dtStartUtc = new DateTime(DateTime.UtcNow.Year - 1, 12, 1, 0, 0, 0);
                    this.dtEndUtc = new DateTime(DateTime.UtcNow.Year - 1, 12, 31, 23, 59, 59);
                }
                else
                {
                    iMyMonth--;
                    this.dtStartUtc = new DateTime(DateTime.UtcNow.Year, iMyMonth, 1, 0, 0, 0);
                    // Adding the month's day count to the 1st gives the 1st of the following
                    // month. The one second removed next turns that into the last day at 23:59:59.
                    // Example: for April, 1 Apr + 30 days - 1 s = 30 Apr 23:59:59.
                    this.dtEndUtc = this.dtStartUtc.AddDays(DateTime.DaysInMonth(DateTime.UtcNow.Year, iMyMonth));
                    this.dtEndUtc = this.dtEndUtc.AddSeconds(-1);
                }
            }
            /*
             * SB: "Last Quarter" (LQ)
             */
            if (sScheduleFrame == "LQ")
            {
                int iMyMonth = DateTime.UtcNow.Month;

                // Months 1 to 3 map to October to December of the previous year. Each later branch
                // selects the quarter that ends just before the current one.
                if (iMyMonth < 4)
                {
                    this.dtStartUtc = new DateTime(DateTime.UtcNow.Year - 1, 10, 1, 0, 0, 0);
                    this.dtEndUtc = new DateTime(DateTime.UtcNow.Year - 1, 12, 31, 23, 59, 59);
                }
                else if (iMyMonth > 3 && iMyMonth < 7)
                {
                    this.dtStartUtc = new DateTime(DateTime.UtcNow.Year, 1, 1, 0, 0, 0);
                    this.dtEndUtc = new DateTime(DateTime.UtcNow.Year, 3, 31, 23, 59, 59);
                }
                else if (iMyMonth > 6 && iMyMonth < 10)
                {
                    this.dtStartUtc = new DateTime(DateTime.UtcNow.Year, 4, 1, 0, 0, 0);
                    this.dtEndUtc = new DateTime(DateTime.UtcNow.Year, 6, 30, 23, 59, 59);
                }
                else if (iMyMonth > 9)
                {
                    this.dtStartUtc = new DateTime(DateTime.UtcNow.Year, 7, 1, 0, 0, 0);
                    this.dtEndUtc = new DateTime(DateTime.UtcNow.Year, 9, 30, 23, 59, 59);
                }
            }
        }

        /// <summary>
        /// Miscellaneous Part:
        /// 
        /// Date2String: converts a dataset into a SB string, so the 
        /// reporting features with the WHERE clause will be working
        /// Example: 24.02.2004 10:18:00
        /// </summary>
        private string Date2String(DateTime dtValue)
        {
            // This fixed day-first pattern with a 24-hour clock is the format the comparisons in
            // query WHERE clauses rely on. Changing it changes how stored date strings are
            // matched.
            return dtValue.ToString("dd.MM.yyyy HH:mm:ss");
        }

        /// <summary>
        /// Miscellaneous Part:
        /// 
        /// ReportContent method determines whether the required value was included in the Report.Content (report designer - report property)
        /// </summary>
        private bool ReportContent(string sValue, AttrVector vectorParam)
        {
            // Only the first entry named REPORTCONTENT is checked. The match is a plain substring
            // test, so a short value can match inside a longer content entry.
            foreach (AttrObject attrobject in vectorParam)
            {
                if ((string)attrobject[16] == "REPORTCONTENT")
                {
                    string sString = (string)attrobject[1312];
                    return sString.Contains(sValue);
                }
            }
            return false;
        }
        
        /// <summary>
        /// Miscellaneous Part:
        /// 
        /// GroupName method performes a SB query to get the Group Name
        /// based on a included Id in the paramter list
        /// </summary>
        private string GroupName(int iGroupId)
        {
            AttrGetFilter attrFilter = new AttrGetFilter();
            AttrCndFilter attrCnd = new AttrCndFilter();
            attrFilter.ObjectType = 8224;
            attrFilter.Props(16, 17);
            attrCnd[1].eq(iGroupId);
            AttrVector vectorAttr = srv.get(attrFilter, attrCnd);
            // The name is returned only when exactly one object matches. Zero or several matches
            // both produce the "Unknown" text that includes the id.
            if (vectorAttr.size() == 1)
            {
                foreach (AttrObject attrobject in vectorAttr)
                {
                    return (string)attrobject[16];
                }
            }
            else
                return "Unknown (ID:" + iGroupId +")"; // this should not happen
            return "#Fatality#";
        }

        /// <summary>
        /// Miscellaneous Part:
        /// 
        /// Disable Entry: if a parameter was not found in the dataset, this method creates a DISABLED ('-1')
        /// entry. With this function no more NT exceptions.
        /// </summary>
        private void AddDisableEntry(String sColName, Boolean bIsString)
        {
            // Each call adds a new one-row table to the dataset and moves the reader enumerator
            // onto that table. A table with the same name already in the dataset would make
            // Tables.Add throw.
            m_dataRow = m_datatable.NewRow();
            if (bIsString)
                m_dataRow[sColName] = "-1";
            else
                m_dataRow[sColName] = -1;
            
            m_datatable.Rows.Add(m_dataRow);
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Miscellaneous Part:
        /// 
        /// Helper function to get the group Names in separated with a comma for the multiple
        /// GroupIDs in parameter list megroupid. So we don't have to bother ourselves with
        /// the sql and the rendering.
        /// </summary>
        /// <param name="groupIdList"></param>
        /// <returns></returns>
        private String GetGroupNamesFromSB(String groupIdList)
        {
            // An empty list returns at once, because splitting "" gives one empty entry and
            // Convert.ToInt32 would throw on it.
            if (groupIdList == "")
            {
                return "";
            }
            SharedBuffer groupSb = SharedBufferFactory.connect(srv, "SharedBufferServerGroup");

            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();

            attrGetFilter.Props(1330, 36909); // #name, #order

            String[] stringArray = groupIdList.Split(new Char[]{','});

            AttrVector groupIdAttrVector = new AttrVector();
            for (int i = 0; i <= stringArray.GetUpperBound(0); i++)
            {
                // Every entry must parse as an integer. Spaces after commas are accepted by
                // Convert.ToInt32, but an empty entry such as ",," throws.
                groupIdAttrVector.push_back(Convert.ToInt32(stringArray[i]));
            }

            attrCndFilter[1].eq(groupIdAttrVector); // #id

            AttrVector resultVector = groupSb.get_objects(0, attrGetFilter, attrCndFilter);
            // The names are sorted by name before joining, so the output order does not depend on
            // the order of ids in the input.
            resultVector.sort(new ObjectPred(1330)); // sort by #name 

            String tempResult = "";
            if (resultVector.size() > 0)
            {
                tempResult = (String)((AttrObject)resultVector[0])[1330];
            }
            // The list is joined with a bare comma and no space. Ids with no matching object are
            // silently left out.
            for (int i = 1; i < resultVector.size(); i++)
            {
                tempResult = tempResult + ","
                + (String)((AttrObject)resultVector[i])[1330];
            }
            return tempResult;
        }

        /// <summary>
        /// Miscellaneous Part:
        /// 
        /// Get Node Name from Node Id
        /// </summary>        
        private string GetNodeNameFromSB(int nodeId)
        {
            SharedBuffer nodeSb = SharedBufferFactory.connect(srv, "SharedBufferServerNode");

            AttrGetFilter attrGetFilter = new AttrGetFilter();

            attrGetFilter.Props(1330); // #name
            
            AttrObject attrObject = nodeSb.get_object(nodeId, attrGetFilter);

            string tempResult = "";
            // A node that is not found yields an empty string, not null.
            if (attrObject != null)
            {
                tempResult = (string)attrObject[1330];
            }

            return tempResult;
        }
        
        /// <summary>
        /// Miscellaneous Part:
        /// 
        /// Get the first contract name for the given group.
        /// </summary>        
        private string GetContractNameByGroupId(int groupId)
        {
            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrGetFilter mappedFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();
            AttrCndFilter mappedAttrCnd = new AttrCndFilter();

            attrGetFilter.ObjectType = 30088; // t30088
            attrGetFilter.Props(30447); // #30447
            mappedFilter.ObjectType = 30091; // t30091
            mappedAttrCnd[30162].eq(groupId); // #30162
            mappedAttrCnd[1594].eq(1); // #1594
            // The contract objects are restricted through the join to mapped objects with the
            // given group and with #1594 equal to 1. Only the first row returned is used, so with
            // several contracts the result depends on the order the server returns them in.
            attrGetFilter.join(1041, 1, mappedFilter, 30002, mappedAttrCnd, true); // #1041, #1, #30002

            AttrVector vectorAttr = srv.get(attrGetFilter, attrCndFilter);

            String tempResult = "";
            if (vectorAttr.size() > 0)
            {
                tempResult = (String)((AttrObject)vectorAttr[0])[30447];
            }

            return tempResult;
        }

        /// <summary>
        ///    Retrieve the group information from sb group metaobject.
        /// </summary>        
        internal AttrVector GetGroupNameFromSB (int iGroupID) 
        {
            SharedBuffer groupSb = SharedBufferFactory.connect(srv, "SharedBufferServerGroup");

            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();

            attrGetFilter.Props(1330, 36909); // #name, #order
            attrCndFilter[1].eq(iGroupID);              // #id
             
            AttrVector vaGroup = groupSb.get_objects(0, attrGetFilter, attrCndFilter);

            return vaGroup;
        }

        /// <summary>
        ///    Retrieve the group name path from sb group metaobject.
        /// </summary>        
        internal string GetGroupPathNdNameFromSB (int iGroupID) 
        {
            SharedBuffer groupSb = SharedBufferFactory.connect(srv, "SharedBufferServerGroup");

            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();

            attrGetFilter.Props(1330, 36909); // #name, #order
            attrCndFilter[1].eq(iGroupID);              // #id
             
            AttrVector vaGroup = groupSb.get_objects(0, attrGetFilter, attrCndFilter);

            foreach (AttrObject aoGroup in vaGroup)
            {
                // Only the first matching group is used. The result is "#order/#name", or "" when
                // no group matches.
                return aoGroup[36909] 
                            + "/" + aoGroup[1330];
            }

            return "";
        }

        /// <summary>
        ///     Retrieve the class information from sb class metaobject.
        /// </summary>     
        private AttrVector GetClassNameFromSB(int iClassID)
        {
            SharedBuffer classSb = SharedBufferFactory.connect(srv, "SharedBufferServerClass");

            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();

            attrGetFilter.Props(16, 36909); // #name, #order
            attrCndFilter[1].eq(iClassID);              // #id

            AttrVector vaClass = classSb.get_objects(0, attrGetFilter, attrCndFilter);

            return vaClass;
        }

        /// <summary>
        ///    Retrieve the node id from sb group resource with a group id list .
        /// </summary>        
        private AttrVector GetNodeIdFromGroupList(String sGroupList)
        {
            SharedBuffer nodeSb = SharedBufferFactory.connect(srv, "SharedBufferServerNode");

            String[] strArr = sGroupList.Split(new Char[] { ',' });

            int i;
            
            AttrVector vaGroup = new AttrVector();
            AttrVector vaNode = new AttrVector();

            // Every entry of the list must be a valid integer. An empty string throws here.
            for (i = 0; i <= strArr.GetUpperBound(0); i++)
            {
                vaGroup.push_back(Convert.ToInt32(strArr[i]));
            }

            AttrGetFilter filter = new AttrGetFilter();
            AttrCndFilter filterCond = new AttrCndFilter();

            filter.Props(1);      // #id
            filterCond[36910].contains(vaGroup);      // #groupidref

            vaNode = nodeSb.get_objects(0, filter, filterCond);

            foreach (AttrObject aoNode in vaNode)
            {
                // The node ids are appended to the same vector that already holds the group ids.
                // Callers therefore receive group ids first and then node ids, all mixed in one
                // list.
                vaGroup.push_back(Convert.ToInt32(aoNode[1]));      // #id
            }

            return vaGroup;
        }

        /// <summary>
        ///    Retrieve the default Layout profile from sb Report Layout Profile metaobject.
        /// </summary>        
        private int getDefaultLayoutProfile()
        {
            AttrGetFilter attrGetFilter = new AttrGetFilter();
            attrGetFilter.ObjectType = 9686;     // t9686

            AttrCndFilter attrCndFilter = new AttrCndFilter();
            attrCndFilter[10375].eq(1);     // rlp_default

            AttrVector vectorAttr = srv.get(attrGetFilter, attrCndFilter);

            // This assumes at least one profile is marked as default. If none is, indexing element
            // 0 fails.
            AttrObject attObj = (AttrObject)vectorAttr[0];

            return (int)attObj[1];
        }

        /// <summary>
        ///     Helper function to get the Binary types from Hypertexttype-List
        /// </summary>        
        private void getBinaryImage(int iId, string keyname)
        {
            AttrGetFilter attrGetFilter = new AttrGetFilter();
            attrGetFilter.ObjectType = 9490;    // t9490

            AttrCndFilter attrCndFilter = new AttrCndFilter();

            AttrGetFilter attrGetFilterChild = new AttrGetFilter();
            attrGetFilterChild.ObjectType = 9687; // t9687

            AttrCndFilter attrCndFilterChild = new AttrCndFilter();

            // An id of 0 means the default layout profile is used. Any other id is resolved
            // through its "reportlayoutprofileref" property.
            if (iId == 0)
            {
                attrCndFilterChild[10362].eq(getDefaultLayoutProfile());
            }
            else
            {
                attrCndFilter[9636].eq(iId);      // #belongto
                attrCndFilter[16].eq("reportlayoutprofileref");      // #name

                AttrVector vectorAttrParent = srv.get(attrGetFilter, attrCndFilter);

                // When the id has no profile reference, the child filter has no profile condition
                // and matches on the key alone.
                if (vectorAttrParent.size() > 0)
                {
                    AttrObject attObj = (AttrObject)vectorAttrParent[0];
                    attrCndFilterChild[10362].eq(attObj[1312]); // #value
                }
            }

            attrCndFilterChild[10062].eq(keyname);                        // #key

            AttrVector vectorAttrChild = srv.get(attrGetFilterChild, attrCndFilterChild);

            // Creates a new DataTable named HT_ plus the key name.  
            m_datatable = new DataTable("HT_" + keyname);

            // Declares DataColumn variable.
            DataColumn column;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            column = new DataColumn("P_DATA", typeof(System.Byte[]));
            m_datatable.Columns.Add(column);

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            column = new DataColumn("P_NAME", typeof(System.String));
            m_datatable.Columns.Add(column);

            // This assumes the key exists. An empty result makes indexing element 0 fail.
            AttrObject attObjChild = (AttrObject)vectorAttrChild[0];

            // Create new DataRow objects and add to DataTable.

            m_dataRow = m_datatable.NewRow();

            // prepare the header
            m_dataRow["P_NAME"] = (string)attObjChild[16];

            // prepare the data
            AttrBin attrBin = (AttrBin)attObjChild[10256];
            // The buffer size comes from the binary length, and the whole image is read in one
            // call. The cast to int limits the read to images under 2 GB.
            byte[] dataByteArr = new byte[attrBin.Length];
            attrBin.Read(dataByteArr, 0, (int)attrBin.Length);

            m_dataRow["P_DATA"] = dataByteArr;

            // Add row to table
            m_datatable.Rows.Add(m_dataRow);

            //Add Table to dataset after all rows was added.
            m_dataset.Tables.Add(m_datatable);

            //Set the data set m_ie to have value.
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        ///     Helper function to get the columntexts from Hypertexttype-List
        ///     for reports from the Assessment Status report server.
        /// </summary>        
        private void getCaptionsPropertyReport(int reportrunId)
        {
            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();

            attrGetFilter.ObjectType = 9490;    // t9490

            attrCndFilter[9636].eq(reportrunId);      // #belongto

            AttrVector vectorAttr = srv.get(attrGetFilter, attrCndFilter);

            string sStartTime = "";
            string sEndTime = "";
            string sGroupIdList = "";
            string sMoGroupList = "";

            for (int i = 0; i < vectorAttr.size(); i++)
            {
                if ((string)((AttrObject)vectorAttr[i])[16] == "STARTTIME")
                {
                    sStartTime = (string)((AttrObject)vectorAttr[i])[1312];
                    // Times stored as " 0:0" are padded to " 00:00" so the period caption shows
                    // midnight in two-digit form.
                    sStartTime = sStartTime.Replace(" 0:0", " 00:00");
                }
                else if ((string)((AttrObject)vectorAttr[i])[16] == "ENDTIME")
                {
                    sEndTime = (string)((AttrObject)vectorAttr[i])[1312];
                    sEndTime = sEndTime.Replace(" 0:0", " 00:00");
                }
                else if ((string)((AttrObject)vectorAttr[i])[16] == "nodegroupid")
                {
                    sGroupIdList = GetGroupNamesFromSB((string)((AttrObject)vectorAttr[i])[1312]);
                }
                else if ((string)((AttrObject)vectorAttr[i])[16] == "mogroupid")
                {
                    sMoGroupList = GetGroupNamesFromSB((string)((AttrObject)vectorAttr[i])[1312]);
                }
            }

            // Creates a new DataTable named HT_PROPERTYCAPTION.  
            m_datatable = new DataTable("HT_PROPERTYCAPTION");

            // Declares DataColumn variable.
            DataColumn column;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            column = new DataColumn("P_PERIOD", typeof(System.String));
            m_datatable.Columns.Add(column);

            column = new DataColumn("P_NODEGROUP", typeof(System.String));
            m_datatable.Columns.Add(column);

            column = new DataColumn("P_MOGROUP", typeof(System.String));
            m_datatable.Columns.Add(column);

            column = new DataColumn("P_SECTION", typeof(System.String));
            m_datatable.Columns.Add(column);

            // Up to five caption rows are produced, for IDLIST0 to IDLIST4. Row 0 is always
            // created, and the other rows appear only when their IDLIST parameter is not empty.
            for (int i = 0; i < 5; i++)
            {
                string sIdList = "";
                getRunParameter("IDLIST" + i, out sIdList, pParamList);
                if (sIdList != "" || i == 0)
                {
                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_PERIOD"] = sStartTime + " - " + sEndTime;
                    m_dataRow["P_NODEGROUP"] = sGroupIdList;
                    m_dataRow["P_MOGROUP"] = sMoGroupList;
                    m_dataRow["P_SECTION"] = "" + i;

                    // Add row to table
                    m_datatable.Rows.Add(m_dataRow);
                }
            }

            //Add Table to dataset after all rows was added.
            m_dataset.Tables.Add(m_datatable);

            //Set the data set m_ie to have value.
            m_ie = m_datatable.Rows.GetEnumerator();
        }
        
        /// <summary>
        ///     Retrieve the user data object id
        /// </summary>     
        private int getUserDataId()
        {
            int iUserId = getUserId();

            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();
            attrGetFilter.ObjectType = 9484; // user data t9484
            attrCndFilter[9484].eq(iUserId); // user data t9484

            // Both this lookup and getUserId return -1 unless the query yields exactly one id.
            AttrVector attrVector = srv.get(1, attrGetFilter, attrCndFilter);

            if (attrVector.size() == 1)
            {
                foreach (int iId in attrVector)
                {
                    return iId;
                }
            }
            // this is not to expect
            return -1;
        }

        /// <summary>
        ///     Retrieve the user id
        /// </summary>
        internal int getUserId()
        {
            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();
            attrGetFilter.ObjectType = 9489; // report def t9489
            attrCndFilter[1].eq(iReportId); // report id #1

            AttrVector attrVector = srv.get(9484, attrGetFilter, attrCndFilter);
            if (attrVector.size() == 1)
            {
                foreach (int iId in attrVector)
                {
                    return iId;
                }
            }
            // this is not to expect
            return -1;
        }

        /// <summary>
        ///     Check Out the version: Multi user or not
        /// </summary>
        private bool check4SingleUserVersion()
        {
            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();
            attrGetFilter.ObjectType = 17696; // build info
            attrCndFilter[1].eq(4); // #id

            AttrVector attrVector = srv.get(attrGetFilter, attrCndFilter);
            // The system is treated as single-user when build info object 4 is absent. In that
            // case user group filtering is bypassed.
            if (attrVector.size() == 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        ///    Retrieve the user object from sb user_data metaobject.
        /// </summary>        
        private int check4UserCnd(out AttrVector vGroupids)
        {
            // Return codes: the user id means filter by the groups placed in vGroupids; -1 means
            // no filtering (no user, single-user version, or no user object found); -2 means the
            // user has no access and no columns are produced.
            vGroupids = new AttrVector();

            int iUserId = getUserId();

            if (iUserId == -1)
            {
                // invalid report object
                return -1;
            }
            else if (this.check4SingleUserVersion())
            {
                return -1;          // single user or evaluation version: bypass 
            }

            AttrGetFilter attrGetFilter = new AttrGetFilter();
            AttrCndFilter attrCndFilter = new AttrCndFilter();
            attrGetFilter.ObjectType = 9472; // user data t9472
            attrGetFilter.Props(9540, 1376); // #9540, #1376
            attrCndFilter[1].eq(iUserId); // user cnd #1

            AttrVector vaUser = srv.get(attrGetFilter, attrCndFilter);
            foreach (AttrObject aoUser in vaUser)
            {
                if ((int)aoUser[9540] != 0)
                {
                    foreach (int nGroupId in (AttrVector)aoUser[1376])
                    {
                        vGroupids.push_back(nGroupId);
                    }
                    return iUserId;
                }
                else
                {
                    return -2;             // No columns and values will be created
                }
            }

            // should not happen 
            return -1;
        }

        /// <summary>
        ///     Creates the list of date frames (day, week or month) between start and end time.
        /// </summary>
        private AttrVector CreateDateList(int iFrameMode)
        {
            AttrVector dates = new AttrVector();
            DateTime lastDay;
            DateTime actualEnd;
            // frameStart holds the start of the current frame. It begins at midnight of the start
            // date, and endTime is the end date at 23:59:59.
            DateTime frameStart = new DateTime(this.StartTimeUtc.Year, this.StartTimeUtc.Month, this.StartTimeUtc.Day, 0, 0, 0);
            DateTime endTime = new DateTime(this.EndTimeUtc.Year, this.EndTimeUtc.Month, this.EndTimeUtc.Day, 23, 59, 59);
            bool cont;

            switch (iFrameMode)
            {
                case 0:
                    actualEnd = new DateTime(StartTimeUtc.Year, StartTimeUtc.Month, StartTimeUtc.Day, 23, 59, 59);
                    break;
                case 1:
                    lastDay = frameStart;
                    lastDay = lastDay.AddDays(6);
                    // end displayed as 23.07.05 - 30.07.05 must be 23.07.05 - 29.07.05
                    actualEnd = new DateTime(lastDay.Year, lastDay.Month, lastDay.Day, 23, 59, 59);
                    break;
                case 2:
                    lastDay = frameStart;
                    // The month frame counts from the start day, not from the 1st. Example: a
                    // start on 15 Jan gives 15 Jan to 14 Feb.
                    lastDay = lastDay.AddDays(DateTime.DaysInMonth(frameStart.Year, this.StartTimeUtc.Month) - 1);
                    // end displayed as 01.01.05 - 01.02.05 must be 01.01.05 - 31.01.05
                    actualEnd = new DateTime(lastDay.Year, lastDay.Month, lastDay.Day, 23, 59, 59);
                    break;
                default:
                    actualEnd = new DateTime(StartTimeUtc.Year, StartTimeUtc.Month, StartTimeUtc.Day, 23, 59, 59);
                    break;
            }

            // A frame is listed only when it ends no later than endTime. A trailing partial day,
            // week or month is dropped, and if even the first frame does not fit, the list is
            // empty.
            cont = (DateTime.Compare(actualEnd, endTime) <= 0);

            // Create a AttrVector object that contain all dates for which we want to add report links.
            while (cont)
            {
                AttrObject aoDate = new AttrObject();
                aoDate[1041] = frameStart;
                aoDate[1042] = actualEnd;
                aoDate[1043] = frameStart.DayOfWeek;
                aoDate[1044] = actualEnd.DayOfWeek;
                aoDate[1045] = this.CalendarWeek(frameStart);
                aoDate[1046] = this.CalendarWeek(actualEnd);
                aoDate[1047] = frameStart.Month;
                aoDate[1048] = actualEnd.Month;
                dates.push_back(aoDate);

                switch (iFrameMode)
                {
                    case 0:
                        frameStart = frameStart.AddDays(1);
                        actualEnd = actualEnd.AddDays(1);
                        break;
                    case 1:
                        frameStart = frameStart.AddDays(7);
                        actualEnd = actualEnd.AddDays(7);
                        break;
                    case 2:
                        // After the first month, frames align to whole calendar months measured
                        // from the shifted start. The time of day is re-added by hand because
                        // frameStart is at midnight.
                        frameStart = frameStart.AddMonths(1);
                        actualEnd = frameStart.AddDays(DateTime.DaysInMonth(frameStart.Year, frameStart.Month) - 1);
                        actualEnd = actualEnd.AddHours(23);
                        actualEnd = actualEnd.AddMinutes(59);
                        actualEnd = actualEnd.AddSeconds(59);
                        break;
                    default:
                        frameStart = frameStart.AddDays(1);
                        actualEnd = actualEnd.AddDays(1);
                        break;
                }
                if (DateTime.Compare(actualEnd, endTime) > 0)
                {
                    cont = false;
                }
            }

            return dates;
        }

        #region CalendarWeek
        //#################################################
        // Calculates the calendar week 

        /// <summary>
        /// Calculates the calendar week/KW</summary>
        /// <param name="date">The date for which the calendar week should be calculated</param>
        /// <returns>The number of the calendar week.</returns>
        public int CalendarWeek(DateTime date)
        {
            // The date is first converted to a Julian day number. In this scheme the year starts
            // in March, so a = 1 for January and February, and 0 for all other months.
            double a = Math.Floor((14 - date.Month) / (double)12);
            double y = date.Year + 4800 - a;
            double m = date.Month + 12 * a - 3;

            double julian = date.Day + Math.Floor((153 * m + 2) / 5) + 365 * y + Math.Floor(y / 4) - Math.Floor(y / 100) + Math.Floor(y / 400) - 32045;

            // ISO8601 says that Monday is the first day of the week.
            double d4 = (julian + 31741 - (julian % 7)) % 146097 % 36524 % 1461;
            // L is 1 only on the last day of a 1461-day four-year cycle. This keeps the leap day
            // inside the final year when the day of the year is computed.
            double L = Math.Floor(d4 / 1460);
            double d1 = ((d4 - L) % 365) + L;

            // There are 7 days per week.  Divide the day of year by 7...
            int weekNumber = (int)Math.Floor(d1 / 7) + 1;

            return weekNumber;
        }
        #endregion CalendarWeek


        #region Health List
        /// <summary>
        /// These members are static, so their values are shared by every reader instance in the
        /// process.
        /// </summary>
        private static IDictionary<string, double[]> nodenamePercentages = null;
        private static bool allowAvgHealth2Proceed = false;
        private static bool allowSeqHealth2Proceed = false;
        public static string healthIdList = "";
        #endregion Health List

        #region GetHistoryList
        /// <summary>
        ///     CMS HistoryList: CMS HistoryList extension
        /// </summary>
        private void GetHistoryList(int histObjType)
        {
            // Specify columns
            m_datatable = new DataTable("HT_HISTORYLIST");

            m_datatable.Columns.Add("P_DATE", typeof(System.DateTime));

            m_datatable.Columns.Add("P_USERDATE", typeof(string));

            m_datatable.Columns.Add("P_STATUS", typeof(string));
            
            m_datatable.Columns.Add("P_OBJECT", typeof(string));
            
            m_datatable.Columns.Add("P_DESCRIPTION", typeof(string));

            m_datatable.Columns.Add("P_ACTION", typeof(string));

            m_datatable.Columns.Add("P_USER", typeof(string));

            m_datatable.Columns.Add("P_SOURCE", typeof(string));

            // Get the user object id, this is for the user filter criteria in the ChangeHist query
            User user = getUserObject(this.iReportId);

            string id;
            string source;
            string status;
            string otype;

            // set parameters that are filters for the data in change hist date
            getRunParameter("IDLIST", out id, this.pParamList);
            getRunParameter("Status", out status, this.pParamList);
            getRunParameter("Source", out source, this.pParamList);
            getRunParameter("ot", out otype, this.pParamList);

            ChangeHistFilter hisFilter = new ChangeHistFilter();
            hisFilter.From = this.StartTimeUtc;
            hisFilter.To = this.EndTimeUtc;
            // Source, Status, ot and IDLIST must all be present and numeric. A missing or
            // non-numeric value makes the conversion throw before the query runs.
            hisFilter.Source = System.Convert.ToInt32(source);
            hisFilter.Status = System.Convert.ToInt32(status);
            hisFilter.ObjType = System.Convert.ToInt32(otype);

            AttrVectorViewer changeHistList = ServerMethods.GetHistoryList(Convert.ToInt32(id),
                                (SB_CHANGE_HIST_OBJ_TYPE)histObjType, hisFilter, user);
            // A null result leaves the table out of the dataset, and m_ie is not updated.
            if (changeHistList == null) return;

            //copy result of query into dataset
            foreach (AttrVectorViewer.AttrVectorViewerItem row in changeHistList)
            {
                // Create rows ...
                m_dataRow = m_datatable.NewRow();
                
                m_dataRow["P_DATE"] = (DateTime) row.GetProperty(1549);

                // get user entered time: "#name" property of ch_desc
                m_dataRow["P_USERDATE"] = (string)row.GetProperty(8530);

                // The enum values are stored in string columns, so the text shown is the enum
                // member name.
                m_dataRow["P_STATUS"] = (ChangeHistFilter.HistStatus)row.GetProperty(1829);
                m_dataRow["P_OBJECT"] = (string) row.GetProperty(81);
                m_dataRow["P_DESCRIPTION"] = (string) row.GetProperty(1840);
                m_dataRow["P_ACTION"] = (string) row.GetProperty(1841);
                m_dataRow["P_USER"] = (string) row.GetProperty(10344);
                m_dataRow["P_SOURCE"] = (Common.Source) row.GetProperty(1628);

                // Add row to table
                m_datatable.Rows.Add(m_dataRow);
            }

            //Add Table to dataset after all rows was added.
            m_dataset.Tables.Add(m_datatable);

            //Set the data set m_ie to have value.
            m_ie = m_datatable.Rows.GetEnumerator();
        }
        #endregion GetHistoryList

        /// <summary>
        /// The unit in each comment is the unit of the value as stored. The old and internal values
        /// 2 and 4 sit beside their newer counterparts 11 and 13.
        /// </summary>
        public enum DisplayRangeType
        {
            PROCESSOR_SPEED = 1, // Double in MHz 
            MEMORY_SIZE_OLD = 2, // Internal Use
            DATE = 3,            // Double in unix time
            PORT_SPEED_OLD = 4,  // Internal Use
            MEMORY_SIZE = 11,    // Double in KB
            STORAGE_SIZE = 12,   // Double in MB
            PORT_SPEED = 13,     // Double in Kbps
            STORAGE_SIZE_DEC = 15// Double in KB
        }

        private static IDictionary<int, string> propIds2Units = null;
    }
}
