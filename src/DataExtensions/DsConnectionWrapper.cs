using System;
using System.Diagnostics;


using Microsoft.ReportingServices.DataProcessing;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// A Data Connection for the <see cref="DsDataReader"/>.
    /// </summary>
    public class DsConnectionWrapper : IDbConnectionExtension
    {
        /// <summary>
        /// Stored only; the connection string is never parsed here.
        /// </summary>
        string m_connString;            // the connnection string
        System.Data.ConnectionState m_state;        // the connection state
        private string m_impersonate;
        private bool m_integratedSecurity;
        private string m_username;
        private string m_password;
        private string m_locName = "Dataset Extension";

        /// <summary>
        /// Default constructor
        /// </summary>
        public DsConnectionWrapper() : base()
        {
        }

        /// <summary>
        /// Constructs the <see cref="DsConnectionWrapper"/>
        /// with the connection string
        /// </summary>
        /// <param name="connString"></param>
        public DsConnectionWrapper(string connString)
            : base()
        {
            m_connString = connString;
        }

        #region IDbConnection Members

        /// <summary>
        /// Gets or sets the connection string
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return m_connString;
            }
            set
            {
                m_connString = value;
            }
        }

        /// <summary>
        /// Gets the connection timeout
        /// </summary>
        public int ConnectionTimeout
        {
            get
            {
                // Zero is reported because Open never waits on anything.
                return 0;
            }
        }

        /// <summary>
        /// Gets the connection state
        /// </summary>
        public System.Data.ConnectionState State
        {
            get
            {
                return m_state;
            }
        }


        /// <summary>
        /// Begins a database transaction. Not supported.
        /// </summary>
        /// <returns></returns>
        public IDbTransaction BeginTransaction()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Marks the connection as open.
        /// </summary>
        public void Open()
        {
            Trace.WriteLine("DsConnection Open");
            m_state = System.Data.ConnectionState.Open;
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public void Close()
        {
            // Only the state flag is reset; nothing is released.
            m_state = System.Data.ConnectionState.Closed;
        }

        /// <summary>
        /// Creates a <see cref="DsCommand"/>
        /// </summary>
        /// <returns></returns>
        public IDbCommand CreateCommand()
        {
            return new DsCommand(this);
        }
        #endregion

        #region IExtension Members

        /// <summary>
        /// Connection Extension Name, used by report designer to determine the connection type.
        /// </summary>
        public string LocalizedName
        {
            // Report Designer shows this name to choose the connection type, so changing it
            // changes what designers see.
            get { return m_locName; }
            set { m_locName = value; }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="configuration"></param>
        public void SetConfiguration(string configuration)
        {

        }
        #endregion

        #region IDbConnectionExtension Members

        /// <summary>
        /// Enables or disables integrated security.
        /// </summary>
        /// <value><c>true</c> if [integrated security]; otherwise, <c>false</c>.</value>
        public bool IntegratedSecurity
        {
            get
            {
                return m_integratedSecurity;
            }
            set
            {
                m_integratedSecurity = value;
            }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get
            {
                return m_username;
            }
            set
            {
                m_username = value;
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            // Kept in plain memory for as long as the connection object exists.
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }

        /// <summary>
        /// Gets or sets the impersonate.
        /// </summary>
        /// <value>The impersonate.</value>
        public string Impersonate
        {
            get
            {
                return m_impersonate;
            }
            set
            {
                m_impersonate = value;
            }
        }
        #endregion

        /// <summary>
        /// Cleans up resources
        /// </summary>
        public void Dispose()
        {
        }
    }
}
