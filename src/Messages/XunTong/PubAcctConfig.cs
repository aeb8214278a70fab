/*
 * Adapts the loaded XunTong integration parameter object to IPubAcctConfig, which the XunTong API
 * reads for its connection settings. Values come from the parameter object first, then from the
 * setting object assigned after construction, then from paths derived from the server directory.
 */
using System;
using Kingdee.BOS.KDThread;
using Kingdee.Xuntong.Api;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    public class PubAcctConfig : IPubAcctConfig
    {
        private DynamicObject _paramObj;

        private DynamicObject _xunTongSettingObject;

        /// <summary>
        /// Optional; assign it before the key path or enterprise id is read, since both fall back
        /// to it only when non-null.
        /// </summary>
        public DynamicObject XunTongSettingObject
        {
            set { _xunTongSettingObject = value; }
            get { return _xunTongSettingObject; }
        }

        private string _severPath = String.Empty;

        /// <summary>
        /// Throws KDException when the parameter object is null, so every getter can index
        /// _paramObj without a null check.
        /// </summary>
        public PubAcctConfig(DynamicObject paramObj)
        {
            this._paramObj = paramObj;
            if (this._paramObj == null)
            {
                throw new KDException("xuntong", ResManager.LoadKDString("移动平台讯通集成参数没有配置",
                    "002525030026647", SubSystemType.BOS));    
            }
            // Server root is taken as two directory levels above the CodeBase location of
            // CommonUtil's assembly.
            _severPath = CommonUtil.GetPathParent(CommonUtil.GetPathParent(typeof(CommonUtil).Assembly.CodeBase));
        }

        /// <summary>
        /// 获取公私钥路径
        /// </summary>
        /// <returns></returns>
        public string GetKeyPath()
        {
            // An explicit FKeyPath wins. Otherwise the file sits under App_Data: FEID "abc" gives
            // "<server>\App_Data\abc.key"; without FEID, the setting object's KeyFileName is
            // appended; with neither, only the folder path is returned.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._paramObj["FKeyPath"]))
                return this._paramObj["FKeyPath"].ToString();
            string keyPath = _severPath + "\\App_Data\\";
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._paramObj["FEID"]))
            {
                keyPath += String.Format("{0}.key", this._paramObj["FEID"].ToString());
            }
            else if (this._xunTongSettingObject != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._xunTongSettingObject["KeyFileName"]))
            {
                keyPath += this._xunTongSettingObject["KeyFileName"].ToString();
            }
            return keyPath;
        }

        /// <summary>
        /// 获取讯通企业标识
        /// </summary>
        /// <returns></returns>
        public string GetEID()
        {
            // Falls back to the setting object's MCloudID, and to "" when neither source has a
            // value.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._paramObj["FEID"]))
                return this._paramObj["FEID"].ToString();
            else if (this._xunTongSettingObject != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._xunTongSettingObject["MCloudID"]))
            {
                return this._xunTongSettingObject["MCloudID"].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取讯通连接地址
        /// </summary>
        /// <returns></returns>
        public string GetConnectServerURL()
        {
            return this._paramObj["FConnectServerURL"].ToString();
        }

        /// <summary>
        /// 获取内容类型
        /// </summary>
        /// <returns></returns>
        public string GetConnectContentType()
        {
            return this._paramObj["FConnectContentType"].ToString();
        }

        /// <summary>
        /// 获取文件落地目录
        /// </summary>
        /// <returns></returns>
        public string GetLocalServerDir()
        {
            // Without FLocalServerDir the directory is KeyConst.TEMPFILEPATH under the server
            // root; MessageService writes zip files there.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._paramObj["FLocalServerDir"]))
                return this._paramObj["FLocalServerDir"].ToString();
            string localDir = this._severPath+ "\\" + KeyConst.TEMPFILEPATH;
            return localDir;
        }

        public bool GetScopeAllusersEnabled()
        {
            // Uses Convert.ToBoolean on the stored value, so a null value yields false.
            return Convert.ToBoolean(this._paramObj["FScopeAllusersEnabled"]);
        }

        public bool GetScopeConflictIntersect()
        {
            return Convert.ToBoolean(this._paramObj["FScopeConflictIntersect"]);
        }

        public bool GetEnabled()
        {
            return Convert.ToBoolean(this._paramObj["FEnabled"]);
        }

        public int GetVersion()
        {
            // Returns a constant 0 regardless of configuration.
            return 0;
        }

        public string GetYZJUrl()
        {
            // Comes from the process configuration, not from the parameter object.
            return KDConfiguration.Current.YunZhiJiaPathUrl;
        }
    }
}
