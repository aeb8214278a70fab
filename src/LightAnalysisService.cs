/*
 * Reads and saves the analytics host settings, which are stored as a system parameter, and builds
 * the URLs that pages and mail links use to reach the analytics server and this web site.
 * GetQingConfig is the shared reader. It copies the stored parameter into a new object of the
 * form's type and fills defaults for fields the stored record lacks. The URL getters each prefer a
 * configured field, then fall back to a URL derived from the current HTTP request, its headers and
 * app configuration. Writes go through SaveQingConfig, which clears the parameter cache afterwards
 * so later reads see the new values. Methods that touch HttpContext.Current need a live web
 * request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Security;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Core
{
	public class LightAnalysisService : Kingdee.BOS.Contracts.ILightAnalysisService
	{
		/// <summary>
		/// Form id of the parameter form. Its metadata supplies the object type, and the same id is
		/// the key for loading, saving and cache clearing.
		/// </summary>
		private const string QingConfigForm = "BAS_LightAnalyzeTest";
		private const string Key_FUrl = "FUrl";
		private const string Key_FUrlHttps = "FUrlHttps";
		private const string Key_FMailK3CloudUrl = "FMailK3CloudUrl";
		private const string Key_FDataQingUrl = "FDataQingUrl";
		private const string Key_FDataK3CloudUrl = "FDataK3CloudUrl";
		private const string Key_FWriteLog = "FWriteLog";
		private const string Key_FLoadJs = "FLoadJs";
		private const string Key_FDataAccessModel = "FDataAccessModel";
		/// <summary>
		/// The same text appears as literals in GetQingMailUrl and GetQingMailAppSecret, as the
		/// passport app id and as the form to redirect to.
		/// </summary>
		private const string QingAppId = "QingAppId";
		private const string QingFormId = "LightAnalysisMenu";
		/// <summary>
		/// Returns a failed result without saving when the form metadata or the parameter service
		/// cannot be obtained.
		/// </summary>
		public IOperationResult SaveQingConfig(Context ctx, DynamicObject data)
		{
			FormMetadata formMetadata = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BAS_LightAnalyzeTest", true) as FormMetadata;
			ISystemParameterService service = ServiceHelper.GetService<ISystemParameterService>();
			IOperationResult result;
			if (formMetadata == null || service == null)
			{
				result = new OperationResult
				{
					IsSuccess = false
				};
			}
			else
			{
				// On a public cloud deployment, the caller's FUrl and FUrlHttps are replaced by
				// the stored values. There the host URLs cannot be changed through this method,
				// including through SaveQingHostUrl.
				if (ServiceHelper.GetService<IDataCenterService>().IsDeployAsPublicCloud(ctx))
				{
					DynamicObject qingConfig = this.GetQingConfig(ctx);
					if (qingConfig != null)
					{
						data["FUrl"] = qingConfig["FUrl"];
						data["FUrlHttps"] = qingConfig["FUrlHttps"];
					}
				}
				IOperationResult operationResult = service.Save(ctx, formMetadata.BusinessInfo, data, 0L, 0L, true, 0L, "");
				// The cache is cleared whatever the save result says, so the next GetQingConfig
				// reads from storage.
				this.ClearCache(ctx);
				result = operationResult;
			}
			return result;
		}
		/// <summary>
		/// Starts from the current config so that the other fields survive. Because urlHttps
		/// defaults to empty, a call without it clears the stored https URL.
		/// </summary>
		public IOperationResult SaveQingHostUrl(Context ctx, string urlHttp, string urlHttps = "")
		{
			FormMetadata formMetadata = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BAS_LightAnalyzeTest", true) as FormMetadata;
			IOperationResult result;
			if (formMetadata == null)
			{
				result = new OperationResult
				{
					IsSuccess = false
				};
			}
			else
			{
				DynamicObject qingConfig = this.GetQingConfig(ctx);
				if (qingConfig == null)
				{
					qingConfig = new DynamicObject(formMetadata.BusinessInfo.GetDynamicObjectType());
				}
				qingConfig["FUrl"] = urlHttp;
				qingConfig["FUrlHttps"] = urlHttps;
				result = this.SaveQingConfig(ctx, qingConfig);
			}
			return result;
		}
		/// <summary>
		/// Returns null only when the form metadata is missing. When nothing is stored, it returns
		/// an empty object of the form's type instead.
		/// </summary>
		public DynamicObject GetQingConfig(Context ctx)
		{
			FormMetadata formMetadata = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BAS_LightAnalyzeTest", true) as FormMetadata;
			DynamicObject storedConfig = ServiceHelper.GetService<ISystemParameterService>().Load(ctx, 0L, 0L, "BAS_LightAnalyzeTest", 0L, true);
			DynamicObject result;
			if (storedConfig != null && formMetadata != null)
			{
				DynamicObject config = new DynamicObject(formMetadata.BusinessInfo.GetDynamicObjectType());
				config["FUrl"] = storedConfig["FUrl"];
				// Each optional field is copied only if the stored record's type has it. Older
				// records then still load, with defaults: empty text, false for the two flags, and
				// "1" for FDataAccessModel.
				config["FUrlHttps"] = (storedConfig.DynamicObjectType.Properties.ContainsKey("FUrlHttps") ? storedConfig["FUrlHttps"] : string.Empty);
				config["FMailK3CloudUrl"] = (storedConfig.DynamicObjectType.Properties.ContainsKey("FMailK3CloudUrl") ? storedConfig["FMailK3CloudUrl"] : string.Empty);
				config["FDataK3CloudUrl"] = (storedConfig.DynamicObjectType.Properties.ContainsKey("FDataK3CloudUrl") ? storedConfig["FDataK3CloudUrl"] : string.Empty);
				config["FDataQingUrl"] = (storedConfig.DynamicObjectType.Properties.ContainsKey("FDataQingUrl") ? storedConfig["FDataQingUrl"] : string.Empty);
				config["FWriteLog"] = (storedConfig.DynamicObjectType.Properties.ContainsKey("FWriteLog") ? storedConfig["FWriteLog"] : false);
				config["FLoadJs"] = (storedConfig.DynamicObjectType.Properties.ContainsKey("FLoadJs") ? storedConfig["FLoadJs"] : false);
				config["FDataAccessModel"] = (storedConfig.DynamicObjectType.Properties.ContainsKey("FDataAccessModel") ? storedConfig["FDataAccessModel"] : "1");
				result = config;
			}
			else
			{
				result = ((formMetadata != null) ? new DynamicObject(formMetadata.BusinessInfo.GetDynamicObjectType()) : null);
			}
			return result;
		}
		[Obsolete("已废弃，请使用 GetQingHostUrlConvert")]
		public string GetQingHostUrl(Context ctx)
		{
			DynamicObject qingConfig = this.GetQingConfig(ctx);
			string result;
			if (qingConfig == null)
			{
				result = string.Empty;
			}
			else
			{
				string httpUrl = (qingConfig["FUrl"] ?? string.Empty).ToString();
				if (StringUtils.EqualsIgnoreCase(GetCloudUrlScheme(), "http") && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(httpUrl))
				{
					result = httpUrl;
				}
				else
				{
					result = (qingConfig["FUrlHttps"] ?? string.Empty).ToString();
				}
			}
			return result;
		}
		public string GetQingHostUrlConvert(Context ctx)
		{
			string qingHostUrl = this.GetQingHostUrl(ctx);
			if (string.IsNullOrWhiteSpace(qingHostUrl))
			{
				Uri url = HttpContext.Current.Request.Url;
				string host = url.Host;
				// The host counts as public when it is an IP literal outside the private ranges,
				// or a name with a dot after its first character, so "localhost" does not count.
				bool isPublicHost = false;
				IPAddress iPAddress;
				if (IPAddress.TryParse(host, out iPAddress))
				{
					if (iPAddress.AddressFamily.HasFlag(AddressFamily.InterNetwork) && !LightAnalysisService.IsPrivateIp(iPAddress.Address))
					{
						isPublicHost = true;
					}
				}
				else if (host.IndexOf(".") > 0)
				{
					isPublicHost = true;
				}
				string scheme = url.Scheme;
				// Only the template's port (1950 for https, 1800 otherwise) and its "/" path are
				// used later; the scheme and host come from the request or overrides.
				qingHostUrl = (StringUtils.EqualsIgnoreCase(scheme, "https") ? "https://localhost:1950/" : "http://localhost:1800/");
				string port = string.Empty;
				Uri uri = new Uri(qingHostUrl);
				string publishHostName = CommonUtil.GetTypeKeyConfig("PublishHostName");
				if (!string.IsNullOrWhiteSpace(publishHostName))
				{
					host = publishHostName;
				}
				// The request port is kept only for a public host reached on https or on a
				// non-default http port. A plain http request on port 80, or any non-public host,
				// gets the template port.
				if ((!url.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase) || !url.IsDefaultPort) && isPublicHost)
				{
					port = ":" + url.Port;
				}
				else
				{
					port = ":" + uri.Port;
				}
				// A PublishPort setting overrides every port chosen above, but forwarding settings
				// below can still replace it.
				string publishPort = CommonUtil.GetTypeKeyConfig("PublishPort");
				if (!string.IsNullOrWhiteSpace(publishPort))
				{
					port = ":" + publishPort;
				}
				string forwardedScheme = "";
				// ForwardLoginUrl is split on ':' and '/' into a scheme, a host and an optional
				// port. A part in braces names a request header to read, and any other part is
				// used literally. For example,
				// "{X-Forwarded-Proto}://{X-Forwarded-Host}:{X-Forwarded-Port}" reads all three
				// values from those headers.
				string forwardLoginUrl = CommonUtil.GetTypeKeyConfig("ForwardLoginUrl");
				if (!string.IsNullOrEmpty(forwardLoginUrl))
				{
					HttpRequest request = HttpContext.Current.Request;
					string[] urlParts = forwardLoginUrl.Split(new char[]
					{
						':',
						'/'
					}, StringSplitOptions.RemoveEmptyEntries);
					// With fewer than two parts the setting is ignored entirely.
					if (urlParts.Length >= 2)
					{
						if (urlParts[0].StartsWith("{") && urlParts[0].EndsWith("}"))
						{
							string schemeHeader = urlParts[0].Replace("{", "").Replace("}", "").Trim();
							if (request.Headers[schemeHeader] != null)
							{
								forwardedScheme = request.Headers[schemeHeader];
							}
						}
						else
						{
							forwardedScheme = urlParts[0];
						}
						if (urlParts[1].StartsWith("{") && urlParts[1].EndsWith("}"))
						{
							string hostHeader = urlParts[1].Replace("{", "").Replace("}", "").Trim();
							if (request.Headers[hostHeader] != null)
							{
								// A forwarded host header may list several hosts separated by
								// commas; the last entry is taken as is.
								string[] forwardedHosts = request.Headers[hostHeader].Split(new char[]
								{
									','
								});
								if (forwardedHosts.Length > 0)
								{
									host = forwardedHosts[forwardedHosts.Length - 1];
								}
							}
						}
						else
						{
							host = urlParts[1];
						}
						if (urlParts.Length >= 3)
						{
							if (urlParts[2].StartsWith("{") && urlParts[2].EndsWith("}"))
							{
								string portHeader = urlParts[2].Replace("{", "").Replace("}", "").Trim();
								if (request.Headers[portHeader] != null)
								{
									port = ":" + request.Headers[portHeader];
								}
							}
							else
							{
								port = ":" + urlParts[2];
							}
						}
					}
				}
				// With a forwarded scheme, web ports are mapped to the analytics ports: http or
				// :80 becomes :1800, and https or :443 becomes :1950. The https check runs second,
				// so it wins when the scheme is https but the port is :80. With no forwarded
				// scheme, only :80 and :443 are mapped, so PublishPort and the request port
				// computed above are otherwise kept.
				if (!string.IsNullOrEmpty(forwardedScheme))
				{
					if (StringUtils.EqualsIgnoreCase(forwardedScheme, "http") || port == ":80")
					{
						port = ":1800";
					}
					if (StringUtils.EqualsIgnoreCase(forwardedScheme, "https") || port == ":443")
					{
						port = ":1950";
					}
					// The request scheme becomes the forwarded one, except when it equals the
					// custom scheme compared here, which is kept.
					if (!StringUtils.EqualsIgnoreCase(scheme, "k3cloud"))
					{
						scheme = forwardedScheme;
					}
				}
				else
				{
					if (port == ":80")
					{
						port = ":1800";
					}
					if (port == ":443")
					{
						port = ":1950";
					}
				}
				// The template path "/" ends the result, so it always carries a trailing slash.
				qingHostUrl = string.Format("{0}://{1}{2}{3}", new object[]
				{
					scheme,
					host,
					port,
					uri.PathAndQuery
				});
			}
			return qingHostUrl;
		}
		public string GetCloudHostUrl(Context ctx)
		{
			HttpRequest request = HttpContext.Current.Request;
			string scheme = request.Headers.Get("X-Forwarded-Proto");
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(scheme))
			{
				scheme = request.Url.Scheme;
			}
			string port = request.Headers.Get("X-Forwarded-Port");
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(port))
			{
				port = request.Url.Port.ToString();
			}
			if ("80".Equals(port, StringComparison.OrdinalIgnoreCase) || "443".Equals(port, StringComparison.OrdinalIgnoreCase))
			{
				port = string.Empty;
			}
			string hostUrl = string.Format("{0}://{1}{2}{3}", new object[]
			{
				scheme,
				request.Url.Host,
				ObjectUtils.IsNullOrEmptyOrWhiteSpace(port) ? "" : (":" + port),
				request.ApplicationPath
			});
			// The application path may be "/" or lack a slash, so trimming and re-adding leaves
			// exactly one trailing slash.
			return hostUrl.TrimEnd(new char[]
			{
				'/'
			}) + "/";
		}
		/// <summary>
		/// Unions two sets of publication ids. One set holds those shared with a role the user
		/// holds through a user-org entry (FTYPE=1); the other holds those shared with the user
		/// directly (FTYPE=0). The union also removes duplicates. The id is a long, so the
		/// formatted SQL holds only digits.
		/// </summary>
		public List<string> GetQingBoardByUserId(Context ctx, long userid)
		{
			List<string> list = new List<string>();
			string sql = string.Format("select distinct qinpub.FPUBLISHID from T_SEC_USERORG userorg \r\n                                        inner join T_SEC_USERROLEMAP userrole on userorg.FENTITYID=userrole.FENTITYID \r\n                                        inner join T_QING_PERMPUBLISH qinpub on userrole.FROLEID=qinpub.FVIEWERID and FTYPE=1\r\n                                        where userorg.FUSERID={0} \r\n                                        union \r\n                                        select distinct qinpub.FPUBLISHID from T_QING_PERMPUBLISH qinpub \r\n                                        where  qinpub.FVIEWERID={0} and FTYPE=0  ", userid);
			using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql))
			{
				while (dataReader.Read())
				{
					list.Add(ObjectUtils.GetString(dataReader[0]));
				}
			}
			return list;
		}
		/// <summary>
		/// Prefers the forwarded protocol header over the request's own scheme.
		/// </summary>
		private static string GetCloudUrlScheme()
		{
			string xForwardedProtocol = HTMLReqUrlUtils.GetXForwardedProtocol();
			string result;
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(xForwardedProtocol))
			{
				result = xForwardedProtocol;
			}
			else
			{
				result = HttpContext.Current.Request.Url.Scheme;
			}
			return result;
		}
		/// <summary>
		/// Returns true when the value lies between the start and end values of any of the three
		/// listed ranges. Each bound is turned into a number through the same Address property as
		/// the input.
		/// </summary>
		private static bool IsPrivateIp(long ipVal)
		{
			long[] rangeStarts = new long[]
			{
				IPAddress.Parse("10.0.0.0").Address,
				IPAddress.Parse("172.16.0.0").Address,
				IPAddress.Parse("192.168.0.0").Address
			};
			long[] rangeEnds = new long[]
			{
				IPAddress.Parse("10.255.255.255").Address,
				IPAddress.Parse("172.31.255.255").Address,
				IPAddress.Parse("192.168.255.255").Address
			};
			bool result = false;
			for (int i = rangeStarts.Length - 1; i >= 0; i--)
			{
				if (ipVal >= rangeStarts[i] && ipVal <= rangeEnds[i])
				{
					result = true;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Removes three keys from the system parameter cache region for this database: the
		/// parameter key, the form id, and the parameter key with "_EMPTY" appended.
		/// </summary>
		private void ClearCache(Context ctx)
		{
			BusinessDataService businessDataService = new BusinessDataService();
			string parameterCacheKey = SysParaSave.GetParameterCacheKey("BAS_LightAnalyzeTest", 0L, 0L, 0L);
			string[] cacheKeys = new string[]
			{
				parameterCacheKey,
				"BAS_LightAnalyzeTest",
				parameterCacheKey + "_EMPTY"
			};
			businessDataService.ClearCache("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey(), cacheKeys.ToList<string>());
		}
		/// <summary>
		/// Stores the user's token in a global cache under a new GUID key and returns only that
		/// key. The cache type is resolved by name and its TryAdd method is called through
		/// reflection. An exception is thrown when the type cannot be resolved.
		/// </summary>
		public string GetUserTokenMap(Context ctx)
		{
			string userToken = CommonDataService.GetUserToken(ctx.UserToken);
			string tokenKey = SequentialGuid.NewNativeGuid().ToString();
			Type cacheManagerType = TypesContainer.GetOrRegister("Kingdee.BOS.ServiceFacade.KDServiceFx.GlobalCacheManager, Kingdee.BOS.ServiceFacade.KDServiceFx");
			if (cacheManagerType == null)
			{
				throw new Exception(string.Format("{0} failed to  Create Instance.", "Kingdee.BOS.ServiceFacade.KDServiceFx"));
			}
			object cacheManager = Activator.CreateInstance(cacheManagerType);
			MethodInfo method = cacheManagerType.GetMethod("TryAdd");
			method.Invoke(cacheManager, new object[]
			{
				tokenKey,
				userToken
			});
			return tokenKey;
		}
		/// <summary>
		/// Reads QingPageUrl and UserIds from the JSON data. Blank or unparsable data gives an
		/// empty list. With no user ids, it returns one unsigned link. Otherwise it returns one
		/// signed link per user, and none at all when no app secret is available.
		/// </summary>
		public List<string> GetQingMailUrls(Context ctx, string data)
		{
			List<string> lstResult = new List<string>();
			if (string.IsNullOrWhiteSpace(data))
			{
				return lstResult;
			}
			JSONObject jsonobject = JSONObject.Parse(data);
			if (jsonobject == null)
			{
				return lstResult;
			}
			int lcid = ctx.UserLocale.LCID;
			string qingUrl;
			jsonobject.TryGetValue<string>("QingPageUrl", string.Empty, out qingUrl);
			string userIds;
			jsonobject.TryGetValue<string>("UserIds", string.Empty, out userIds);
			DynamicObject qingConfig = this.GetQingConfig(ctx);
			// The base URL is FMailK3CloudUrl when set, else the request-derived site URL.
			string serverUrl = (qingConfig["FMailK3CloudUrl"] ?? "").ToString();
			if (string.IsNullOrWhiteSpace(serverUrl))
			{
				serverUrl = this.GetCloudHostUrl(ctx);
			}
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userIds))
			{
				lstResult.Add(string.Format("{0}/html5/index.aspx?qingUrl={1}", serverUrl.TrimEnd(new char[]
				{
					'/'
				}), qingUrl));
				return lstResult;
			}
			string qingMailAppSecret = this.GetQingMailAppSecret(ctx);
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(qingMailAppSecret))
			{
				return lstResult;
			}
			// StartAppPlugin in the Context type config picks the protocol. The two listed plugin
			// names map to V1 and V2, "Default" maps to V2, and any unlisted value keeps V1.
			string protocolVersion = "V1";
			string pluginKey = "StartAppPlugin";
			Dictionary<string, string> typeConfig = CommonUtil.GetTypeConfig(typeof(Context));
			Dictionary<string, string> protocolByPlugin = new Dictionary<string, string>
			{
				{
					"Kingdee.BOS.ServiceFacade.StartApp.MacVerify,Kingdee.BOS.ServiceFacade.StartApp",
					"V1"
				},
				{
					"Kingdee.BOS.ServiceFacade.StartApp.MacVerify_V2,Kingdee.BOS.ServiceFacade.StartApp",
					"V2"
				},
				{
					"Default",
					"V2"
				}
			};
			if (typeConfig.ContainsKey(pluginKey) && protocolByPlugin.ContainsKey(typeConfig[pluginKey]))
			{
				protocolVersion = protocolByPlugin[typeConfig[pluginKey]];
			}
			List<long> userIdList = new List<long>();
			// Ids that do not parse as numbers are skipped, so the IN list built below holds only
			// numbers.
			foreach (string userId in userIds.Split(new char[]
			{
				','
			}, StringSplitOptions.RemoveEmptyEntries))
			{
				long userIdValue;
				if (long.TryParse(userId, out userIdValue))
				{
					userIdList.Add(userIdValue);
				}
			}
			if (userIdList.Count == 0)
			{
				return lstResult;
			}
			string sql = string.Format("SELECT FNAME FROM T_SEC_USER WHERE FUSERID IN ({0})", string.Join<long>(",", userIdList));
			// Links follow the order of the query result, not the input. Users with blank names
			// get no link.
			List<string> userNames = (from m in DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam[0])
			select ObjectUtils.Object2String(m["FNAME"])).ToList<string>();
			userNames.ForEach(delegate(string m)
			{
				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(m))
				{
					string qingMailUrl = this.GetQingMailUrl(ctx, serverUrl, protocolVersion, qingMailAppSecret, m, lcid, qingUrl);
					if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(qingMailUrl))
					{
						lstResult.Add(qingMailUrl);
					}
				}
			});
			return lstResult;
		}
		/// <summary>
		/// Returns an empty string when the secret, user name or page URL is blank. The SHA-1
		/// signature covers the database id, user name, app id, secret and timestamp; the secret
		/// itself is not sent.
		/// </summary>
		private string GetQingMailUrl(Context ctx, string serverUrl, string protocolVersion, string appSecret, string userName, int localeId, string qingPageUrl)
		{
			string result;
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(appSecret) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(userName) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(qingPageUrl))
			{
				result = string.Empty;
			}
			else
			{
				string timestamp = DateTimeFormatUtils.GetTimestamp(DateTime.Now).ToString();
				string dBId = ctx.DBId;
				string signature = SHA1Util.GetSignature(new string[]
				{
					dBId,
					userName,
					"QingAppId",
					appSecret,
					timestamp
				});
				// The V1 payload is positional and pipe-delimited: it starts with an empty field
				// and has three empty fields before the page URL.
				string payload = string.Format("|{0}|{1}|{2}|{3}|{4}|{5}|{6}||||{7}", new object[]
				{
					dBId,
					userName,
					"QingAppId",
					signature,
					timestamp,
					localeId,
					"LightAnalysisMenu",
					qingPageUrl
				});
				// V2 sends the same values as a JSON object, with a Mode field and a null
				// UserFrom.
				if (protocolVersion == "V2")
				{
					string userFrom = null;
					object v2Payload = new
					{
						DatabaseId = dBId,
						AppId = "QingAppId",
						ViewerName = userName,
						Sign = signature,
						Timestamp = timestamp,
						LCID = localeId,
						UserFrom = userFrom,
						RedirectFormId = "LightAnalysisMenu",
						RedirectFormLayoutId = qingPageUrl,
						Mode = "SimPas"
					};
					payload = JsonUtil.Serialize(v2Payload, true);
				}
				// The payload is encoded to bytes with the start-app argument encoding, then to
				// Base64, and passed as the ud parameter.
				payload = StartAppParameterUtils.GetUDArgsEncode().GetBytes(payload).ToBase64();
				result = string.Format("{0}/html5/index.aspx?ud={1}", serverUrl, payload);
			}
			return result;
		}
		private string GetQingMailAppSecret(Context ctx)
		{
			// Reads the secret only for a passport entry whose FFORBIDSTATUS is 'A'. When none is
			// found, an empty or null value is returned and callers produce no signed links.
			string appSecret = DBUtils.ExecuteScalar<string>(ctx, "SELECT FAPPSECRET FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID=@FAPPID AND FFORBIDSTATUS='A'", "", new SqlParam[]
			{
				new SqlParam("@FAPPID", KDDbType.AnsiString, "QingAppId")
			});
			// A 32-character value is used as is. Any other non-empty value is read as Base64
			// ciphertext, decrypted, and re-encoded as Base64.
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(appSecret) && appSecret.Length != 32)
			{
				appSecret = new AESEncryptor("SimplePassport").Decrypt(Convert.FromBase64String(appSecret)).ToBase64();
			}
			return appSecret;
		}
		/// <summary>
		/// Uses FDataQingUrl when it is set, else the request-derived analytics host URL.
		/// </summary>
		public string GetQingDataUrl(Context ctx)
		{
			DynamicObject qingConfig = this.GetQingConfig(ctx);
			string dataQingUrl = ObjectUtils.Object2String(qingConfig["FDataQingUrl"]);
			string result;
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataQingUrl))
			{
				result = dataQingUrl;
			}
			else
			{
				result = this.GetQingHostUrlConvert(ctx);
			}
			return result;
		}
		public string GetCloudDataUrl(Context ctx)
		{
			DynamicObject qingConfig = this.GetQingConfig(ctx);
			string dataCloudUrl = ObjectUtils.Object2String(qingConfig["FDataK3CloudUrl"]);
			string currentSiteUrl = KDConfiguration.Current.CurrentSiteUrl;
			string result;
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataCloudUrl))
			{
				result = dataCloudUrl;
			}
			else
			{
				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentSiteUrl) && !currentSiteUrl.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase) && !currentSiteUrl.StartsWith("https://localhost", StringComparison.OrdinalIgnoreCase) && !currentSiteUrl.StartsWith("http://127.0.0.1", StringComparison.OrdinalIgnoreCase) && !currentSiteUrl.StartsWith("https://127.0.0.1", StringComparison.OrdinalIgnoreCase))
				{
					result = currentSiteUrl;
				}
				else
				{
					result = this.GetCloudHostUrl(ctx);
				}
			}
			return result;
		}
		/// <summary>
		/// Uses the same FMailK3CloudUrl setting as the mail links, falling back to the
		/// request-derived site URL.
		/// </summary>
		public string GetCloudInternetUrl(Context ctx)
		{
			DynamicObject qingConfig = this.GetQingConfig(ctx);
			string mailCloudUrl = ObjectUtils.Object2String(qingConfig["FMailK3CloudUrl"]);
			string result;
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mailCloudUrl))
			{
				result = mailCloudUrl;
			}
			else
			{
				result = this.GetCloudHostUrl(ctx);
			}
			return result;
		}
		/// <summary>
		/// A blank board id is invalid. A missing or blank stored version and a null ver both count
		/// as "1", so a null ver against a board with no row returns true. The comparison is
		/// trimmed and case-sensitive.
		/// </summary>
		public bool QingBoardVerVaild(Context ctx, string ver, string boardid)
		{
			bool result;
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(boardid))
			{
				result = false;
			}
			else
			{
				string boardVersion = DBUtils.ExecuteScalar<string>(ctx, "SELECT FVERNO FROM T_BAS_BOARDMANAGER WHERE FID=@FID", "1", new SqlParam[]
				{
					new SqlParam("@FID", KDDbType.Int64, boardid)
				});
				if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(boardVersion))
				{
					boardVersion = "1";
				}
				result = (ver ?? "1").Trim().Equals(boardVersion.Trim());
			}
			return result;
		}
	}
}
