/*
 * Builds two report tables from the schedule server's shared buffers and hands them to a
 * DsDataReader: an application and task overview with one row per task, and a schedule and task
 * overview with one row per schedule and task pair. Both public methods run in the same order:
 * create m_datatable with typed columns, fetch objects through attribute filters, fill rows
 * through the shared m_dataRow field, add the table to m_dataset and finally point m_ie at its
 * rows. They write the reader's fields directly, so a second call replaces m_datatable and m_ie
 * while the earlier table stays in m_dataset.
 */
using System;
using System.Data;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    internal static class DsScheduleServerReporting
    {
        #region Static Methods
        /// <summary>
        /// Fetches applications and tasks with no condition, then for each task scans all
        /// applications for the one whose NM.ID equals the task's application id; 50 tasks and 10
        /// applications make 500 comparisons. A task with no matching application still gets a row,
        /// with its application columns left DBNull.
        /// </summary>
        internal static void getApplicationTaskOverviewDataSet(DsDataReader dataReader)
        {
            // Replaces whatever table the reader held in m_datatable; an earlier table already
            // added to m_dataset stays there.
            dataReader.m_datatable = new DataTable(DsDBConstants.SQL_TABLENAME_APP_TASK_OVERVIEW);

            // Column types fix how cells are stored: ids and counts as Int32, times as DateTime
            // and the active flag as Boolean; any cell the loops below leave unset stays DBNull.
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_APPLICATION_ID, typeof(Int32));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_APPLICATION_NAME, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_APPLICATION_COUNT, typeof(Int32));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_APPLICATION_NEXT_EXECUTION, typeof(DateTime));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_APPLICATION_NEXT_TASK, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_ID, typeof(Int32));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_NAME, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_DESCRIPTION, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_ACTIVE, typeof(Boolean));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_LAST_EXECUTION, typeof(DateTime));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_NEXT_EXECUTION, typeof(DateTime));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_EXECUTION_LOG, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_OWNER, typeof(String));

            // Connects to the application server with the reader's srv handle; no condition is
            // passed to get_objects, so the query is not narrowed to particular applications and
            // the filter only limits which attributes come back.
            SharedBuffer scApplicationObjectSB = SharedBufferFactory.connect(dataReader.srv, DsDBConstants.SERVER_SC_APPLICATION);
            // set filter for getting data out of the SB
            AttrGetFilter scApplicationObjectFilter = new AttrGetFilter();
            scApplicationObjectFilter.Props(AttrID.NM_PROP_ID, AttrID.NM_PROP_OBJECT_NAME, DsDBConstants.PROP_SC_APPLICATION_TASK_COUNT, DsDBConstants.PROP_SC_APPLICATION_NEXT_TASK_NAME);
            AttrVector scApplicationObjectDataSet = scApplicationObjectSB.get_objects(filter: scApplicationObjectFilter);

            SharedBuffer scTaskObjectSB = SharedBufferFactory.connect(dataReader.srv, DsDBConstants.SERVER_SC_TASK);
            // set filter for getting data out of the SB
            AttrGetFilter scTaskObjectFilter = new AttrGetFilter();
            // The task's application id is in this list because the inner loop below reads it to
            // join each task to its application.
            scTaskObjectFilter.Props(AttrID.NM_PROP_ID, DsDBConstants.PROP_SC_TASK_APPLICATION_ID, AttrID.NM_PROP_OBJECT_NAME, DsDBConstants.PROP_SC_TASK_DESCRIPTION, DsDBConstants.PROP_SC_TASK_ACTIVE, DsDBConstants.PROP_SC_TASK_LAST_EXECUTION, DsDBConstants.PROP_SC_TASK_NEXT_EXECUTION, DsDBConstants.PROP_SC_TASK_EXECUTION_LOG, DsDBConstants.PROP_SC_TASK_OWNER_NAME);
            AttrVector scTaskObjectDataSet = scTaskObjectSB.get_objects(filter: scTaskObjectFilter);
            
            // iterate through dataset
            foreach (AttrObject task in scTaskObjectDataSet)
            {
                // m_dataRow is a reader field reused as the current row; each pass makes a fresh
                // row from the table's schema, so after the loop the field holds the last row.
                dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                // task application
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_ID] = (int)task[AttrID.NM_PROP_ID];
                // Attribute values come back as object and are cast to the column's type; an
                // absent int, bool or DateTime value, or one of another type, makes the cast
                // throw, which ends the method before the table reaches the dataset.
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_NAME] = (string)task[AttrID.NM_PROP_OBJECT_NAME];
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_DESCRIPTION] = (string)task[DsDBConstants.PROP_SC_TASK_DESCRIPTION];
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_ACTIVE] = (bool)task[DsDBConstants.PROP_SC_TASK_ACTIVE];
                // Times are converted with the reader's currentTimeZone.ToLocalTime before
                // storing, so the table holds the converted times rather than the values read from
                // the server.
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_LAST_EXECUTION] = dataReader.currentTimeZone.ToLocalTime((DateTime)task[DsDBConstants.PROP_SC_TASK_LAST_EXECUTION]);
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_NEXT_EXECUTION] = dataReader.currentTimeZone.ToLocalTime((DateTime)task[DsDBConstants.PROP_SC_TASK_NEXT_EXECUTION]);
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_EXECUTION_LOG] = (string)task[DsDBConstants.PROP_SC_TASK_EXECUTION_LOG];
                dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_OWNER] = (string)task[DsDBConstants.PROP_SC_TASK_OWNER_NAME];
                
                // append application data
                foreach(AttrObject applicationObject in scApplicationObjectDataSet)
                {
                    // Every application is compared and the loop does not stop at the first match,
                    // so if two applications shared an id the later one's values would overwrite
                    // the earlier ones in the same row.
                    if ((int)task[DsDBConstants.PROP_SC_TASK_APPLICATION_ID] == (int)applicationObject[AttrID.NM_PROP_ID])
                    {
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_APPLICATION_ID] = (int)applicationObject[AttrID.NM_PROP_ID];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_APPLICATION_NAME] = (string)applicationObject[AttrID.NM_PROP_OBJECT_NAME];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_APPLICATION_COUNT] = (int)applicationObject[DsDBConstants.PROP_SC_APPLICATION_TASK_COUNT];
                        // This cell is filled from the task's own next execution time, not from an
                        // application attribute, so each row shows the next run of that task.
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_APPLICATION_NEXT_EXECUTION] = dataReader.currentTimeZone.ToLocalTime((DateTime)task[DsDBConstants.PROP_SC_TASK_NEXT_EXECUTION]);
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_APPLICATION_NEXT_TASK] = (string)applicationObject[DsDBConstants.PROP_SC_APPLICATION_NEXT_TASK_NAME];                        
                    }
                }

                // The row joins the table only here, after task and application cells are set;
                // NewRow alone does not add it.
                dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
            }

            // finish data retrieval
            dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
            // The enumerator is taken last, after all rows are added and the table is in the
            // dataset, so it covers the finished set of rows.
            dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();
        }
        /// <summary>
        /// For each schedule, looks up its tasks through the id list stored on the schedule and
        /// writes one row per task, repeating the schedule columns in each; a schedule with tasks 7
        /// and 9 gives two rows, and a schedule whose lookup returns nothing gives one row whose
        /// TaskName reads "No Task found".
        /// </summary>
        internal static void getScheduleTaskOverviewDataTable(DsDataReader dataReader)
        {
            dataReader.m_datatable = new DataTable(DsDBConstants.SQL_TABLENAME_SCHEDULE_TASK_OVERVIEW);

            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_SCHEDULE_ID, typeof(Int32));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_SCHEDULE_NAME, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_SCHEDULE_TYPE, typeof(Int32));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_SCHEDULE_REPEAT, typeof(Int32));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_SCHEDULE_ACTIVE, typeof(Boolean));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_SCHEDULE_NEXT_EXECUTION, typeof(DateTime));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_NAME, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_DESCRIPTION, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_ACTIVE, typeof(Boolean));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_LAST_EXECUTION, typeof(DateTime));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_NEXT_EXECUTION, typeof(DateTime));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_EXECUTION_LOG, typeof(String));
            dataReader.m_datatable.Columns.Add(DsDBConstants.SQL_COL_TASK_OWNER, typeof(String));

            SharedBuffer scScheduleObjectSB = SharedBufferFactory.connect(dataReader.srv, DsDBConstants.SERVER_SC_SCHEDULE);
            // set filter for getting data out of the SB
            AttrGetFilter scScheduleObjectFilter = new AttrGetFilter();
            // The schedule's task-id list is part of the request because it is read and cast to
            // AttrVector for each schedule below.
            scScheduleObjectFilter.Props(AttrID.NM_PROP_ID, AttrID.NM_PROP_OBJECT_NAME, DsDBConstants.PROP_SC_SCHEDULE_TYPE, DsDBConstants.PROP_SC_SCHEDULE_REPEAT, DsDBConstants.PROP_SC_SCHEDULE_ACTIVE, DsDBConstants.PROP_SC_SCHEDULE_NEXT_EXECUTION, DsDBConstants.PROP_SC_SCHEDULE_TASK_IDS);
            AttrVector scScheduleObjectDataSet = scScheduleObjectSB.get_objects(filter: scScheduleObjectFilter); 
            
            // iterate through dataset
            foreach (AttrObject scheduleObject in scScheduleObjectDataSet)
            {
                // One task query per schedule: getTasksbyVctId connects to the task server again
                // on each call, so the cost grows with the number of schedules.
                AttrVector scTaskObjectDataSet = getTasksbyVctId(dataReader, (AttrVector)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_TASK_IDS]);
                // The count picks between task rows and the single placeholder row; without the
                // else branch a schedule with no tasks would not appear in the table at all.
                if (scTaskObjectDataSet.Count > 0)
                {
                    foreach (AttrObject taskObject in scTaskObjectDataSet)
                    {
                        // Schedule columns are copied again for each task, so every row carries
                        // its own schedule values.
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                        // Schedule
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_ID] = (int)scheduleObject[AttrID.NM_PROP_ID];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_NAME] = (string)scheduleObject[AttrID.NM_PROP_OBJECT_NAME];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_TYPE] = (int)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_TYPE];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_REPEAT] = (int)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_REPEAT];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_ACTIVE] = (bool)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_ACTIVE];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_NEXT_EXECUTION] = dataReader.currentTimeZone.ToLocalTime((DateTime)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_NEXT_EXECUTION]);
                        // Task
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_NAME] = (string)taskObject[AttrID.NM_PROP_OBJECT_NAME];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_DESCRIPTION] = (string)taskObject[DsDBConstants.PROP_SC_TASK_DESCRIPTION];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_ACTIVE] = (bool)taskObject[DsDBConstants.PROP_SC_TASK_ACTIVE];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_LAST_EXECUTION] = dataReader.currentTimeZone.ToLocalTime((DateTime)taskObject[DsDBConstants.PROP_SC_TASK_LAST_EXECUTION]);
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_NEXT_EXECUTION] = dataReader.currentTimeZone.ToLocalTime((DateTime)taskObject[DsDBConstants.PROP_SC_TASK_NEXT_EXECUTION]);
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_EXECUTION_LOG] = (string)taskObject[DsDBConstants.PROP_SC_TASK_EXECUTION_LOG];
                        dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_OWNER] = (string)taskObject[DsDBConstants.PROP_SC_TASK_OWNER_NAME];
                        // add row to table
                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                    }
                }
                else
                {
                    // Placeholder row: the schedule columns are filled as above, TaskName gets a
                    // fixed text and every other task column stays DBNull.
                    dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                    // Schedule
                    dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_ID] = (int)scheduleObject[AttrID.NM_PROP_ID];
                    dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_NAME] = (string)scheduleObject[AttrID.NM_PROP_OBJECT_NAME];
                    dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_TYPE] = (int)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_TYPE];
                    dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_REPEAT] = (int)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_REPEAT];
                    dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_ACTIVE] = (bool)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_ACTIVE];
                    dataReader.m_dataRow[DsDBConstants.SQL_COL_SCHEDULE_NEXT_EXECUTION] = dataReader.currentTimeZone.ToLocalTime((DateTime)scheduleObject[DsDBConstants.PROP_SC_SCHEDULE_NEXT_EXECUTION]);
                    // Task
                    dataReader.m_dataRow[DsDBConstants.SQL_COL_TASK_NAME] = "No Task found";
                    // add row to table
                    dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                }
            }

            // finish data retrieval
            dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
            // As in the application overview, the enumerator is set only after the table is
            // complete and in the dataset.
            dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();
        }

        // subfunction
        private static AttrVector getTasksbyVctId(DsDataReader dataReader, AttrVector ids)
        {
            // Returns the tasks whose NM.ID is in ids; the task's application id is not requested
            // here because the schedule overview has no application columns.
            SharedBuffer scTaskObjectSB = SharedBufferFactory.connect(dataReader.srv, DsDBConstants.SERVER_SC_TASK);
            // set filter for getting data out of the SB
            AttrGetFilter scTaskObjectFilter = new AttrGetFilter();
            scTaskObjectFilter.Props(AttrID.NM_PROP_ID, AttrID.NM_PROP_OBJECT_NAME, DsDBConstants.PROP_SC_TASK_DESCRIPTION, DsDBConstants.PROP_SC_TASK_ACTIVE, DsDBConstants.PROP_SC_TASK_LAST_EXECUTION, DsDBConstants.PROP_SC_TASK_NEXT_EXECUTION, DsDBConstants.PROP_SC_TASK_EXECUTION_LOG, DsDBConstants.PROP_SC_TASK_OWNER_NAME);
            // set condition so query only returns values of the tasks it is linked to
            AttrCndFilter scTaskObjectCondition = new AttrCndFilter();
            // The is_in condition goes to the query itself, so only the listed tasks are asked for
            // instead of every task.
            scTaskObjectCondition[AttrID.NM_PROP_ID].is_in(ids);
            // query
            return scTaskObjectSB.get_objects(filter: scTaskObjectFilter,condition: scTaskObjectCondition);
        }
        #endregion
    }
}
