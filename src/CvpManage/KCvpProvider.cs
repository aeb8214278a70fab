/*
 * Encrypts and decrypts setting values with key info taken from configuration. InitConfig must run
 * first: it resolves the root and data key info through CvpService and keeps the config, and both
 * EnCvpInfo and DeCvpInfo read its DataInfo.
 */
using System;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.Orm.Cvp;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.CvpManage
{
	/// <summary>
	/// 加密方式使用Mode 1。
	/// </summary>
	[Serializable]
	public class KCvpProvider : AbstractCvpProvider
	{
		#region constructor
		public KCvpProvider()
		{

		}
		#endregion

		private CvpConfig Config { get; set; }

		public override void InitConfig(CvpConfig config)
		{
			base.InitConfig(config);

			// The resolved values overwrite RootInfo and DataInfo on the passed config object
			// itself, so the caller's instance changes too.
			var cvpInfo= new CvpService().GetUnCvpInfo(config.LocationType, config.RootInfo, config.DataInfo, config.Files);
			config.RootInfo = cvpInfo.Item1;
			config.DataInfo = cvpInfo.Item2;

			this.Config = config;
		}

		/// <summary>
		/// 解密CvpData
		/// </summary>
		/// <param name="cvpSetting"></param>
		/// <returns></returns>
		public override string DeCvpInfo(CvpSetting cvpSetting)
		{
            if (cvpSetting == null) {
                throw new KDException("????", "DeCvpInfo参数错误");
            }
            // Null, DBNull and blank data decrypt to null, unlike EnCvpInfo, which hands blank
            // input back as a string.
            if (cvpSetting.Data == DBNull.Value || cvpSetting.Data == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(cvpSetting.Data.ToString()))
            {
                return null;
            }
            else
            {
                // A value without the marker prefix is treated as plain text and returned
                // unchanged, so unencrypted stored values still read back.
                if (!cvpSetting.Data.ToString().StartsWith("<<CvpData>>===="))
                {
                    return ObjectUtils.GetString(cvpSetting.Data);
                }

                return CvpUtils.CvpModeD1(cvpSetting.Data.ToString(), this.Config.DataInfo);
            }
		}

        /// <summary>
        /// 加密数据
        /// </summary>
        /// <param name="cvpSetting"></param>
        /// <returns></returns>
        public override string EnCvpInfo(CvpSetting cvpSetting)
		{
            if (cvpSetting == null) {
                throw new KDException("????", "EnCvpInfo参数错误");
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(cvpSetting.Data))
            {
                return ObjectUtils.GetString(cvpSetting.Data);
            }

            byte[] iv = null;

            // With IV enabled, a new GUID's hex digits, dashes removed, are cut to their first 16
            // characters and UTF-8 encoded into 16 bytes. Each call therefore uses a fresh IV, and
            // the same input can encrypt to different outputs.
            if (this.Config.IsEnableIV)
            {
                iv = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16));
            }

            return CvpUtils.CvpMode1Wapper(cvpSetting.Data.ToString(), this.Config.DataInfo, iv);
        }

		
	}
}
