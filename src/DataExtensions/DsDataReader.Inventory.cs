/*
 * Builds the in-memory report tables that this data reader serves, one table per method. Each
 * method reads its run parameters from pParamList and queries the NMDB server srv or one of its
 * shared buffers. It adds rows to a new m_datatable through the shared m_dataRow field, then adds
 * the table to m_dataset and points m_ie at its rows so the reader can walk them.
 * GetGrpAvailUpDownTable collects availability intervals. GetNodeInventory lists node attributes
 * under group or class headings. GetPropertiesSetSingle lists poll entries per node. GetReportData
 * builds the header table. Each call replaces m_datatable and m_ie, so the enumerator always
 * follows the table built last.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

using Microsoft.ReportingServices.DataProcessing;
using Microsoft.Win32;
using System.Text.RegularExpressions;
	
using NMDB;




namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        /// <summary>
        /// Fills HT_AVAILGRPDWNMAINT with availability intervals in three passes, for the ids
        /// CAVAIL reports at levels 1, 2 and 3. Only states of rank 0 or 2 become rows.
        /// P_OBJECTTYPE is 1 for level-1 rows, 2 for level-2 rows, and 3 or 2 for level-3 rows.
        /// </summary>
        private void GetGrpAvailUpDownTable()
        {
            m_datatable = new DataTable("HT_AVAILGRPDWNMAINT");
            m_datatable.Columns.Add("P_ID", typeof(Int32));
            m_datatable.Columns.Add("P_GNAME", typeof(String));
            m_datatable.Columns.Add("P_NAME", typeof(String));
            m_datatable.Columns.Add("P_MONAME", typeof(String));
            m_datatable.Columns.Add("P_VALUE", typeof(Int32));
            m_datatable.Columns.Add("P_OBJECTTYPE", typeof(Int32));
            m_datatable.Columns.Add("P_CLASS", typeof(Int32));
            m_datatable.Columns.Add("P_STARTTIME", typeof(DateTime));
            m_datatable.Columns.Add("P_ENDTIME", typeof(DateTime));



            // An empty or "*" IDLIST calculates over everything. Any other value must be one
            // integer: Convert.ToInt32 throws on a comma list or non-numeric text.
            String pIDLIST = "";
            getRunParameter("IDLIST", out pIDLIST, pParamList);


            // calculation of avail states
            CSlmAvail CAVAIL = null;
            // availInit sets up CAVAIL through the ref argument. CalcAvail has to run before
            // GetIds, because the id lists below come from this first calculation.
            availInit(ref CAVAIL);
            if (pIDLIST == "" || pIDLIST == "*")
            {
                // Arguments 0, 0 leave the calculation unscoped. The else branch passes 1 and the
                // given id, which scopes it to that one id at level 1.
                CAVAIL.CalcAvail(StartTimeUtc, EndTimeUtc, 0, 0);
            }
            else
            {
                CAVAIL.CalcAvail(StartTimeUtc, EndTimeUtc, 1, Convert.ToInt32(pIDLIST));
            }
            // The three id vectors from this first calculation drive the three passes below. The
            // per-object CalcAvail calls later reuse CAVAIL but do not touch these vectors.
            AttrVector AVInGrpIndx = CAVAIL.GetIds(1);
            AttrVector AVNodeIndx = CAVAIL.GetIds(2);
            AttrVector AVPollIndx = CAVAIL.GetIds(3);

            AttrGetFilter agF = new AttrGetFilter();
            AttrCndFilter acF = new AttrCndFilter();

            // Asks srv for properties 1 and 16 of every object of type 8224 whose property 1 is
            // among the level-1 ids. Property 16 supplies the P_GNAME text.
            agF.ObjectType = 8224;
            agF.Props(1, 16);
            acF[1].eq(AVInGrpIndx);
            AttrVector AVGrpName = srv.get(agF, acF);

            // availstate of group
            foreach (AttrObject AOgName in AVGrpName)
            {
                string pgName = (string)AOgName[16];

                // CalcAvail runs again, scoped to this one id at level 1, before GetAvailStates
                // reads that id's states.
                CAVAIL.CalcAvail(StartTimeUtc, EndTimeUtc, 1, (int)AOgName[1]);
                AttrVector AVAvStt = CAVAIL.GetAvailStates(1, (int)AOgName[1]);

                foreach (AttrObject AOAvStt in AVAvStt)
                {
                    int pRank = (int)AOAvStt[1394];
                    // Only ranks 0 and 2 produce rows. For example, states ranked 0, 1, 2, 1 give
                    // two rows, and rank-1 states never appear in the table.
                    if (pRank == 0 || pRank == 2)
                    {
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = (int)AOgName[1];
                        m_dataRow["P_VALUE"] = pRank;
                        // Properties 1633 and 1634 are converted with currentTimeZone.ToLocalTime,
                        // while the calculation itself used StartTimeUtc and EndTimeUtc.
                        m_dataRow["P_STARTTIME"] = currentTimeZone.ToLocalTime((DateTime)AOAvStt[1633]);
                        m_dataRow["P_ENDTIME"] = currentTimeZone.ToLocalTime((DateTime)AOAvStt[1634]);
                        m_dataRow["P_GNAME"] = pgName;
                        // Level-1 rows always carry object type 1 and class 0. Their P_NAME and
                        // P_MONAME stay DBNull.
                        m_dataRow["P_OBJECTTYPE"] = 1;
                        m_dataRow["P_CLASS"] = 0;


                        m_datatable.Rows.Add(m_dataRow);
                    }

                }
            }

            // calc avail status of node
            AVInGrpIndx = AVNodeIndx;

            // Both filters are cleared so the object type, property list and condition from the
            // first query do not carry into this one.
            agF.clear();
            acF.clear();
            agF.ObjectType = 8192;
            // Besides 1 and 16, this fetches 1329 for the name and 1537 for P_CLASS.
            agF.Props(1, 16, 1329, 1537);
            acF[1].eq(AVInGrpIndx);
            AttrVector AVNodeName = srv.get(agF, acF);


            // availstate of node
            foreach (AttrObject AONName in AVNodeName)
            {
                // The name is property 1329 unless that is an empty string, in which case property
                // 16 is used.
                string pNName = "";
                if ((string)AONName[1329] == "")
                {
                    pNName = (string)AONName[16];
                }
                else
                {
                    pNName = (string)AONName[1329];
                }

                // As in the first pass, CalcAvail is rerun for this single level-2 id before its
                // states are read.
                CAVAIL.CalcAvail(StartTimeUtc, EndTimeUtc, 2, (int)AONName[1]);
                AttrVector AVAvStt = CAVAIL.GetAvailStates(2, (int)AONName[1]);

                foreach (AttrObject AOAvStt in AVAvStt)
                {
                    int pRank = (int)AOAvStt[1394];
                    if (pRank == 0 || pRank == 2)
                    {
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = (Int32)AONName[1];
                        m_dataRow["P_VALUE"] = pRank;
                        m_dataRow["P_STARTTIME"] = currentTimeZone.ToLocalTime((DateTime)AOAvStt[1633]);
                        m_dataRow["P_ENDTIME"] = currentTimeZone.ToLocalTime((DateTime)AOAvStt[1634]);
                        m_dataRow["P_NAME"] = pNName;
                        m_dataRow["P_OBJECTTYPE"] = 2;
                        // Level-2 rows take P_CLASS from property 1537 and leave P_GNAME and
                        // P_MONAME DBNull.
                        m_dataRow["P_CLASS"] = (int)AONName[1537];

                        m_datatable.Rows.Add(m_dataRow);
                    }
                }
            }
            // The level-3 ids are read from the shared poll buffer rather than through srv.get, so
            // only agF is reset. acF is not passed to that call.
            AVInGrpIndx = AVPollIndx;

            agF.clear();

            agF.ObjectType = 8320;
            agF.Props(1, 1330, 36969, 8322, 36968, 1537);

            // get_objects receives the id vector directly along with agF, which supplies the
            // object type and property list.
            NMDB.SharedBuffer sbPoll = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerPoll");
            AttrVector AVIfName = sbPoll.get_objects(AVInGrpIndx, agF);

            //availstate of interface
            foreach (AttrObject AOIfName in AVIfName)
            {
                // P_MONAME is built by getMOsP_NAME from properties 1330 and 36969. P_NAME comes
                // from 36968.
                string pMOName = getMOsP_NAME((string)AOIfName[1330], (string)AOIfName[36969]);
                string pName = (string)AOIfName[36968];

                CAVAIL.CalcAvail(StartTimeUtc, EndTimeUtc, 3, (int)AOIfName[1]);
                AttrVector AVAvStt = CAVAIL.GetAvailStates(3, (int)AOIfName[1]);
                int pObjectType = 3;
                // A level-3 object whose boolean property 8322 is true is labelled object type 2,
                // the same value the level-2 rows use; otherwise it stays 3.
                if ((bool)AOIfName[8322])
                {
                    pObjectType = 2;
                }

                foreach (AttrObject AOAvStt in AVAvStt)
                {
                    Int32 pRank = (Int32)AOAvStt[1394];

                    if (pRank == 0 || pRank == 2)
                    {
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = (Int32)AOIfName[1];
                        m_dataRow["P_VALUE"] = pRank;
                        m_dataRow["P_STARTTIME"] = currentTimeZone.ToLocalTime((DateTime)AOAvStt[1633]);
                        m_dataRow["P_ENDTIME"] = currentTimeZone.ToLocalTime((DateTime)AOAvStt[1634]);
                        m_dataRow["P_MONAME"] = pMOName;
                        m_dataRow["P_NAME"] = pName;
                        m_dataRow["P_OBJECTTYPE"] = pObjectType;
                        // Level-3 rows take P_CLASS from property 1537 and leave P_GNAME DBNull.
                        m_dataRow["P_CLASS"] = (int)AOIfName[1537];

                        m_datatable.Rows.Add(m_dataRow);
                    }
                }
            }


            // DataSet.Tables.Add throws if m_dataset already holds a table with the same name.
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }



        /// <summary>
        /// Fills HT_NODESTATUS with one row per node, or one row per node per group. Which of the
        /// two is chosen by the first LAYOUT value. Group or class titles are cut to a path depth
        /// set by the second LAYOUT value and shown whole or as the last segment depending on the
        /// third.
        /// </summary>
        private void GetNodeInventory()
        {
            string pIDLIST_CLASS = "";
            string pIDLIST_GROUP = "";
            string pLAYOUT = "";

            getRunParameter("IDLIST_CLASS", out pIDLIST_CLASS, pParamList);
            getRunParameter("IDLIST_GROUP", out pIDLIST_GROUP, pParamList);
            // LAYOUT must hold at least three comma-separated integers. An empty value makes
            // Convert.ToInt32 throw, and fewer parts make the array index throw.
            getRunParameter("LAYOUT", out pLAYOUT, pParamList);


            AttrVector AVClass = new AttrVector();
            AttrVector AVGroup = new AttrVector();

            // "N/A" and an empty string both mean no filter, leaving the vector empty so its
            // condition below is skipped.
            if (pIDLIST_CLASS != "N/A" && pIDLIST_CLASS != "") AVClass = getIdVctFstr(pIDLIST_CLASS, ",", false);
            if (pIDLIST_GROUP != "N/A" && pIDLIST_GROUP != "") AVGroup = getIdVctFstr(pIDLIST_GROUP, ",", false);

            string[] LayoutSplit = pLAYOUT.Split(',');
            // BreakByWhat 2 lists nodes per group. Any other value lists them per class.
            // GroupSubLevel is how many '/' separators to keep in the path, and GroupNamePos 0
            // selects the last path segment only.
            int BreakByWhat = Convert.ToInt32(LayoutSplit[0]);
            int GroupSubLevel = Convert.ToInt32(LayoutSplit[1]);
            int GroupNamePos = Convert.ToInt32(LayoutSplit[2]);



            m_datatable = new DataTable("HT_NODESTATUS");
            m_datatable.Columns.Add("P_NODE_TITLE", typeof(String));
            m_datatable.Columns.Add("P_CLASS", typeof(String));
            m_datatable.Columns.Add("P_POLLADR", typeof(String));
            m_datatable.Columns.Add("P_IPADR", typeof(String));
            m_datatable.Columns.Add("P_GROUP", typeof(String));
            m_datatable.Columns.Add("P_SYSDESCR", typeof(String));
            m_datatable.Columns.Add("P_SYSCONTACT", typeof(String));
            m_datatable.Columns.Add("P_SYSLOCATION", typeof(String));
            m_datatable.Columns.Add("P_GROUP_TITLE", typeof(String));
            m_datatable.Columns.Add("P_LISTTYPE", typeof(Int32));
            m_datatable.Columns.Add("P_NODEID", typeof(Int32));

            AttrVector avResult = new AttrVector();

            AttrGetFilter agf = new AttrGetFilter();
            AttrCndFilter acfSb = new AttrCndFilter();

            // The properties read per node: 1 is the id, 1330 the title and ordering key, 1537 the
            // class id used for lookups, 36910 the group id vector, and the rest fill the text
            // columns.
            agf.Props(1, 1330, 36869, 1537, 36914, 36916, 37025, 36910, 37026, 37028);


            AttrCndFilter OptNodeCnd = new AttrCndFilter();
            AttrCndFilter OptNodeCnd_filter1 = new AttrCndFilter();
            AttrCndFilter OptNodeCnd_filter2 = new AttrCndFilter();
            // Together these two filters exclude nodes whose property 1537 is 2 or 3.
            OptNodeCnd_filter1[1537].neq(2);
            OptNodeCnd_filter2[1537].neq(3);
            OptNodeCnd = OptNodeCnd_filter1.AND(OptNodeCnd_filter2);


            if (AVClass.size() > 0)
            {
                acfSb[1537].eq(AVClass);
                // Each active filter adds one level, but only when a level was requested. For
                // example, LAYOUT "2,1,0" with both a class and a group filter gives GroupSubLevel
                // 3, while "2,0,0" stays 0.
                if (GroupSubLevel > 0) GroupSubLevel++;
            }
            if (AVGroup.size() > 0)
            {
                // A node matches when its group vector 36910 contains ids from the selected group
                // list.
                acfSb[36910].contains(AVGroup);
                if (GroupSubLevel > 0) GroupSubLevel++;
            }


            // The AND comes after the class and group conditions are set, so it combines all of
            // them with the exclusion. The user node scope is added to the result afterwards.
            acfSb = acfSb.AND(OptNodeCnd);


            NMDB.AttrVector av_MOs = null;

            // A positive result means check4UserCnd filled av_MOs with a user node scope, which
            // becomes a condition on property 36911.
            int isUserSelect = check4UserCnd(out av_MOs);



            //add user selected node scope
            if (isUserSelect > 0)
            {
                acfSb[36911].eq(av_MOs);
            }

            // The combined condition builds a shared object filter on the node buffer.
            NMDB.SBNode sbSnd = NMDB.SBNode.connect(srv);
            NMDB.SharedObjectFilter sotFs = sbSnd.create_ObjectFilter(acfSb);
            // The index is ordered on 1330, and the duplicate check below depends on this order.
            NMDB.SharedObjectIndex sdxo = sotFs.create_ObjectIndex(1330, NCC.NM_OIX_ORDERD, NCC.NM_OIX_NATIVESORT);

            // acfSb is passed again to get_objects together with the property list agf.
            avResult = sdxo.get_objects(0, agf, acfSb);

           
            AttrVector nodeGroupIds = new AttrVector();
            AttrVector avGroupOrClass = new AttrVector();


            // These hold the keys of the last row actually added in the per-group branch. The
            // duplicate check compares against them.
            string pGroupNameBefore = "";
            string pNodeNameBefore = "";


            AttrObject aoGroupOrClass = new AttrObject();
            foreach (AttrObject aoIf in avResult)
            {
                // In the per-group listing a node yields one row per group it belongs to, or a
                // single "not assigned" row when it has none.
                if (BreakByWhat == 2)
                {
                    nodeGroupIds = (AttrVector)aoIf[36910];

                    // When a group filter is active, the node's groups are cut down to the
                    // selected ones. For example, node groups {4, 7, 9} with selection {7} give
                    // {7}. If none overlap, all of the node's groups are kept.
                    if (AVGroup.size() > 0)
                    {
                        AttrVector pGroups = new AttrVector();
                        foreach (int w in nodeGroupIds)
                        {
                            foreach (int v in AVGroup)
                            {
                                if (w == v)
                                {
                                    pGroups.push_back(w);
                                    break;
                                }
                            }

                        }
                        if (pGroups.size() > 0) nodeGroupIds = pGroups;
                    }

                    if (nodeGroupIds.size() != 0)
                    {
                        foreach (int m in nodeGroupIds)
                        {
                            // GetGroupNameFromSB returns a vector for group id m. Only its first
                            // element is used, and an empty vector leads to the "Unknown" branch.
                            avGroupOrClass = GetGroupNameFromSB(m);

                            m_dataRow = m_datatable.NewRow();
                            m_dataRow["P_NODE_TITLE"] = (string)aoIf[1330];
                            m_dataRow["P_CLASS"] = (string)aoIf[36869];
                            m_dataRow["P_POLLADR"] = (string)aoIf[36914];
                            m_dataRow["P_IPADR"] = (string)aoIf[36916];
                            m_dataRow["P_SYSDESCR"] = (string)aoIf[37025];
                            m_dataRow["P_SYSCONTACT"] = (string)aoIf[37026];
                            m_dataRow["P_SYSLOCATION"] = (string)aoIf[37028];
                            m_dataRow["P_NODEID"] = (Int32)aoIf[1];


                            if (avGroupOrClass.size() > 0)
                            {
                                aoGroupOrClass = (AttrObject)avGroupOrClass[0];

                                m_dataRow["P_GROUP"] = (string)aoGroupOrClass[1330];



                                if (GroupSubLevel != 0)
                                {
                                    int sIndex = 0;
                                    int gIndex = 0;
                                    // The full path is property 36909, then '/', then property
                                    // 1330. The loop advances sIndex past one '/' per level and
                                    // sets it to -1 when the path has fewer separators than
                                    // GroupSubLevel.
                                    string gName = (string)aoGroupOrClass[36909] + "/" + (string)aoGroupOrClass[1330];
                                    for (int i = 0; i < GroupSubLevel; i++)
                                    {
                                        gIndex = gName.IndexOf('/', sIndex);

                                        if (gIndex == -1)
                                        {
                                            sIndex = -1;
                                            break;
                                        }
                                        else
                                        {
                                            sIndex = gIndex + 1;
                                        }
                                    }

                                    // With too few separators the whole path is used, or just its
                                    // last segment when GroupNamePos is 0.
                                    if (sIndex == -1)
                                    {
                                        if (GroupNamePos == 0)
                                        {
                                            //this get last becuase isn't sbutring string
                                            int pBasePoint = gName.LastIndexOf('/');
                                            if (pBasePoint >= 0)
                                            {
                                                m_dataRow["P_GROUP_TITLE"] = gName.Substring(pBasePoint + 1);
                                            }
                                            else
                                            {
                                                m_dataRow["P_GROUP_TITLE"] = gName;
                                            }
                                        }
                                        else
                                        {
                                            m_dataRow["P_GROUP_TITLE"] = gName;
                                        }
                                    }
                                    else
                                    {
                                        // When GroupNamePos is 0 the last segment of the full path
                                        // is taken, not of the cut one. Otherwise the path is cut
                                        // before the separator that ended the loop. For example,
                                        // "Base/Net/Core/Sw1" at level 2 sets sIndex to 9 and
                                        // gives "Base/Net", or "Sw1" with GroupNamePos 0.
                                        if (GroupNamePos == 0)
                                        {
                                            //this get last becuase isn't sbutring string
                                            int pBasePoint = gName.LastIndexOf('/');
                                            if (pBasePoint >= 0)
                                            {
                                                m_dataRow["P_GROUP_TITLE"] = gName.Substring(pBasePoint + 1);
                                            }
                                            else
                                            {
                                                m_dataRow["P_GROUP_TITLE"] = gName;
                                            }
                                        }
                                        else
                                        {
                                            m_dataRow["P_GROUP_TITLE"] = gName.Substring(0, sIndex - 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // With no level requested, the title is either the bare
                                    // property 1330 or the full path, depending on GroupNamePos.
                                    if (GroupNamePos == 0)
                                    {
                                        m_dataRow["P_GROUP_TITLE"] = (string)aoGroupOrClass[1330];
                                    }
                                    else
                                    {
                                        m_dataRow["P_GROUP_TITLE"] = (string)aoGroupOrClass[36909] + "/" + (string)aoGroupOrClass[1330];
                                    }
                                }
                            }
                            else
                            {
                                // A group id that yields no lookup result still gets a row, with
                                // both group columns set to "Unknown".
                                m_dataRow["P_GROUP"] = "Unknown";
                                m_dataRow["P_GROUP_TITLE"] = "Unknown";
                            }

                            m_dataRow["P_LISTTYPE"] = BreakByWhat;

                            // No Duplicated recode
                            if ((string)m_dataRow["P_NODE_TITLE"] == pNodeNameBefore && (string)m_dataRow["P_GROUP_TITLE"] == pGroupNameBefore)
                            {
                                m_dataRow.Delete();
                            }
                            else
                            {
                                pNodeNameBefore = (string)m_dataRow["P_NODE_TITLE"];
                                pGroupNameBefore = (string)m_dataRow["P_GROUP_TITLE"];
                                m_datatable.Rows.Add(m_dataRow);
                            }


                            avGroupOrClass.clear();
                        }
                    }
                    else
                    {
                        // A node with no groups gets a single row under a fixed heading. This row
                        // does not update the previous-row keys used by the duplicate check.
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_NODE_TITLE"] = (string)aoIf[1330];
                        m_dataRow["P_CLASS"] = (string)aoIf[36869];
                        m_dataRow["P_POLLADR"] = (string)aoIf[36914];
                        m_dataRow["P_IPADR"] = (string)aoIf[36916];
                        m_dataRow["P_SYSDESCR"] = (string)aoIf[37025];
                        m_dataRow["P_SYSCONTACT"] = (string)aoIf[37026];
                        m_dataRow["P_SYSLOCATION"] = (string)aoIf[37028];
                        m_dataRow["P_GROUP"] = "-";
                        m_dataRow["P_GROUP_TITLE"] = "_ Not assigned nodes _";
                        m_dataRow["P_LISTTYPE"] = BreakByWhat;
                        m_dataRow["P_NODEID"] = (Int32)aoIf[1];
                        m_datatable.Rows.Add(m_dataRow);
                    }

                }
                else
                {
                    // Any other BreakByWhat lists each node once, titled by the class looked up
                    // from property 1537. This branch has no duplicate check.
                    avGroupOrClass = GetClassNameFromSB((int)aoIf[1537]);


                    m_dataRow = m_datatable.NewRow();

                    m_dataRow["P_NODE_TITLE"] = (string)aoIf[1330];
                    m_dataRow["P_CLASS"] = (string)aoIf[36869];
                    m_dataRow["P_POLLADR"] = (string)aoIf[36914];
                    m_dataRow["P_IPADR"] = (string)aoIf[36916];
                    m_dataRow["P_SYSDESCR"] = (string)aoIf[37025];
                    m_dataRow["P_SYSCONTACT"] = (string)aoIf[37026];
                    m_dataRow["P_SYSLOCATION"] = (string)aoIf[37028];
                    // In this branch P_GROUP is always an empty string.
                    m_dataRow["P_GROUP"] = "";
                    m_dataRow["P_NODEID"] = (Int32)aoIf[1];


                    if (avGroupOrClass.size() > 0)
                    {
                        aoGroupOrClass = (AttrObject)avGroupOrClass[0];
                        // Path cutting applies here only when BreakByWhat is exactly 1. Other
                        // non-2 values fall to the else branch and show the uncut class path.
                        if (GroupSubLevel != 0 && BreakByWhat == 1)
                        {
                            int sIndex = 0;
                            int gIndex = 0;
                            string gName = (string)aoGroupOrClass[36909];

                            // A leading "Base" segment is removed: "Base" becomes empty, and
                            // "Base/X" becomes "X/" so the name can be appended directly. A path
                            // shorter than five characters other than "Base" makes Substring(0, 5)
                            // throw.
                            if (gName == "Base")
                            {
                                gName = "";
                            }
                            else if (gName.Substring(0, 5) == "Base/")
                            {
                                gName = gName.Substring(5) + "/";
                            }

                            // The name from property 16 is appended. For example, path
                            // "Base/A1/B2" with name "C3" gives "A1/B2/C3".
                            gName += (string)aoGroupOrClass[16];

                            for (int i = 0; i < GroupSubLevel; i++)
                            {
                                gIndex = gName.IndexOf('/', sIndex);

                                if (gIndex == -1)
                                {
                                    sIndex = -1;
                                    break;
                                }
                                else
                                {
                                    sIndex = gIndex + 1;
                                }
                            }

                            // Unlike the per-group branch, the cut is applied before the
                            // last-segment choice. "A1/B2/C3" at level 2 becomes "A1/B2", and
                            // GroupNamePos 0 then yields "B2". With too few separators the whole
                            // string is kept.
                            if (sIndex != -1)
                            {
                                gName = gName.Substring(0, sIndex - 1);
                            }

                            if (GroupNamePos == 0)
                            {
                                //this get last becuase isn't sbutring string
                                int pBasePoint = gName.LastIndexOf('/');
                                if (pBasePoint >= 0)
                                {
                                    m_dataRow["P_GROUP_TITLE"] = gName.Substring(pBasePoint + 1);
                                }
                                else
                                {
                                    m_dataRow["P_GROUP_TITLE"] = gName;
                                }
                            }
                            else
                            {
                                m_dataRow["P_GROUP_TITLE"] = gName;
                            }
                        }
                        else
                        {
                            // Without cutting, the title is the bare name or the path with "Base"
                            // stripped plus the name, using the same prefix handling as above.
                            string gName = (string)aoGroupOrClass[36909];

                            if (gName == "Base")   // Delete "Base/"
                            {
                                gName = "";
                            }
                            else if (gName.Substring(0, 5) == "Base/")
                            {
                                gName = gName.Substring(5) + "/";
                            }

                            if (GroupNamePos == 0)
                            {
                                m_dataRow["P_GROUP_TITLE"] = (string)aoGroupOrClass[16];
                            }
                            else
                            {
                                m_dataRow["P_GROUP_TITLE"] = gName + (string)aoGroupOrClass[16];
                            }
                        }
                    }
                    else
                    {
                        // If the class lookup returns nothing, the title is "Unknown" while the
                        // node data is still filled in.
                        m_dataRow["P_GROUP_TITLE"] = "Unknown";
                    }
                    m_dataRow["P_LISTTYPE"] = BreakByWhat;

                    m_datatable.Rows.Add(m_dataRow);

                    avGroupOrClass.clear();
                }
            }

            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();


        }


        /// <summary>
        /// Fills HT_ALLSINGLE with entries for each node id in IDLIST. Each row sets exactly one of
        /// P_UTIL, P_SEQUENCE or P_RESPONSE to 1. Each node id gets three passes over its polls:
        /// utilization rows, sequence rows and response rows. Which rows appear depends on the
        /// ReportContent flags.
        /// </summary>
        private void GetPropertiesSetSingle()
        {
            bool pTitleHide = false;

            // These flags let each summary row be added at most once across all node ids, not once
            // per node.
            bool pFlagGrid = true;
            bool pFlagGridresp = true;

            String pIDLIST = "";
            getRunParameter("IDLIST", out pIDLIST, pParamList);

            NMDB.SharedBuffer SB = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerPoll");


            String[] pIDLIST2 = pIDLIST.Split(',');

            m_datatable = new DataTable("HT_ALLSINGLE");
            m_datatable.Columns.Add("P_NODE_TITLE", typeof(String));
            m_datatable.Columns.Add("P_NODE_ID", typeof(Int32));
            m_datatable.Columns.Add("P_TITLE", typeof(String));
            m_datatable.Columns.Add("P_ID", typeof(Int32));
            m_datatable.Columns.Add("P_UTIL", typeof(Int32));
            m_datatable.Columns.Add("P_SEQUENCE", typeof(Int32));
            m_datatable.Columns.Add("P_RESPONSE", typeof(Int32));
            m_datatable.Columns.Add("P_HIDE", typeof(System.Boolean));



            if (ReportContent("LISTALL", pParamList) == false)
            {
                // When LISTALL is not requested, every row is added with P_HIDE true rather than
                // left out.
                pTitleHide = true;
            }

            int pIDLIST2i;


            AttrVector avPolls = new AttrVector();
            AttrGetFilter agnf = new AttrGetFilter();
            AttrCndFilter acnf = new AttrCndFilter();
            AttrGetFilter agscf = new AttrGetFilter();
            AttrCndFilter accf = new AttrCndFilter();





            for (pIDLIST2i = 0; pIDLIST2i <= pIDLIST2.GetUpperBound(0); pIDLIST2i++)
            {
                agnf.Props(1, 37120, 1330, 262, 8564, 1597, 1536);
                // Each comma-separated piece must be an integer. An empty IDLIST splits into one
                // empty piece and makes Convert.ToInt32 throw.
                acnf[1536].eq(Convert.ToInt32(pIDLIST2[pIDLIST2i]));

                // Polls come from the shared poll buffer, matched on property 1536 against the
                // current node id.
                avPolls = SB.get_objects(0, agnf, acnf);



                foreach (AttrObject AOIndx in avPolls)
                {
                    // Utilization rows come from polls whose property 262 is 5 and whose 8564 is
                    // not 1.
                    if ((int)AOIndx[262] == 5 && (int)AOIndx[8564] != 1)
                    {
                        if (ReportContent("PERF_SUM", pParamList))
                        {
                            if (pFlagGrid)
                            {
                                m_dataRow = m_datatable.NewRow();
                                m_dataRow["P_NODE_TITLE"] = (string)AOIndx[37120];
                                m_dataRow["P_TITLE"] = "Summary (U/C)";
                                m_dataRow["P_NODE_ID"] = (Int32)AOIndx[1536];
                                m_dataRow["P_ID"] = (Int32)AOIndx[1];
                                m_dataRow["P_UTIL"] = 1;
                                m_dataRow["P_SEQUENCE"] = 0;
                                m_dataRow["P_RESPONSE"] = 0;
                                m_dataRow["P_HIDE"] = pTitleHide;
                                m_datatable.Rows.Add(m_dataRow);
                            }
                            // pFlagGrid is cleared only when PERF_SUM is requested. The summary
                            // row belongs to the first qualifying poll of the first node that has
                            // one.
                            pFlagGrid = false;
                        }

                        if (ReportContent("PERF_SING", pParamList))
                        {
                            m_dataRow = m_datatable.NewRow();
                            // Single utilization rows carry "(U/C)" on the node title, while the
                            // summary row carries it on P_TITLE instead.
                            m_dataRow["P_NODE_TITLE"] = (string)AOIndx[37120] + "(U/C)";
                            m_dataRow["P_TITLE"] = (string)AOIndx[1330];
                            m_dataRow["P_NODE_ID"] = (Int32)AOIndx[1536];
                            m_dataRow["P_ID"] = (Int32)AOIndx[1];
                            m_dataRow["P_UTIL"] = 1;
                            m_dataRow["P_SEQUENCE"] = 0;
                            m_dataRow["P_RESPONSE"] = 0;
                            m_dataRow["P_HIDE"] = pTitleHide;
                            m_datatable.Rows.Add(m_dataRow);
                        }


                    }
                }


                foreach (AttrObject AOIndx in avPolls)
                {
                    // Sequence rows come from polls whose property 262 is 6 and whose 8564 equals
                    // CV.POLLTYPE_OPERATIONAL.
                    if ((int)AOIndx[262] == 6
                        && (int)AOIndx[8564] == CV.POLLTYPE_OPERATIONAL)
                    {



                        // agscf and accf are reused for each qualifying poll, so they are cleared
                        // before the new query is built.
                        agscf.clear();
                        accf.clear();



                        agscf.ObjectType = 12536;


                        AttrGetFilter tmp_agscf = new AttrGetFilter();
                        AttrCndFilter tmp_accf = new AttrCndFilter();
                        tmp_agscf.ObjectType = 64;
                        // The query asks for objects of type 12536 whose property 1621 is this
                        // poll's id. They are joined through property 261 to type-64 objects, and
                        // that join condition excludes 261 equal to 1573.
                        accf[1621].eq((int)AOIndx[1]);
                        tmp_accf[261].neq(1573);
                        agscf.join(1041, 261, tmp_agscf, 261, tmp_accf, true);
                        AttrVector avSequences = srv.get(agscf, accf);


                        // The query above runs before this check, so its results are fetched even
                        // when SEQ is off. Each result adds one row titled by its property 1330.
                        if (ReportContent("SEQ", pParamList))
                        {

                            foreach (AttrObject AOSequence in avSequences)
                            {
                                m_dataRow = m_datatable.NewRow();
                                m_dataRow["P_NODE_TITLE"] = (string)AOIndx[37120];
                                m_dataRow["P_TITLE"] = (string)AOSequence[1330];
                                m_dataRow["P_NODE_ID"] = (Int32)AOIndx[1536];
                                m_dataRow["P_ID"] = (Int32)AOIndx[1];
                                m_dataRow["P_UTIL"] = 0;
                                m_dataRow["P_SEQUENCE"] = 1;
                                m_dataRow["P_RESPONSE"] = 0;
                                m_dataRow["P_HIDE"] = pTitleHide;
                                m_datatable.Rows.Add(m_dataRow);
                            }

                        }
                    }

                }


                foreach (AttrObject AOIndx in avPolls)
                {
                    // Response rows come from any poll whose boolean property 1597 is true,
                    // regardless of 262 or 8564.
                    if ((bool)AOIndx[1597])
                    {

                        if (pFlagGridresp)
                        {
                            if (ReportContent("RESP_SUM", pParamList))
                            {
                                m_dataRow = m_datatable.NewRow();
                                m_dataRow["P_NODE_TITLE"] = (string)AOIndx[37120];
                                m_dataRow["P_TITLE"] = "Summary";
                                m_dataRow["P_NODE_ID"] = (Int32)AOIndx[1536];
                                m_dataRow["P_ID"] = (Int32)AOIndx[1];
                                m_dataRow["P_UTIL"] = 0;
                                m_dataRow["P_SEQUENCE"] = 0;
                                m_dataRow["P_RESPONSE"] = 1;
                                m_dataRow["P_HIDE"] = pTitleHide;
                                m_datatable.Rows.Add(m_dataRow);
                            }
                            // Unlike pFlagGrid, this flag is cleared on the first qualifying poll
                            // even when RESP_SUM is off, so a summary row can never appear later.
                            pFlagGridresp = false;
                        }

                        // PERF_SING governs the single response rows too. These rows have no
                        // "(U/C)" suffix.
                        if (ReportContent("PERF_SING", pParamList))
                        {
                            m_dataRow = m_datatable.NewRow();
                            m_dataRow["P_NODE_TITLE"] = (string)AOIndx[37120];
                            m_dataRow["P_TITLE"] = (string)AOIndx[1330];
                            m_dataRow["P_NODE_ID"] = (Int32)AOIndx[1536];
                            m_dataRow["P_ID"] = (Int32)AOIndx[1];
                            m_dataRow["P_UTIL"] = 0;
                            m_dataRow["P_SEQUENCE"] = 0;
                            m_dataRow["P_RESPONSE"] = 1;
                            m_dataRow["P_HIDE"] = pTitleHide;
                            m_datatable.Rows.Add(m_dataRow);
                        }
                    }
                }


            }
            

            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }



        /// <summary>
        /// Builds HT_REPORTSTAT, the header table of name, time range and title. iInitType 1 adds
        /// one row per requested node. Types 2, 3 and 4 add a single row each. Any other type
        /// leaves the table empty.
        /// </summary>
        private void GetReportData(int iInitType, int iReportType)
        {
            string pReportTitle = "";

            // Without a REPORTTITLE parameter the title is picked by iReportType 1 to 6. Other
            // types keep whatever getRunParameter left in the variable.
            if (!getRunParameter("REPORTTITLE", out pReportTitle, pParamList))
            {
                switch (iReportType)
                {
                    case 1:
                        pReportTitle = "Performance Single Report";
                        break;
                    case 2:
                        pReportTitle = "Performance Group Report";
                        break;
                    case 3:
                        pReportTitle = "Netflow Single Report";
                        break;
                    case 4:
                        pReportTitle = "Availability Group Report";
                        break;
                    case 5:
                        pReportTitle = "Node Basic Inventory Report";
                        break;
                    case 6:
                        pReportTitle = "Business Process Monitoring Report";
                        break;

                }
            }



            String pIDLIST = "";

            getRunParameter("IDLIST", out pIDLIST, pParamList);

            // An empty IDLIST falls back to the slmgroupid parameter, which later decides between
            // "All Groups" and a named group.
            if (pIDLIST == "")
            {
                getRunParameter("slmgroupid", out pIDLIST, pParamList);
            }


            String[] pIDLIST2 = pIDLIST.Split(',');

            m_datatable = new DataTable("HT_REPORTSTAT");
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_STARTTIME", typeof(string));
            m_datatable.Columns.Add("P_ENDTIME", typeof(string));
            m_datatable.Columns.Add("P_REPORTTITLE", typeof(string));






            if (iInitType == 1)
            {
                AttrVector aNameID = new AttrVector();
                AttrGetFilter ag = new AttrGetFilter();
                AttrCndFilter ac = new AttrCndFilter();
                int pIDLIST2int;
                // Every piece must parse as an integer, so an empty list throws here for iInitType
                // 1.
                for (pIDLIST2int = 0; pIDLIST2int <= pIDLIST2.GetUpperBound(0); pIDLIST2int++)
                {
                    aNameID.push_back(Convert.ToInt32(pIDLIST2[pIDLIST2int]));
                }

                ag.ObjectType = 8192;
                ag.Props(16, 1329);
                ac[1].eq(aNameID);
                // Properties 16 and 1329 are read for objects of type 8192 whose property 1 is
                // among the requested ids.
                AttrVector avNodes = srv.get(ag, ac);

                foreach (AttrObject AOIndx in avNodes)
                {
                    m_dataRow = m_datatable.NewRow();
                    // GetUpperBound(0) of 0 means the list had a single id. With several ids,
                    // every returned node adds a row named "Multi nodes".
                    if (pIDLIST2.GetUpperBound(0) == 0)
                    {
                        // The name is property 1329 unless it is empty, in which case property 16
                        // is used.
                        if ((string)AOIndx[1329] == "")
                        {
                            m_dataRow["P_NAME"] = (string)AOIndx[16];
                        }
                        else
                        {
                            m_dataRow["P_NAME"] = (string)AOIndx[1329];
                        }
                    }
                    else
                    {
                        m_dataRow["P_NAME"] = "Multi nodes";
                    }

                    // Times are stored as strings from Date2String of the local start and end
                    // times, not as DateTime columns.
                    m_dataRow["P_STARTTIME"] = Date2String(StartTimeLocal);
                    m_dataRow["P_ENDTIME"] = Date2String(EndTimeLocal);
                    m_dataRow["P_REPORTTITLE"] = pReportTitle;
                    m_datatable.Rows.Add(m_dataRow);
                }
            }
            else
                if (iInitType == 2)
                {
                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_NAME"] = "N/A";
                    m_dataRow["P_STARTTIME"] = Date2String(StartTimeLocal);
                    m_dataRow["P_ENDTIME"] = Date2String(EndTimeLocal);
                    m_dataRow["P_REPORTTITLE"] = pReportTitle;
                    m_datatable.Rows.Add(m_dataRow);
                }
                else if (iInitType == 3)
                {
                    m_dataRow = m_datatable.NewRow();
                    // pIDLIST is empty here only when both IDLIST and slmgroupid were empty.
                    // Otherwise it must be one integer for GroupName.
                    if (pIDLIST == "")
                    {
                        m_dataRow["P_NAME"] = "All Groups";
                    }
                    else
                    {
                        m_dataRow["P_NAME"] = GroupName(Convert.ToInt32(pIDLIST));
                    }

                    m_dataRow["P_STARTTIME"] = Date2String(StartTimeLocal);
                    m_dataRow["P_ENDTIME"] = Date2String(EndTimeLocal);
                    m_dataRow["P_REPORTTITLE"] = pReportTitle;
                    m_datatable.Rows.Add(m_dataRow);
                }
                else if (iInitType == 4)
                {
                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_NAME"] = "All nodes";
                    // This row shows "n/a" in place of a time range.
                    m_dataRow["P_STARTTIME"] = "n/a";
                    m_dataRow["P_ENDTIME"] = "n/a";
                    m_dataRow["P_REPORTTITLE"] = pReportTitle;
                    m_datatable.Rows.Add(m_dataRow);
                }


            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

    }

}
