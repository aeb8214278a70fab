namespace Kingdee.BOS.App.Core.Utils
{
	/// <summary>
	/// userparameter工具
	/// </summary>
	public class UserParameterUtils
	{
		/// <summary>
		/// 返回UserParameter缓存key
		/// </summary>
		public static string ReturnUserParameterCacheKey(long userId, string parameterObjId, string key)
		{
			// Example: user 100, object "A", key "B" gives
			// "UserParameter:UserId:100;ParameterObjId:A;Key:B".
			return string.Format("UserParameter:UserId:{0};ParameterObjId:{1};Key:{2}", userId.ToString(), parameterObjId, key);
		}

		/// <summary>
		/// 返回UserParameter缓存key
		/// </summary>
		public static string ReturnUserParameterCacheKey(long userId, string parameterFormId, string parameterObjId, string key)
		{
			// parameterFormId is not used; the {3} slot always takes "ForLoadDynamicObject", so
			// this key differs from the xml key only by that suffix.
			return string.Format("ParamFormId_{3}_UserId_{0}_ObjectId_{1}_Key_{2}", new object[]
			{
				userId,
				parameterObjId,
				key,
				"ForLoadDynamicObject"
			});
		}

		/// <summary>
		/// Returns the user parameter XML cache key.
		/// </summary>
		/// <param name="userId">传入参数：userId.</param>
		/// <param name="parameterObjId">传入参数.</param>
		/// <param name="key">传入参数：key.</param>
		/// <returns>返回 string.</returns>
		public static string ReturnUserParameterXmlCacheKey(long userId, string parameterObjId, string key)
		{
			// Same layout as the dynamic-object key but suffixed "ForLoadXml", so the two cached
			// forms of one parameter never share a key.
			return string.Format("ParamFormId_{3}_UserId_{0}_ObjectId_{1}_Key_{2}", new object[]
			{
				userId,
				parameterObjId,
				key,
				"ForLoadXml"
			});
		}

		/// <summary>
		/// Gets the form 设定ing para cache key.
		/// </summary>
		/// <param name="userId">传入参数：userId.</param>
		/// <param name="parameterFormId">传入参数：parameterFormId.</param>
		/// <returns>返回 string.</returns>
		public static string GetFormSetingParaCacheKey(long userId, string parameterFormId)
		{
			// Example: form "F1", user 100 gives "F1_UserId_100_Key_FormSetingPara".
			return string.Format("{0}_UserId_{1}_Key_FormSetingPara", parameterFormId, userId);
		}

		/// <summary>
		/// Returns the user parameter region.
		/// </summary>
		/// <returns>返回 string.</returns>
		public static string RuturnUserParameterRegion()
		{
			return "UserParameterRegion";
		}
	}
}
