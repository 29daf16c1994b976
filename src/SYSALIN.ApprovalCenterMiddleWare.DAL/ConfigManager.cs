using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SYSALIN.ApprovalCenterMiddleWare.DAL.Base;

namespace SYSALIN.ApprovalCenterMiddleWare.DAL
{
    public sealed class ConfigManager : BaseDAL
    {
        //we're implementing the singleton pattern to allow only single instance of ConfigManager
        //Only one instance of ConfigManager needs to be built
        private static readonly Lazy<ConfigManager> lazy = new Lazy<ConfigManager>(() => new ConfigManager());
        public static ConfigManager Instance => lazy.Value;
        private ConfigManager() { }

        /// <summary>
        /// Every read runs a new query and builds a new dictionary, so callers should cache the
        /// result rather than read this property in a loop.
        /// </summary>
        public Dictionary<string, string> AppConfig
        {
             get { return GetAppConfig(); }
        }
        //fetch all the configurations for application at once
        private Dictionary<string, string> GetAppConfig()
        {
            // Returns null on any failure, so callers must check for null; an empty dictionary
            // means the query returned no active rows.
            Dictionary<string, string> _configDict = new Dictionary<string, string>();
            try
            {
                //fetch the configuration settings from db
                System.Data.Common.DbCommand cmd = DefaultDB.GetSqlStringCommand("SELECT [Key], [Type], [Value] FROM tblAC_AppConfig WHERE IsActive = 1");
                using (DataSet _configDs = DefaultDB.ExecuteDataSet(cmd))
                {
                    if (_configDs != null)
                    {
                        foreach (DataRow r in _configDs.Tables[0].Rows)
                        {
                            // A duplicate active key makes Add throw, which the catch turns into a
                            // null result. A null Value becomes an empty string.
                            _configDict.Add(Convert.ToString(r["Key"]), Convert.ToString(r["Value"]));
                        }
                    }
                }
            }
            catch (Exception)
            {
                _configDict = null;
            }
            return _configDict;
        }
    }
}
