/*
 * Maps a SQL Server database to LINQ to SQL. DownloadItemsDataContext opens the connection,
 * exposes the dbo.DownloadItem table and wraps the dbo.RegisterDownload stored procedure, whose
 * result rows come back as DownloadItem objects. DownloadItem mirrors one row of that table, and
 * each property stores into the private field named in its Column attribute. Every setter raises
 * PropertyChanging before it stores a new value and PropertyChanged after it, so a context
 * tracking the entity can record the original values and write only the changed members on update.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Reflection;
using System.ComponentModel;

namespace Microsoft.MSIT.DownloadTracker.DataAccess
{
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="RatingStore")]
    public partial class DownloadItemsDataContext : System.Data.Linq.DataContext {
        
        /// <summary>
        /// One AttributeMappingSource is shared by every context built with the default or
        /// single-argument constructors, so all of those contexts use one mapping model built from
        /// the attributes in this file.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
        #region Extensibility Method Definitions
        /// <summary>
        /// Extension hook for another part of this partial class. Every constructor calls it last,
        /// and if no part implements it the calls do nothing.
        /// </summary>
        partial void OnCreated();
        #endregion

        /// <summary>
        /// Takes its connection string from the RatingStoreConnectionString setting in the project
        /// settings.
        /// </summary>
        public DownloadItemsDataContext() : 
                base(Properties.Settings.Default.RatingStoreConnectionString, mappingSource) {
            OnCreated();
        }
        
        public DownloadItemsDataContext(string connection) : 
                base(connection, mappingSource) {
            OnCreated();
        }
        
        public DownloadItemsDataContext(System.Data.IDbConnection connection) : 
                base(connection, mappingSource) {
            OnCreated();
        }
        
        /// <summary>
        /// Lets a caller supply its own mapping source in place of the shared attribute-based one.
        /// </summary>
        public DownloadItemsDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
                base(connection, mappingSource) {
            OnCreated();
        }
        
        public DownloadItemsDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
                base(connection, mappingSource) {
            OnCreated();
        }
        
        /// <summary>
        /// Queries written against this table are translated to SQL on dbo.DownloadItem, using the
        /// column mappings declared on DownloadItem below.
        /// </summary>
        public System.Data.Linq.Table<DownloadItem> DownloadItems {
            get {
                return this.GetTable<DownloadItem>();
            }
        }
        
        [global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.RegisterDownload")]
        public ISingleResult<DownloadItem> RegisterDownload([global::System.Data.Linq.Mapping.ParameterAttribute(Name="UserId", DbType="VarChar(20)")] string userId, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="ItemUrl", DbType="VarChar(500)")] string itemUrl, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="SiteUrl", DbType="VarChar(100)")] string siteUrl, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="ListId", DbType="UniqueIdentifier")] System.Nullable<System.Guid> listId, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="ItemId", DbType="Int")] System.Nullable<int> itemId, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="TransferMode", DbType="VarChar(20)")] string transferMode)
        {
            // GetCurrentMethod hands ExecuteMethodCall this method's own metadata, which is where
            // the Function and Parameter attributes are read from. The call must therefore stay
            // inside the attributed method.
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), userId, itemUrl, siteUrl, listId, itemId, transferMode);
            // The procedure's rows are materialized as DownloadItem objects, and the returned
            // result can be enumerated only once.
            return ((ISingleResult<DownloadItem>)(result.ReturnValue));
        }
    }
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.DownloadItem")]
    public partial class DownloadItem : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single instance with an empty property name is reused for every PropertyChanging
		/// event, so raising the event allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _DownloadItemId;
		
		private System.Guid _ListId;
		
		private int _ItemId;
		
		private string _Url;
		
		private string _Site;
		
		private int _TotalDownloads;
		
		private int _UniqueDownloads;
		
		private System.DateTime _LastDownload;
		
		private bool _Delete;
		
		#region Extensibility Method Declarations
		/// <summary>
		/// Each setter calls its Changing hook with the new value before the value is stored, and
		/// its Changed hook after both events have fired. Hooks that no part implements do nothing.
		/// </summary>
		partial void OnDownloadItemIdChanging(int value);
		partial void OnDownloadItemIdChanged();
		partial void OnListIdChanging(System.Guid value);
		partial void OnListIdChanged();
		partial void OnItemIdChanging(int value);
		partial void OnItemIdChanged();
		partial void OnUrlChanging(string value);
		partial void OnUrlChanged();
		partial void OnSiteChanging(string value);
		partial void OnSiteChanged();
		partial void OnTotalDownloadsChanging(int value);
		partial void OnTotalDownloadsChanged();
		partial void OnUniqueDownloadsChanging(int value);
		partial void OnUniqueDownloadsChanged();
		partial void OnLastDownloadChanging(System.DateTime value);
		partial void OnLastDownloadChanged();
		partial void OnDeleteChanging(bool value);
		partial void OnDeleteChanged();
		#endregion
		
		/// <summary>
		/// Leaves every field at its default: zero for the ints, an empty Guid, null strings,
		/// false, and DateTime.MinValue.
		/// </summary>
		public DownloadItem()
		{
		}
        
        /// <summary>
        /// The key is an identity column generated by the database. AutoSync.OnInsert makes the
        /// context copy the generated value back into this property after an insert, so a new row
        /// can leave it at 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DownloadItemId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int DownloadItemId
        {
            get
            {
                return this._DownloadItemId;
            }
            set
            {
                // An equal value returns early, so assigning the current value raises no events
                // and leaves the entity unmodified.
                if ((this._DownloadItemId != value))
                {
                    this.OnDownloadItemIdChanging(value);
                    // PropertyChanging is raised before the field is written, so a tracking
                    // context can still capture the original value.
                    this.SendPropertyChanging();
                    this._DownloadItemId = value;
                    this.SendPropertyChanged("DownloadItemId");
                    this.OnDownloadItemIdChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ListId", DbType="UniqueIdentifier NOT NULL")]
        public System.Guid ListId
        {
            get
            {
                return this._ListId;
            }
            set
            {
                if ((this._ListId != value))
                {
                    this.OnListIdChanging(value);
                    this.SendPropertyChanging();
                    this._ListId = value;
                    this.SendPropertyChanged("ListId");
                    this.OnListIdChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ItemId", DbType="Int NOT NULL")]
        public int ItemId
        {
            get
            {
                return this._ItemId;
            }
            set
            {
                if ((this._ItemId != value))
                {
                    this.OnItemIdChanging(value);
                    this.SendPropertyChanging();
                    this._ItemId = value;
                    this.SendPropertyChanged("ItemId");
                    this.OnItemIdChanged();
                }
            }
        }
        
        /// <summary>
        /// The column is VarChar(500) NOT NULL, the same size as RegisterDownload's ItemUrl
        /// parameter. CanBeNull=false declares that null is not a valid value for this member.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Url", DbType="VarChar(500) NOT NULL", CanBeNull=false)]
        public string Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                // Strings are compared by value here, so assigning an equal string from another
                // source raises no events.
                if ((this._Url != value))
                {
                    this.OnUrlChanging(value);
                    this.SendPropertyChanging();
                    this._Url = value;
                    this.SendPropertyChanged("Url");
                    this.OnUrlChanged();
                }
            }
        }
        
        /// <summary>
        /// VarChar(100) NOT NULL, the same size as RegisterDownload's SiteUrl parameter.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Site", DbType="VarChar(100) NOT NULL", CanBeNull=false)]
        public string Site
        {
            get
            {
                return this._Site;
            }
            set
            {
                if ((this._Site != value))
                {
                    this.OnSiteChanging(value);
                    this.SendPropertyChanging();
                    this._Site = value;
                    this.SendPropertyChanged("Site");
                    this.OnSiteChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TotalDownloads", DbType="Int NOT NULL")]
        public int TotalDownloads
        {
            get
            {
                return this._TotalDownloads;
            }
            set
            {
                if ((this._TotalDownloads != value))
                {
                    this.OnTotalDownloadsChanging(value);
                    this.SendPropertyChanging();
                    this._TotalDownloads = value;
                    this.SendPropertyChanged("TotalDownloads");
                    this.OnTotalDownloadsChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UniqueDownloads", DbType="Int NOT NULL")]
        public int UniqueDownloads
        {
            get
            {
                return this._UniqueDownloads;
            }
            set
            {
                if ((this._UniqueDownloads != value))
                {
                    this.OnUniqueDownloadsChanging(value);
                    this.SendPropertyChanging();
                    this._UniqueDownloads = value;
                    this.SendPropertyChanged("UniqueDownloads");
                    this.OnUniqueDownloadsChanged();
                }
            }
        }
        
        /// <summary>
        /// An entity whose LastDownload is left at DateTime.MinValue cannot be stored, because that
        /// value lies below the range of the SQL datetime type.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastDownload", DbType="DateTime NOT NULL")]
        public System.DateTime LastDownload
        {
            get
            {
                return this._LastDownload;
            }
            set
            {
                if ((this._LastDownload != value))
                {
                    this.OnLastDownloadChanging(value);
                    this.SendPropertyChanging();
                    this._LastDownload = value;
                    this.SendPropertyChanged("LastDownload");
                    this.OnLastDownloadChanged();
                }
            }
        }
        
        /// <summary>
        /// The column name is written as "[Delete]" in brackets because DELETE is a reserved word
        /// in SQL.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="[Delete]", Storage="_Delete", DbType="Bit NOT NULL")]
        public bool Delete
        {
            get
            {
                return this._Delete;
            }
            set
            {
                if ((this._Delete != value))
                {
                    this.OnDeleteChanging(value);
                    this.SendPropertyChanging();
                    this._Delete = value;
                    this.SendPropertyChanged("Delete");
                    this.OnDeleteChanged();
                }
            }
        }
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised with the shared empty-name arguments, which tells listeners that some property is
		/// about to change without naming which one.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Builds new event arguments carrying the property name. When no handler is attached,
		/// nothing is allocated.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
