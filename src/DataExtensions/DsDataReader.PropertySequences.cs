/*
 * Builds report tables from monitoring data for three kinds of subreport. Each method fills a new
 * DataTable in m_datatable, adds it to m_dataset and sets m_ie to an enumerator over its rows, so
 * each call overwrites m_datatable and m_ie while m_dataset keeps every table added.
 * GetPropertyDataSetSingle reads entries made of a poll reference id and property ids. It compares
 * each property's archived series with a threshold built from run parameters and the poll's detail
 * properties, and emits rows only for series that break it. GetNodesWithMOProperties lists
 * serial-numbered category-5 subtypes of the nodes reached from one node id through its groups.
 * GetSequenceDataSetSingle emits every archived value of every observed property of the listed
 * nodes or groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Microsoft.ReportingServices.DataProcessing;

using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
  public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
	{
    /// <summary>
    /// Database information for a property history based graph (list or graph).
    /// Compare the property values to the configured threshold and supply
    /// the data to the result sets.
    /// </summary>
    private void GetPropertyDataSetSingle( int grphI, string subReportId)
    {
      // The subreport id is appended to the table name, e.g. "HT_PROPSEQSINGLE" for "SINGLE", so
      // tables from different subreports don't collide in m_dataset, which throws on a duplicate
      // table name.
      m_datatable = new DataTable("HT_PROPSEQ" + subReportId);
      m_datatable.Columns.Add("P_NODENAME", typeof(string));
      m_datatable.Columns.Add("P_NAME", typeof(string));
      m_datatable.Columns.Add("P_PROPNAME", typeof(string));
      m_datatable.Columns.Add("P_PROPDESCR", typeof(string));
      m_datatable.Columns.Add("P_ID", typeof(string));
      m_datatable.Columns.Add("P_TIMESTAMP", typeof(System.DateTime));
      m_datatable.Columns.Add("P_VALUE", typeof(double));
      m_datatable.Columns.Add("P_MAXIMUM", typeof(double));
      m_datatable.Columns.Add("P_MINIMUM", typeof(double));
      m_datatable.Columns.Add("P_AVERAGE", typeof(double));
      m_datatable.Columns.Add("P_SUM", typeof(double));
      m_datatable.Columns.Add("P_THRESHOLD", typeof(double));
      m_datatable.Columns.Add("P_OPERATOR", typeof(string));
      m_datatable.Columns.Add("P_COLOR", typeof(string));
      m_datatable.Columns.Add("P_SEVERITY", typeof(string));
      m_datatable.Columns.Add("P_UNIT", typeof(string));
      m_datatable.Columns.Add("P_DIAGRAMCOUNT", typeof(int));
      m_datatable.Columns.Add("P_SUBTYPE_AS_STRING", typeof(string));
      m_datatable.Columns.Add("P_VIOLATIONINTERVAL", typeof(double));
      m_datatable.Columns.Add("P_HIDE", typeof(bool));

      string dlist = "";

      // A global IDLIST holds a group id that GetIdlistbyGroupId turns into an entry list, and
      // Convert.ToInt32 throws if it isn't an integer. Without it the list comes from IDLIST plus
      // the graph index. For graph 0 only, DYNAMICIDLIST set to "1" replaces that list with
      // GetDynamicIdList(0).
      if (getRunParameter("IDLIST", out dlist, pParamList))
      {
        dlist = GetIdlistbyGroupId(Convert.ToInt32(dlist));
      }
      else
      {
        getRunParameter("IDLIST" + grphI, out dlist, pParamList);
        if (grphI == 0)
        {
          string dynamic_id_list = "";
          if (getRunParameter("DYNAMICIDLIST", out dynamic_id_list, pParamList))
          {
            if (dynamic_id_list == "1")
            {
              dlist = GetDynamicIdList(0);
            }
          }
        }
      }

      string displist = "";
      string mergeProps = "";
      string dispAllinOne = "";
      string graphType = "";

      // Per-graph parameters carry the graph index as a suffix, e.g. "mergeProps2" for grphI 2.
      getRunParameter("dispList" + grphI, out displist, pParamList);
      getRunParameter("mergeProps" + grphI, out mergeProps, pParamList);
      getRunParameter("dispAllinOne" + grphI, out dispAllinOne, pParamList);
      getRunParameter("graphtype" + grphI, out graphType, pParamList);

      // A suppressed call still adds an empty table, so the subreport finds its table but gets no
      // rows.
      bool suppressData = false;

      if (subReportId == "GRPLST" || subReportId == "LISTOL")
      {
        if (displist == "0")
        {
          suppressData = true;
        }
      }

      // For graph types other than "3", the four layouts split the "0"/"1" combinations of
      // mergeProps and dispAllinOne. Both "1" selects ALN1MP, "0" and "1" selects ALN1MO, "1" and
      // "0" selects MRGPRP, and both "0" selects SINGLE. PIECHT is always suppressed here.
      if (graphType != "3")
      {
        if (subReportId == "ALN1MP")
        {
          if (mergeProps == "0" || dispAllinOne == "0")
          {
            suppressData = true;
          }
        }

        if (subReportId == "ALN1MO")
        {
          if (mergeProps == "1" || dispAllinOne == "0")
          {
            suppressData = true;
          }
        }

        if (subReportId == "MRGPRP")
        {
          if (mergeProps == "0" || dispAllinOne == "1")
          {
            suppressData = true;
          }
        }

        if (subReportId == "SINGLE")
        {
          if (mergeProps == "1" || dispAllinOne == "1")
          {
            suppressData = true;
          }
        }

        if (subReportId == "PIECHT")
        {
          suppressData = true;
        }
      }
      else
      {
        // With graph type "3", only PIECHT, LISTOL and GRPLST get data; the two lists remain
        // suppressed when dispList is "0".
        if (subReportId != "PIECHT" && subReportId != "LISTOL" && subReportId != "GRPLST")
        {
          suppressData = true;
        }
      }

      double maxViolationIntvl = 300.0;
      string maxValIntvl = getReportParValueFromDB("maxViolationIntvl");
      if (maxValIntvl != "") 
      {
        maxViolationIntvl = Convert.ToDouble(maxValIntvl);
      }

      if (!suppressData)
      {
        // An empty entry list gives an empty table.
        if (dlist != "")
        {
          // Each comma-separated entry is "pollref;prop;prop…". For example, "12;5;7,13;5" asks
          // for properties 5 and 7 of poll reference 12 and property 5 of poll reference 13.
          string[] splittedlist = dlist.Split(new char[] { ',' });

          // get only threshold violations has to be considered?
          string onlyThrshldViol;
          getRunParameter("onlyThrshldViol" + grphI, out onlyThrshldViol, pParamList);

          bool constrThrshldViol = false;
          // Only the exact value "1" restricts output to violating values.
          if (onlyThrshldViol == "1")
          {
            constrThrshldViol = true;
          }

          // The pre-check loop sets thrshldViol and row emission requires it. It is reset after
          // every property, including the skip path, so one property's violation never lets the
          // next property through.
          bool thrshldViol = false;
          // Counts, across all entries, the properties that wrote more than one row; it feeds
          // P_DIAGRAMCOUNT.
          int diagramcount = 0;

          object[] poll_ref = new object[1];

          // One connection serves every poll reference lookup in the loop below.
          SharedBuffer sb = SharedBufferFactory.connect(srv, "SharedBufferServerPoll");

          for (int index = 0; index <= splittedlist.GetUpperBound(0); index++)
          {
            string splid = splittedlist[index];
            string[] splprop = splid.Split(new char[] { ';' });

            // poll ref id is the first id
            int pollref = Convert.ToInt32(splprop[0]);

            string psubtype_as_string = "";
            // Called for each poll reference before propIds2Units is read for its properties.
            setMappedUnitsByPollref(pollref);

            // Keys are pollref + "_" + property id, e.g. "12_5". Each value starts with the
            // configured severity plus operator -1 and threshold -1, which later mean no threshold
            // was found.
            IDictionary<string, CompareValues> properties_thresholdViol = new Dictionary<string, CompareValues>();
            #region get all operator and thresholds outside of for loop
            string clpropertyIdlist = "";
            getRunParameter("clpropertyidlist", out clpropertyIdlist, pParamList);
            string[] splitted_clpropertyIdlist = clpropertyIdlist.Split(new char[] { ',' });
            string severityIdlist = "";
            getRunParameter("severityidlist", out severityIdlist, pParamList);
            string[] splitted_severityIdlist = severityIdlist.Split(new char[] { ',' });

            // The two run parameters are parallel by position: the i-th severity belongs to the
            // i-th property id. For a repeated property id, only the first severity is kept.
            for (int i = 0; i <= splitted_severityIdlist.GetUpperBound(0); i++)
            {
              if (!properties_thresholdViol.ContainsKey(pollref + "_" + splitted_clpropertyIdlist[i].Trim()))
              {
                CompareValues compVal = new CompareValues();
                compVal.severity = (SEVERITY)Convert.ToInt32(splitted_severityIdlist[i]);
                compVal.operatorId = (OPERATOR)(-1);
                compVal.thresholdValue = -1.0;
                properties_thresholdViol.Add(pollref + "_" + splitted_clpropertyIdlist[i].Trim(), compVal);
              }
            }

            #endregion

            // get the poll reference
            AttrVector pollref_res = new AttrVector();
            AttrGetFilter srchVectorPollRef = new AttrGetFilter();
            AttrCndFilter cndPollRef = new AttrCndFilter();

            srchVectorPollRef.Props(1, new ValueType[] { PollObject._NODENAME, 
                                                         PollObject._CLASS, 
                                                         PollObject._NODEREF, 
                                                         PollObject._POLLADR, 
                                                         PollObject.__DETPROP, 
                                                         PollObject._SUBTYPE_AS_STRING});
            // Fetches the single poll object with this id, including its detail properties and
            // subtype string.
            cndPollRef[PollObject._ID].eq(pollref);
            pollref_res = sb.get_objects(0, srchVectorPollRef, cndPollRef);

            AttrObject aobj_poll = null;

            // An entry whose poll reference isn't found produces no rows.
            if (pollref_res.size() > 0)
            {
              aobj_poll = (AttrObject)pollref_res[0];
              psubtype_as_string = (string)aobj_poll[PollObject._SUBTYPE_AS_STRING];
              // From here on, pollref_res holds the poll object's detail properties rather than
              // the poll query result.
              pollref_res = (AttrVector)aobj_poll[PollObject.__DETPROP];

              // the name of the MO
              string strP_NAME = "";
              strP_NAME = getMOsP_NAME((string)aobj_poll[PollObject._CLASS], (string)aobj_poll[PollObject._POLLADR]);

              #region Get all thresholds corresponding to the properies

              // For each configured property, the operator comes from its detail property and the
              // threshold from its severity vector. An entry with exactly the configured severity
              // wins and stops the scan. Otherwise the threshold of the highest severity strictly
              // between 1 and the configured one is kept. E.g. configured 4 with entries 3→80 and
              // 2→90 gives 80, and an entry with severity 4 would override both.
              foreach (AttrObject aobj_detProp_item in pollref_res)
              {
                int idprop_thrsldvio = (Int32)aobj_detProp_item[DetailProp._PROPID];
                if (properties_thresholdViol.ContainsKey(pollref + "_" + idprop_thrsldvio))
                {
                  properties_thresholdViol[pollref + "_" + idprop_thrsldvio].operatorId = (OPERATOR)aobj_detProp_item[DetailProp._OPERATOR];
                  AttrVector severityVector = new AttrVector();
                  severityVector = (AttrVector)aobj_detProp_item[DetailProp._SEVERITY];
                  SEVERITY severityOld = (SEVERITY)1;
                  for (int iSev = 0; iSev < severityVector.size(); iSev++)
                  {
                    AttrObject aobj_sev_item = (AttrObject)severityVector[iSev];

                    if (properties_thresholdViol[pollref + "_" + idprop_thrsldvio].severity == (SEVERITY)aobj_sev_item[SeverityObject._SEVERITY])
                    {
                      properties_thresholdViol[pollref + "_" + idprop_thrsldvio].thresholdValue = (double)(aobj_sev_item[SeverityObject._THRESHOLDVALUE]);
                      break;
                    }

                    if ((int)(SEVERITY)aobj_sev_item[SeverityObject._SEVERITY] > (int)severityOld && (int)(SEVERITY)aobj_sev_item[SeverityObject._SEVERITY] < (int)properties_thresholdViol[pollref + "_" + idprop_thrsldvio].severity)
                    {
                      severityOld = (SEVERITY)aobj_sev_item[SeverityObject._SEVERITY];
                      properties_thresholdViol[pollref + "_" + idprop_thrsldvio].thresholdValue = (double)(aobj_sev_item[SeverityObject._THRESHOLDVALUE]);
                    }
                  }
                }
              }

              #endregion

              poll_ref[0] = pollref;

              // Property ids start at the entry's second field; the id 4711 is skipped and
              // produces no rows.
              for (int j = 1; j <= splprop.GetUpperBound(0); j++)
              {
                int property_ref = Convert.ToInt32(splprop[j]);

                if (property_ref != 4711)
                {
                  bool isProcent = false;
                  string punit = "";

                  if (propIds2Units.ContainsKey(property_ref))
                  {
                    punit = propIds2Units[property_ref];
                  }

                  // Only the unit "%" enables the 0..maxPercentageValue range filter on values.
                  if (punit == "%")
                  {
                    isProcent = true; 
                  }

                  // default threshold corresponding to the specified property (field)
                  double property_thrsldOp_value = 0.0;
                  string property_thrsldOp_color = "";
                  string property_thrsldOp_severity = "";
                  OPERATOR operat = (OPERATOR)(-1);
                  // specPropThrViol decides whether values are compared with a threshold; it is
                  // true only when the property is in the configured list.
                  bool specPropThrViol = properties_thresholdViol.ContainsKey(pollref + "_" + property_ref);

                  if (specPropThrViol)
                  {
                    property_thrsldOp_value = properties_thresholdViol[pollref + "_" + property_ref].thresholdValue;
                    operat = properties_thresholdViol[pollref + "_" + property_ref].operatorId;
                    // Maps the configured severity to the colour and label written to P_COLOR and
                    // P_SEVERITY; other severities leave both empty.
                    switch (properties_thresholdViol[pollref + "_" + property_ref].severity)
                    {
                      case (SEVERITY)1:
                        property_thrsldOp_color = "red";
                        property_thrsldOp_severity = "Fatal";
                        break;
                      case (SEVERITY)2:
                        property_thrsldOp_color = "yellow";
                        property_thrsldOp_severity = "Critical";
                        break;
                      case (SEVERITY)3:
                        property_thrsldOp_color = "magenta";
                        property_thrsldOp_severity = "Minor";
                        break;
                      case (SEVERITY)4:
                        property_thrsldOp_color = "blue";
                        property_thrsldOp_severity = "Warning";
                        break;
                      case (SEVERITY)5:
                        property_thrsldOp_color = "cyan";
                        property_thrsldOp_severity = "Harmless";
                        break;
                      case (SEVERITY)6:
                        property_thrsldOp_color = "LawnGreen";
                        property_thrsldOp_severity = "Normal";
                        break;
                      // Severity 7 disables the comparison but sets thrshldViol. Every value of
                      // the property is then emitted with threshold 0, an empty operator and a
                      // zero violation interval.
                      case (SEVERITY)7:
                        property_thrsldOp_color = "gray";
                        property_thrsldOp_severity = "None";
                        property_thrsldOp_value = 0.0;
                        specPropThrViol = false;
                        thrshldViol = true;
                        break;
                      default:
                        break;
                    }
                  }
                  // If the detail properties gave no operator or the severity vector gave no
                  // threshold, nothing is compared. The property then yields rows only if severity
                  // 7 already set thrshldViol.
                  if (operat == (OPERATOR)(-1) || property_thrsldOp_value == -1)
                  {
                    specPropThrViol = false;
                  }

                  string severityType = "";
                  // calculate the different values
                  int aggregateMode = 0;
                  // aggregateMode comes back as the attribute index read from each archive item.
                  // Max, min, average and sum are computed before the override below and are
                  // written unchanged to every row.
                  AttrVector seqResult = getArchiveSeries(pollref, property_ref, out aggregateMode, true);
                  double maxValue = getAggregatedValue(DataArchiveObject._MAXIMUM, property_ref, seqResult, isProcent);
                  double minValue = getAggregatedValue(DataArchiveObject._MINIMUM, property_ref, seqResult, isProcent);
                  double avgValue = getAggregatedValue(DataArchiveObject._AVG, property_ref, seqResult, isProcent);
                  double sumValue = getAggregatedValue(DataArchiveObject._SUM, property_ref, seqResult, isProcent);
                  // When aggrModeHist is 1, the unit isn't "B" and the series holds more than
                  // maxNHistValues items, values are read from the maximum column instead.
                  if (aggrModeHist == 1 && punit != "B" && maxNHistValues < seqResult.Count)
                  {
                    aggregateMode = DataArchiveObject._MAXIMUM;
                  }

                  bool updateNeeded = false;

                  // Stops at the first value that breaks the threshold and leaves its operator
                  // text in severityType for P_OPERATOR. A series with no violation leaves
                  // thrshldViol false, so the property gives no rows.
                  if (specPropThrViol)
                  {
                    foreach (AttrObject aobj_item in seqResult)
                    {
                      // Items without a value are skipped here as in the loop that emits the rows.
                      if (aobj_item[aggregateMode] == null || !aobj_item[aggregateMode].GetType().IsValueType) continue;
                      double seqValue = (double)aobj_item[aggregateMode];

                      switch (operat)
                      {
                        case (OPERATOR)(0): // >
                          if (seqValue > property_thrsldOp_value)
                          {
                            thrshldViol = true;
                            severityType = ">";
                          }
                          break;
                        case (OPERATOR)(1): // >=
                          if (seqValue >= property_thrsldOp_value)
                          {
                            thrshldViol = true;
                            severityType = ">=";
                          }
                          break;
                        case (OPERATOR)(2): // <
                          if (seqValue < property_thrsldOp_value)
                          {
                            thrshldViol = true;
                            severityType = "<";
                          }
                          break;
                        case (OPERATOR)(3): // <=
                          if (seqValue <= property_thrsldOp_value)
                          {
                            thrshldViol = true;
                            severityType = "<=";
                          }
                          break;
                        default:
                          break;
                      }

                      if (thrshldViol) break;
                    }
                  }

                  #region Prop-1_2
                  string proper_get = "";
                  string propername = "";
                  // Property 1597 gets a fixed label; every other property is named from its
                  // DetailProp class.
                  if (property_ref != 1597)
                  {
                    string getIn = punit;
                    // The unit is appended only for ids above 13000. E.g. class "Traffic" with
                    // unit "kB" and id 13001 gives "Traffic in kB"; lower ids or an empty unit
                    // give the class alone. P_PROPDESCR always gets the bare class.
                    if (property_ref <= 13000) 
                    {
                      getIn = "";
                    }

                    // The search objects are reused for this DetailProp query; the next entry
                    // creates fresh ones for its poll lookup.
                    srchVectorPollRef.clear();
                    cndPollRef.clear();
                    srchVectorPollRef.ObjectType = DetailProp._typedefID;
                    srchVectorPollRef.Props(1, new ValueType[] { DetailProp._CLASS, 
                                                                 DetailProp._PROPNAME });
                    cndPollRef[DetailProp._POLLREF].eq(pollref);
                    cndPollRef[DetailProp._PROPID].eq(property_ref);

                    AttrVector detPropResult = srv.get(srchVectorPollRef, cndPollRef);

                    if (detPropResult.Count > 0)
                    {
                      AttrObject aobj_detProp = (AttrObject)detPropResult[0];
                      if (getIn != "")
                      {
                        proper_get = (string)aobj_detProp[DetailProp._CLASS] + " in " + getIn;
                      }
                      else
                      {
                        proper_get = (string)aobj_detProp[DetailProp._CLASS];
                      }
                      propername = (string)aobj_detProp[DetailProp._CLASS];
                    }
                    else
                    {
                      // A property with no DetailProp record under this poll reference gives no
                      // rows at all; "continue" skips to the next property id in the entry, which
                      // must not inherit this property's violation flag.
                      thrshldViol = false;
                      continue;
                    }
                  }

                  else
                  {
                    proper_get = "Response Time";
                    propername = "Response Time";

                  }
                  #endregion

                  if (thrshldViol)
                  {
                    bool firstOut = true;
                    int sequence = 0;
                    // Counts every item, including skipped ones, so seqResult[position + 1] is the
                    // item that follows the current one in the series.
                    int position = -1;
                    foreach (AttrObject aobj_item in seqResult)
                    {

                      position++;
                      if (aobj_item[aggregateMode] != null && aobj_item[aggregateMode].GetType().IsValueType)
                      {
                        double seqValue = (double)aobj_item[aggregateMode];

                        if (specPropThrViol)
                        {
                          // Each value is compared again. updateNeeded marks a violating value,
                          // and when onlyThrshldViol is "1" non-violating values are skipped.
                          updateNeeded = false;
                          switch (operat)
                          {
                            case (OPERATOR)(0): // >
                              if (seqValue > property_thrsldOp_value)
                              {
                                updateNeeded = true;
                              }
                              break;
                            case (OPERATOR)(1): // >=
                              if (seqValue >= property_thrsldOp_value)
                              {
                                updateNeeded = true;
                              }
                              break;
                            case (OPERATOR)(2): // <
                              if (seqValue < property_thrsldOp_value)
                              {
                                updateNeeded = true;
                              }
                              break;
                            case (OPERATOR)(3): // <=
                              if (seqValue <= property_thrsldOp_value)
                              {
                                updateNeeded = true;
                              }
                              break;
                            default:
                              break;
                          }
                          if (!updateNeeded && constrThrshldViol) continue;
                        }
                        else
                        {
                          updateNeeded = false;
                        }

                        // sequence counts rows written for this property so far, so a zero value
                        // is written only as the property's first row.
                        if (seqValue != 0.0 || sequence == 0 || sequence == seqResult.size())
                        {
                          m_dataRow = m_datatable.NewRow();
                          // The string is converted to 0.0 by the double column; it stays as the
                          // interval of non-violating rows.
                          m_dataRow["P_VIOLATIONINTERVAL"] = "0.0";
                          double propertyvalue = seqValue;
                          // Percentage values below 0 or above maxPercentageValue are dropped: the
                          // row is created but never added.
                          if (!isProcent || !(propertyvalue < 0.0) && !(propertyvalue > maxPercentageValue))
                          {
                            // P_VALUE always needs a numerical value
                            m_dataRow["P_VALUE"] = propertyvalue;
                            m_dataRow["P_MAXIMUM"] = maxValue;
                            m_dataRow["P_MINIMUM"] = minValue;
                            m_dataRow["P_AVERAGE"] = avgValue;
                            m_dataRow["P_SUM"] = sumValue;
                            if (updateNeeded)
                            {
                              double violationInt = 0.0;
                              // The interval is the gap to the next archive item in seconds,
                              // OADate days times 86400. E.g. items 5 minutes apart give 300. The
                              // last item keeps 0.
                              if (position < seqResult.size() - 1)
                              {
                                AttrObject aobj_item2 = (AttrObject)seqResult[position + 1];
                                violationInt = 24 * 3600 * (((System.DateTime)aobj_item2[DataArchiveObject._TIMESTAMP]).ToOADate() - ((System.DateTime)aobj_item[DataArchiveObject._TIMESTAMP]).ToOADate());
                              }

                              // Caps the gap at maxViolationIntvl when that is positive. A
                              // 600-second gap with the default gives 300; a cap of 0 or less
                              // leaves it uncapped.
                              violationInt = violationInt > maxViolationIntvl && maxViolationIntvl > 0.0 ? maxViolationIntvl : violationInt;
                              m_dataRow["P_VIOLATIONINTERVAL"] = violationInt;
                            }
                            m_dataRow["P_UNIT"] = punit;
                            DateTime localTime = (DateTime)aobj_item[DataArchiveObject._TIMESTAMP];
                            m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(localTime);
                            m_dataRow["P_NODENAME"] = (string)aobj_poll[PollObject._NODENAME];
                            m_dataRow["P_NAME"] =  strP_NAME;
                            m_dataRow["P_SUBTYPE_AS_STRING"] = psubtype_as_string;
                            m_dataRow["P_PROPNAME"] = proper_get;
                            m_dataRow["P_PROPDESCR"] = propername;
                            m_dataRow["P_ID"] = splprop[0] + "_" + splprop[j];
                            m_dataRow["P_THRESHOLD"] = property_thrsldOp_value;
                            m_dataRow["P_OPERATOR"] = severityType;
                            m_dataRow["P_COLOR"] = property_thrsldOp_color;
                            m_dataRow["P_SEVERITY"] = property_thrsldOp_severity;

                            // diagramcount rises once per property, on its second written row, so
                            // single-row properties don't count.
                            if (sequence > 0)
                            {
                              if (firstOut)
                              {
                                diagramcount++;
                                firstOut = false;
                              }
                            }

                            // points to the next pie chart
                            if (sequence > 0)
                            {
                              // Groups properties by five per diagram. The first property's rows
                              // get (0)/5+1 = 1 and (1−1)/5+1 = 1. The sixth property's first row
                              // gets 5/5+1 = 2, and its later rows get (6−1)/5+1 = 2.
                              m_dataRow["P_DIAGRAMCOUNT"] = (diagramcount - 1) / 5 + 1;
                            }
                            else
                            {
                              m_dataRow["P_DIAGRAMCOUNT"] = (diagramcount) / 5 + 1;
                            }
                            m_datatable.Rows.Add(m_dataRow);
                            sequence++;
                          }
                        }
                      }
                    }
                  }
                  // Cleared so the next property starts without a violation.
                  thrshldViol = false;
                }
              }
            }
          }
        }
      }
      // Added even when suppressed or empty, so m_ie is always set to this table's rows.
      m_dataset.Tables.Add(m_datatable);
      m_ie = m_datatable.Rows.GetEnumerator();
    }

    /// <summary>
    /// Lists MO subtypes for nodes reached from one node id. Groups whose inner origin contains the
    /// id are collected, and nodes in those groups or in the id itself are fetched. Each node's
    /// location and maintenance text are extracted, and then each active category-5 subtype of
    /// those nodes with a serial number becomes a row.
    /// </summary>
    private void GetNodesWithMOProperties()
    {
      string dlist = "";

      getRunParameter("IDLIST", out dlist, pParamList);

      // IDLIST must be a single integer node id here; Convert.ToInt32 throws otherwise.
      int node_id = Convert.ToInt32(dlist);

      AttrVector parasub;

      m_datatable = new DataTable("HT_NODESWITHMOPROPERTIES");
      m_datatable.Columns.Add("P_NODE_TITLE", typeof(string));
      m_datatable.Columns.Add("P_CLASS", typeof(string));
      m_datatable.Columns.Add("P_POLLADR", typeof(string));
      m_datatable.Columns.Add("P_SYSLOCATION", typeof(string));
      m_datatable.Columns.Add("P_SLA", typeof(string));
      m_datatable.Columns.Add("P_MOSERIALNUMBER", typeof(string));
      m_datatable.Columns.Add("P_SOFTWAREREVISION", typeof(string));
      m_datatable.Columns.Add("P_MOOBJECTTYPE", typeof(string));
      m_datatable.Columns.Add("P_MONAME", typeof(string));
      m_datatable.Columns.Add("P_MOAUTONAME", typeof(string));
      m_datatable.Columns.Add("P_NODE", typeof(int));
      m_datatable.Columns.Add("P_LASTACTIVE", typeof(System.DateTime));

      AttrVector paraNodes = new AttrVector();
      AttrGetFilter filNodes = new AttrGetFilter();
      AttrCndFilter conNodes = new AttrCndFilter();

      #region Variables
      filNodes.Props(1, new ValueType[] { NodeObject._NODENAME, 
                                          NodeObject._CLASS, 
                                          NodeObject._POLLADR, 
                                          NodeObject._SYSLOCATION, 
                                          NodeObject._LASTACTIVE,  
                                          NodeObject.__DETPROP});
      paraNodes.clear();
      paraNodes.push_back(2);//MyNetwork - Container - PhoneHomeContainer  := connected classes to a node object type
      paraNodes.push_back(3);
      paraNodes.push_back(4);
      conNodes[1537].neq(paraNodes);

      SharedBuffer sbgroup = SharedBufferFactory.connect(srv, "SharedBufferServerGroup");
      AttrGetFilter srchVectorGroup = new AttrGetFilter();
      AttrCndFilter cndGroup = new AttrCndFilter();

      #endregion Variables
      // No attributes are listed; only each group's id is read below.
      srchVectorGroup.Props(1);
      // The group lookup matches on the node id alone.
      AttrVector groupOrigin = new AttrVector();
      groupOrigin.push_back(node_id);
      cndGroup[GroupObject._INNERORIGIN].contains(groupOrigin);

      AttrVector attrVectorGroup = new AttrVector();
      AttrVector groupAttrVector = sbgroup.get_objects(0, srchVectorGroup, cndGroup);
      foreach (AttrObject aobj_item_group in groupAttrVector)
			{
        attrVectorGroup.push_back((Int32)aobj_item_group[GroupObject._ID]);
			}
      // The node id itself is added so that nodes referencing it directly in their group reference
      // also match.
      attrVectorGroup.push_back(node_id);

      conNodes[NodeObject._GROUPREF].contains(attrVectorGroup);

      SBNode sbNode = SBNode.connect(srv);
      AttrVector returnVector = sbNode.get_objects(0, filNodes, conNodes);
      foreach (AttrObject nodesobj in returnVector)
      {
        string sysLocation = "";
        string slaText = "";

        parasub = (AttrVector)nodesobj[NodeObject.__DETPROP];

        // Scans the detail properties of the node: the first whose vector holds -9 supplies the
        // location, and the first matching -1 entry supplies the maintenance text. The inner loop
        // ends once both are found.
        foreach (AttrObject aobj_item in parasub)
        {
          AttrVector para = (AttrVector)aobj_item[DetailProp._VECTOROID];
          foreach (Int32 item in para) 
          {
            if (item == -9 && sysLocation.Length == 0)
            {
              sysLocation = (string)aobj_item[DetailProp._PROPNAME];
            }
            if (item == -1 && slaText.Length == 0)
            {
              string val = (string)aobj_item[DetailProp._PROPNAME];
              // The prefix test is case-insensitive and needs more than 11 characters, so a taken
              // value is never empty. For example, the prefix followed by "Gold" gives "Gold".
              if (val.Length > 11 && val.ToLower().Substring(0, 11) == "ciscomaint-")
              {
                slaText = val.Substring(11);
              }
            }
            if (sysLocation.Length > 0 && slaText.Length > 0)
            {
              break;
            }
          }            
        }
        // The found texts are stored in the node object's _UTCOFFSET and _PASSWD slots. The row
        // loop below reads them back as P_SYSLOCATION and P_SLA, and they stay empty strings when
        // nothing matched.
        nodesobj[NodeObject._UTCOFFSET] = sysLocation;
        nodesobj[NodeObject._PASSWD] = slaText;
      }

      #region Init, get Mosubtypes only
      paraNodes.clear();
      // Indexes the fetched nodes by id for the subtype loop; Add throws if the same node id
      // appears twice.
      IDictionary<int, AttrObject> sharedNodeObjects = new Dictionary<int, AttrObject>();
      foreach (AttrObject nodesobj in returnVector)
      {
        paraNodes.push_back((Int32)nodesobj[NodeObject._ID]);
        sharedNodeObjects.Add((Int32)nodesobj[NodeObject._ID], nodesobj);
      }

      filNodes.clear();
      filNodes.Props(1, new ValueType[] { SubTypeObject._TYPENAME,
                                          SubTypeObject._NAMINGATTR,
                                          SubTypeObject._NODEREF,
                                          37120,
                                          SubTypeObject.__DETPROP,
                                          SubTypeObject._CATEGORY});

      conNodes.clear();
      // Restricts subtypes to the fetched nodes, the active states parsed from "0,2", and category
      // 5.
      conNodes[SubTypeObject._NODEREF].eq(paraNodes);
      conNodes[SubTypeObject._ACTIVE].eq(getIdVctFstr("0,2", ",", false));
      AttrVector subTypeCategory = new AttrVector();
      subTypeCategory.push_back(5);  //MO
      conNodes[SubTypeObject._CATEGORY].contains(subTypeCategory);

      SBSubtype sbSubtype = SBSubtype.connect(srv);
      SharedObjectFilter filterQuery = sbSubtype.create_ObjectFilter(conNodes);
      // Results come sorted ascending by attribute 37120, then by attribute 1330.
      SharedObjectIndex queryIndex = filterQuery.create_ObjectIndex(37120, SORT.ASCENDING, NATIVE.SORT.NATIVE_SORT_ASCENT);
      queryIndex.push_sort(1330, SORT.ASCENDING, NATIVE.SORT.NATIVE_SORT_ASCENT);

      parasub = queryIndex.get_objects(0, filNodes, conNodes);

      #endregion Init, get Mosubtypes only

      AttrObject aobj_nodes_item = null;

      foreach (AttrObject aobj_item_sub in parasub)
      {

        // Every subtype's node reference comes from the fetched nodes, so the dictionary lookup
        // finds its node.
        aobj_nodes_item = sharedNodeObjects[(Int32)aobj_item_sub[SubTypeObject._NODEREF]];
        
        AttrVector paraDetProp = (AttrVector)aobj_item_sub[SubTypeObject.__DETPROP];
        string psn = "";
        string ctype = "";
        string sw_revision = "";
        // Serial number, object type and software revision are taken from the matching property
        // ids; a later duplicate overwrites an earlier one.
        foreach (AttrObject aobj_detProp_item in paraDetProp)
        {
          switch ((Int32)aobj_detProp_item[AttributeObject._PROPID])
          {
            case AttributeObject._SERIALNUMBER: // 5 serial number
              {
                psn = (string)aobj_detProp_item[DetailProp._PROPNAME];
                break;
              }
            case AttributeObject._TYPENAME: // 6 objecttype
              {
                ctype = (string)aobj_detProp_item[DetailProp._PROPNAME];
                break;

              }
            case AttributeObject._SOFTWAREEREVISION: // 8 software revision
              {
                sw_revision = (string)aobj_detProp_item[DetailProp._PROPNAME];
                break;

              }
              
         }
        }

        // Only subtypes with a serial number produce a row.
        if (psn != "")
        {
          m_dataRow = m_datatable.NewRow();
          m_dataRow["P_NODE"] = (Int32)aobj_item_sub[SubTypeObject._NODEREF];
          m_dataRow["P_NODE_TITLE"] = (string)aobj_nodes_item[NodeObject._NODENAME];
          m_dataRow["P_CLASS"] = (string)aobj_nodes_item[NodeObject._CLASS];
          m_dataRow["P_POLLADR"] = (string)aobj_nodes_item[NodeObject._POLLADR];
          m_dataRow["P_SYSLOCATION"] = (string)aobj_nodes_item[NodeObject._UTCOFFSET];
          m_dataRow["P_SLA"] = (string)aobj_nodes_item[NodeObject._PASSWD];
          m_dataRow["P_LASTACTIVE"] = (DateTime)aobj_nodes_item[NodeObject._LASTACTIVE];
          m_dataRow["P_MOSERIALNUMBER"] = psn;
          m_dataRow["P_MOOBJECTTYPE"] = ctype;
          m_dataRow["P_SOFTWAREREVISION"] = sw_revision;
          m_dataRow["P_MONAME"] = (string)aobj_item_sub[SubTypeObject._TYPENAME];
          m_dataRow["P_MOAUTONAME"] = (string)aobj_item_sub[SubTypeObject._NAMINGATTR];

          m_datatable.Rows.Add(m_dataRow);
        }
      }
      m_dataset.Tables.Add(m_datatable);
      m_ie = m_datatable.Rows.GetEnumerator();
    }


    /// <summary>
    /// Get all observed properties which belongs to the given poll reference/subtype 
    /// vector as measurement series.
    /// </summary>
    /// <param name="iInitType">determines whether the poll reference vector is given for the node or group</param>
    private void GetSequenceDataSetSingle(int iInitType)
    {
      // When ReportContent reports no "SEQ" content, every row is still emitted but with P_HIDE
      // true.
      bool hide = false;

      string dlist = "";
      getRunParameter("IDLIST", out dlist, pParamList);

      // An empty or "All" IDLIST is replaced by getAllHistGroupID's list.
      if (dlist == "" || dlist == "All")
        dlist = getAllHistGroupID();

      string[] splittedlist = dlist.Split(new char[] { ',' });

      m_datatable = new DataTable("HT_SEQSINGLE");
      m_datatable.Columns.Add("P_NAME", typeof(string));
      m_datatable.Columns.Add("P_ID", typeof(int));
      m_datatable.Columns.Add("P_NODE_ID", typeof(int));
      m_datatable.Columns.Add("P_TIMESTAMP", typeof(System.DateTime));
      m_datatable.Columns.Add("P_VALUE", typeof(double));
      m_datatable.Columns.Add("P_HIDE", typeof(bool));

      if (!ReportContent("SEQ", pParamList))
      {
        hide = true;
      }

      SharedBuffer sb = SharedBufferFactory.connect(srv, "SharedBufferServerPoll");

      for (int index = 0; index <= splittedlist.GetUpperBound(0); index++)
      {

        #region get poll refs
        // get poll references per node id
        AttrGetFilter srchVectorPollRef = new AttrGetFilter();
        AttrCndFilter cndPollRef = new AttrCndFilter();

        AttrGetFilter srchVectorPollRef2 = new AttrGetFilter();
        AttrCndFilter cndPollRef2 = new AttrCndFilter();
    
        srchVectorPollRef.Props(1, new ValueType[] { PollObject._NODENAME, 
                                                     PollObject._CLASS,
                                                     PollObject._NODEREF,
                                                     PollObject._POLLADR });

        // With iInitType 1 each list entry is a node id matched on the node reference. With 2 it
        // is a group id matched in the inner origin. Both require an active poll that uses poll
        // results.
        if (iInitType == 1)
        {
          cndPollRef[PollObject._NODEREF].eq(Convert.ToInt32(splittedlist[index]));
          cndPollRef[PollObject._ACTIVE].eq(PollObject.ACT_POLL);
          cndPollRef[PollObject._USEPOLLRESULT].eq(PollObject.USE_POLLRESULT);
        }
        else if (iInitType == 2)
        {
          // for group id 
          cndPollRef[PollObject._INNERORIGIN].contains
                     (Convert.ToInt32(splittedlist[index]));
          cndPollRef[PollObject._ACTIVE].eq(PollObject.ACT_POLL);
          cndPollRef[PollObject._USEPOLLRESULT].eq(PollObject.USE_POLLRESULT);
        }

        // For an iInitType other than 1 or 2, no condition is set on this query.
        AttrVector resultList = sb.get_objects(0, srchVectorPollRef, cndPollRef);
        #endregion

        foreach (AttrObject aobj_item_1 in resultList)
        {
          Int32 pollreferenceId = (Int32)aobj_item_1[PollObject._ID];

          setMappedUnitsByPollref(pollreferenceId);

          // observed properties of the poll reference
          srchVectorPollRef.clear();
          cndPollRef.clear();
          srchVectorPollRef2.clear();
          cndPollRef2.clear();
          srchVectorPollRef.ObjectType = DetailProp._typedefID;
          // Joins the detail properties with type 64 objects on the property id, with the
          // condition that the property id is not 1573.
          srchVectorPollRef2.ObjectType = 64;
          cndPollRef[DetailProp._POLLREF].eq(pollreferenceId);
          cndPollRef2[DetailProp._PROPID].neq(1573);
          srchVectorPollRef.join(1041, DetailProp._PROPID, srchVectorPollRef2, DetailProp._PROPID, cndPollRef2, true);
          AttrVector pollresult = srv.get(srchVectorPollRef, cndPollRef);

          string nodename = "";
          nodename = (string)aobj_item_1[PollObject._NODENAME];

          // getting the name of the MO
          string strP_NAME = "";
          strP_NAME = getMOsP_NAME((string)aobj_item_1[PollObject._CLASS], (string)aobj_item_1[PollObject._POLLADR]);

          foreach (AttrObject aobj_item_2 in pollresult)
          {
            int prIndex = (Int32)aobj_item_2[DetailProp._PROPID];
            int aggregateMode = 0;
            AttrVector resultVectorSeq = getArchiveSeries(pollreferenceId, prIndex, out aggregateMode, false);
            
            // Every archived value with a value-type entry in the aggregateMode column becomes a
            // row; null or non-value entries are skipped.
            foreach (AttrObject aobj_item in resultVectorSeq)
            {
              if (aobj_item[aggregateMode] != null && aobj_item[aggregateMode].GetType().IsValueType)
              {
                double propertyValue = (double)aobj_item[aggregateMode];

                m_dataRow = m_datatable.NewRow();
                string propunit = "";
                bool isProcent = false;
                
                if (propIds2Units.ContainsKey(prIndex))
                  propunit = propIds2Units[prIndex];

                if (propunit == "%")
                  isProcent = true;

                // Same range rule as in GetPropertyDataSetSingle: percentage values outside
                // 0..maxPercentageValue are not added.
                if (!isProcent || !(propertyValue < 0.0) && !(propertyValue > maxPercentageValue) )
                {
                  m_dataRow["P_VALUE"] = propertyValue;
                  System.DateTime localTime = (DateTime)aobj_item[DataArchiveObject._TIMESTAMP];
                  m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(localTime);
                  string propertyname = (string)aobj_item_2[DetailProp._CLASS];

                  // Group mode prefixes the node name, since several nodes share one table.
                  if (iInitType == 2)
                  {
                    m_dataRow["P_NAME"] = nodename + " " + strP_NAME + " " + propertyname;
                  }
                  else
                  {
                    m_dataRow["P_NAME"] = strP_NAME + " " + propertyname;
                  }
                  // P_ID is the DetailProp record id, not the poll reference.
                  m_dataRow["P_ID"] = (Int32)aobj_item_2[DetailProp._ID];

                  m_dataRow["P_NODE_ID"] = (Int32)aobj_item_1[PollObject._NODEREF];
                  m_dataRow["P_HIDE"] = hide;
                  m_datatable.Rows.Add(m_dataRow);
                }
              }
            }
          }
        }
      }
      // The table is added even when no poll references matched.
      m_dataset.Tables.Add(m_datatable);
      m_ie = m_datatable.Rows.GetEnumerator();
    }
  }
}
