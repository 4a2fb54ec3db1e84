/*
 * Drives a cookie-based session against the portal at BaseUrl. Logon walks the login handshake
 * and, on success, wraps the filled CookieContainer in a CheckSession, and later calls reuse that
 * container so the server sees the same session. GetActiveCatalog picks one of three per-type
 * scrapers. Each posts a command to CommandManager/Execute, parses the HTML grid carried in the
 * JSON reply and builds a CatalogRecord from the first usable row. SimpleDownloadActiveCatalog, or
 * GetActiveListInfo followed by DownloadListFile, saves the catalog file under a GUID name in
 * bufferFolder, unpacking zip archives, and returns the path of an XML file. Most failures come
 * back through an out error string, with "" or null as the returned value.
 */
using System;
using System.Net;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using Newtonsoft.Json.Linq;
using System.IO;
using Ionic.Zip;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Finmonitoring.Classes;
using HtmlAgilityPack;
using System.Globalization;

namespace DRADELIN.Finmonitoring
{
	/// <summary>
	/// All members are static; the only state carried between calls is the CookieContainer the
	/// caller passes back in.
	/// </summary>
	public class Check
	{
		/// <summary>
		/// Connect timeout handed to SimpleRequest for page and command requests; the file
		/// downloads pass -1 instead.
		/// </summary>
		protected static int _maxTimeOut = 10000;

		/// <summary>
		/// Public and mutable, so changing it moves every URL built in this class, LoginUrl
		/// included; it ends in a slash, so relative paths such as "account/login" are appended
		/// directly.
		/// </summary>
		public static string BaseUrl = "https://portal.fedsfm.ru/";

		/// <summary>
		/// Shape of a CommandManager/Execute reply: the scrapers read Content, an HTML fragment
		/// parsed with HtmlAgilityPack, while CommandResultType is not read in this class.
		/// </summary>
		public class JSONResult
		{
			public long CommandResultType { get; set; }
			public string Content { get; set; }
		}

		/// <summary>
		/// Also sent as the Referer of every ExecutePost call.
		/// </summary>
		protected static string LoginUrl { get { return (BaseUrl + "account/login"); } }

		/// <summary>
		/// Sends vals as a JSON body with the same header pair GetXmlRequestHeaders builds and
		/// returns the response text only on HTTP 200. Any other status, or no response at all,
		/// yields "" with no error reported, so callers cannot tell an empty reply from a failure.
		/// </summary>
		public static string ExecutePost(string url, CookieContainer cookies, string vals)
		{
			string res = "";

			List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
			headers.Add(new KeyValuePair<string, string>("Accept-Language", "ru-RU,ru;q=0.8,en-US;q=0.5,en;q=0.3"));
			headers.Add(new KeyValuePair<string, string>("X-Requested-With", "XMLHttpRequest"));

			SimpleRequest sr = new SimpleRequest(
				url: url, metod: HttpMetod.POST, cookies: cookies, conTimeOut: _maxTimeOut, userContentType: "application/json; charset=utf-8", requestHeaders: headers,
				referer: LoginUrl, userAccept: "application/json, text/javascript, */*; q=0.01", usingKeepAlive: true, credentials: null, proxy: null);
			SimpleResponse rs = sr.Execute(postData: vals, encoding: null);
			if (rs != null && rs.Response != null && rs.Response.StatusCode == System.Net.HttpStatusCode.OK)
			{
				res = rs.ResultHtml;
			}

			return res;
		}

		/// <summary>
		/// Each step runs only if the previous one succeeded. It GETs the login page and checks it
		/// for the expected marker text, POSTs the credentials as JSON and requires IsAuthenticated
		/// to be a JSON boolean true. It then follows RedirectUrl, confirms the landing page with
		/// IsLoginned and makes four dashboard posts. Any step that sets error makes the method
		/// return null instead of a session.
		/// </summary>
		public static CheckSession Logon(string login, string password, string bufferFolder, out string error)
		{
			error = "";
			// Filled by every request of the handshake and then becomes the session state of the
			// returned CheckSession.
			CookieContainer _cookieContainer = new CookieContainer();

			SimpleRequest sr = new SimpleRequest(url: LoginUrl, metod: HttpMetod.GET, cookies: _cookieContainer, conTimeOut: _maxTimeOut,
				userAccept: "text/html,application/xhtml+xml,application/xml;q=0.9,image/avif,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3;q=0.9");
			SimpleResponse rs = sr.Execute(postData: null, encoding: null);
			if (rs != null && rs.Response != null)
			{
				if (rs.Response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					// Called before the credential POST, so whatever it adds to the container goes
					// out with that request.
					rs.AppendCookies(_cookieContainer);
					if (rs.ResultHtml.Contains("Вход в личный кабинет"))
					{
						// JsonConvert.ToString quotes and escapes each value, so quotes or
						// backslashes in a credential cannot break the body, and null is sent as
						// an empty string; for login ab the body starts {"Login":"ab",...
						string post = "{\"Login\":" + JsonConvert.ToString(login ?? "") + ",\"Password\":" + JsonConvert.ToString(password ?? "") + "}";
						// Posted back to the login URL; a non-200 reply fills error, which skips
						// all parsing below.
						string jsonAnswer = ExecutePostXmlRequest(url: LoginUrl, refUrl: "", postData: post, cookies: _cookieContainer, error: out error);
						if (string.IsNullOrEmpty(error))
						{
							try
							{
								// A reply that is valid JSON but not an object makes this cast
								// throw, and the catch below turns it into error.
								JObject jsonObj = (JObject)JsonConvert.DeserializeObject(jsonAnswer);
								if (jsonObj != null)
								{
									// The flag must be present and typed as a JSON boolean; a
									// string such as "true" is treated as missing.
									if((jsonObj.GetValue("IsAuthenticated") != null) && jsonObj.GetValue("IsAuthenticated").Type == JTokenType.Boolean)
									{
										if (Convert.ToBoolean(jsonObj.GetValue("IsAuthenticated").ToObject(typeof(Boolean))))
										{
											if (jsonObj.GetValue("RedirectUrl") != null)
											{
												string redirUrl = jsonObj.GetValue("RedirectUrl").ToString();
												// Strips one leading slash because BaseUrl already
												// ends in one: "/Home/Index" becomes BaseUrl +
												// "Home/Index".
												if (redirUrl.StartsWith("/")) { redirUrl = redirUrl.Substring(1, redirUrl.Length - 1); }
												sr = new SimpleRequest(url: (BaseUrl + redirUrl), metod: HttpMetod.GET, cookies: _cookieContainer, conTimeOut: _maxTimeOut);
												rs = sr.Execute(postData: null, encoding: null);
												if (rs != null && rs.Response != null)
												{
													if(rs.Response.StatusCode == System.Net.HttpStatusCode.OK)
													{
														if (IsLoginned(rs.ResultHtml))
														{
															// These four posts go through ExecutePost and their
															// replies are overwritten without being checked, so
															// their failure does not fail the login; the menu id
															// and dashboard parameters are sent verbatim.
															jsonAnswer = ExecutePost((BaseUrl + "PortalPage/UserMenu"), _cookieContainer, "{\"menuId\":\"69a1135c-8ffd-468b-97b1-70d070d93dac\"}");
															jsonAnswer = ExecutePost((BaseUrl + "StartPage/TerroristCatalogUserDashboard"), _cookieContainer, "{\"rowIndex\":0,\"pageLength\":10}");
															jsonAnswer = ExecutePost((BaseUrl + "StartPage/FormalizedMessageUserDashboardAsync"), _cookieContainer, "{\"PeriodType\":1}");
															jsonAnswer = ExecutePost((BaseUrl + "StartPage/SessionLogUserDashboardAsync"), _cookieContainer, "{\"PeriodType\":2}");
														}
														else
														{
															error = "Неивестная ошибка авторизации";
														}
													}
													else
													{
														error = "Неизвестный статус ответа (3)";
													}
												}
												else
												{
													error = "Ответ не получен (3)";
												}
											}
											else
											{
												error = "Атрибут переадресации не обнаружен";
											}
										}
										else
										{
											// On refusal the server's Message is shown if it is
											// non-empty, otherwise a fixed wrong-credentials text.
											object message = jsonObj.GetValue("Message").ToObject(typeof(string));
											if (message != null && !string.IsNullOrEmpty(message.ToString()))
											{
												error = message.ToString();
											}
											else
											{
												error = "Неверно указан логин или пароль";
											}
										}
									}
									else
									{
										error = "Атрибут статуса авторизации отсутствует";
									}
								}
								else
								{
									error = "Ошибка преобразования JSON-объекта";
								}
							}
							catch (Exception ex)
							{
								error = ex.Message;
							}
						}
					}
					else
					{
						error = "Неизвестная страница авторизации";
					}
				}
				else
				{
					error = "Неизвестный статус ответа (1)";
				}
			}
			else
			{
				error = "Ответ не получен (1): " + (sr == null ? null : sr.OriginalError);
			}

			// An error from any branch discards the container, so callers only get a CheckSession
			// after a completed handshake.
			if (!string.IsNullOrEmpty(error))
			{
				_cookieContainer = null;
			}

			return (_cookieContainer == null ? null : new CheckSession(_cookieContainer));
		}

		/// <summary>
		/// Detects a logged-in page by a fixed title marker in its HTML; content must not be null,
		/// since Contains is called on it directly.
		/// </summary>
		public static bool IsLoginned(string content)
		{
			if (!content.Contains("РФМ. Личный кабинет")) { return false; }
			return true;
		}

		/// <summary>
		/// Returns the text strictly between the first fPattern and the next sPattern after it, or
		/// "" when either is missing. Example: val "f('/a/b')", fPattern "('/", sPattern "'" gives
		/// fpi 1, start 4, spi 7 and result "a/b". The search starts after fPattern, so overlapping
		/// patterns are not matched inside it.
		/// </summary>
		protected static string GetPartString(string val, string fPattern, string sPattern)
		{
			string result = "";
			int fpi = val.IndexOf(fPattern);
			if(fpi > -1)
			{
				int spi = val.IndexOf(sPattern, (fpi + fPattern.Length));
				if(spi > -1)
				{
					result = val.Substring((fpi + fPattern.Length), (spi - (fpi + fPattern.Length)));
				}
			}
			return result;
		}

		/// <summary>
		/// Fetches the active file of the given type from a fixed URL and returns the full path of
		/// an XML file, or "" with error set. Terror arrives as a zip that is unpacked; MoneyBlock
		/// and Weapon are saved directly as .xml.
		/// </summary>
		public static string SimpleDownloadActiveCatalog(CookieContainer cookies, RosFinCatalogType catalogType, string bufferFolder, out string error)
		{
			error = "";
			string xmlFullPath = "";

			string activeCatalogUrl = "";
			bool isArchive = false;
			// Any other enum value leaves activeCatalogUrl empty and ends in the unknown-type
			// error.
			switch (catalogType)
			{
				case RosFinCatalogType.Terror:
					activeCatalogUrl = BaseUrl + "SkedDownload/GetActiveSked?type=xml21";
					isArchive = true;
					break;

				case RosFinCatalogType.MoneyBlock:
					activeCatalogUrl = BaseUrl + "XmlCatalogDownload/GetActiveMvk?type=xml";
					break;

				case RosFinCatalogType.Weapon:
					activeCatalogUrl = BaseUrl + "XmlCatalogDownload/GetActiveOONRus";
					break;
			}


			if (activeCatalogUrl != "")
			{
				// Uses -1 as the connect timeout rather than _maxTimeOut.
				SimpleRequest request = new SimpleRequest(url: activeCatalogUrl, metod: HttpMetod.GET, cookies: cookies, conTimeOut: -1);

				// A fresh GUID names both the downloaded file and the extraction folder, so
				// repeated downloads into one bufferFolder do not collide; bufferFolder itself is
				// not created here, unlike in DownloadListFile.
				string fold = Guid.NewGuid().ToString();

				if (isArchive)
				{
					string zipFileName = bufferFolder + "/" + fold + ".zip";
					if (request.DownloadFile(fullFileName: zipFileName, encoding: null))
					{
						// A downloaded file that is not a valid zip is rejected with a format
						// error instead of being read.
						if (ZipFile.IsZipFile(zipFileName))
						{
							ZipFile zipFile = ZipFile.Read(zipFileName);

							Directory.CreateDirectory(bufferFolder + "/" + fold);

							// Entries are extracted with overwrite, so an entry whose name repeats
							// replaces the earlier file.
							foreach (ZipEntry zEntry in zipFile)
							{
								zEntry.Extract((bufferFolder + "/" + fold), ExtractExistingFileAction.OverwriteSilently);
							}

							// Only the top level of the extraction folder is scanned, and the
							// first file whose extension equals ".xml" exactly (ordinal,
							// case-sensitive) is taken. GetFiles does not guarantee an order, so
							// when an archive holds several XML files, which one is taken is not
							// fixed.
							foreach (FileInfo fileInf in (new DirectoryInfo(bufferFolder + "/" + fold)).GetFiles())
							{
								if (fileInf.Extension == ".xml")
								{
									xmlFullPath = fileInf.FullName;
									break;
								}
							}

							if (string.IsNullOrEmpty(xmlFullPath)) error = "non xml-files in archive";
						}
						else
						{
							error = "zip file error format";
						}
					}
					else
					{
						error = "download file fail: " + request.OriginalError;
					}
				}
				else
				{
					// Non-archive types are written straight to a GUID .xml name, and that path is
					// returned without checking what was downloaded.
					string fname = bufferFolder + "/" + fold + ".xml";
					if (request.DownloadFile(fullFileName: fname, encoding: null))
					{
						xmlFullPath = fname;
					}
					else
					{
						error = "download file fail: " + request.OriginalError;
					}
				}
			}
			else
			{
				error = "неизвестный тип перечня";
			}

			return xmlFullPath;
		}

		/// <summary>
		/// Second step of the two-call download path. list.XmlFileKey must already hold the key set
		/// by GetActiveListInfo, and list.IDTerroristCatalog is sent as the catalog id. The command
		/// reply's Content carries a script call whose path is POSTed to get a page with a
		/// redirect. That redirect URL is downloaded as a zip and unpacked as in
		/// SimpleDownloadActiveCatalog.
		/// </summary>
		public static string DownloadListFile(CookieContainer cookies, CatalogRecord list, string bufferFolder, out string error)
		{
			error = "";
			// Unlike SimpleDownloadActiveCatalog, this method creates the buffer folder when it is
			// absent.
			if(!Directory.Exists(bufferFolder)) Directory.CreateDirectory(bufferFolder);

			string xmlFullPath = "";

			// IDTerroristCatalog is spliced in unquoted, so its text must itself be a valid JSON
			// value, while XmlFileKey is wrapped in quotes.
			string postData = "{\"Id\":\"e3cae079-fcbd-4660-b316-691b97752b83\",\"Parameters\":[{\"Name\":\"IDTerroristCatalog\",\"Value\":" + list.IDTerroristCatalog + "},{\"Name\":\"IDFile\",\"Value\":\"" + list.XmlFileKey + "\"}],\"KbObjectType\":4,\"IsNotHyperlink\":true}";
			var cmdResult = ExecutePostXmlRequest(url: (BaseUrl + "CommandManager/Execute"), refUrl: BaseUrl, postData: postData, cookies: cookies, error: out error);
			if (string.IsNullOrEmpty(error))
			{
				try
				{
					JObject jsonObj = (JObject)JsonConvert.DeserializeObject(cmdResult);
					if (jsonObj != null)
					{
						if ((jsonObj.GetValue("Content") != null) && !string.IsNullOrEmpty(jsonObj.GetValue("Content").ToString()))
						{
							// The pattern includes the leading "/", so the extracted path has none
							// and joins BaseUrl directly: PortalUserFormInternal('/x/y', ...)
							// yields "x/y".
							string contentFileUrl = GetPartString(val: jsonObj.GetValue("Content").ToString(), fPattern: "PortalUserFormInternal('/", sPattern: "'");
							if (!string.IsNullOrEmpty(contentFileUrl))
							{
								// POST with no body that asks for HTML, because the reply is
								// scanned as a page for a script redirect rather than parsed as
								// JSON.
								SimpleRequest sr = new SimpleRequest(
									url: (BaseUrl + contentFileUrl), metod: HttpMetod.POST, cookies: cookies, conTimeOut: _maxTimeOut, userContentType: "text/html",
									requestHeaders: GetXmlRequestHeaders(),
									referer: BaseUrl, userAccept: "text/html, */*; q=0.01", usingKeepAlive: true, credentials: null, proxy: null);
								SimpleResponse rs = sr.Execute(postData: null, encoding: null);
								if(rs != null && rs.Response != null)
								{
									if(rs.Response.StatusCode == System.Net.HttpStatusCode.OK)
									{
										// The file URL is cut from the page's script redirect and
										// used without prefixing BaseUrl.
										string dwnFileUrl = GetPartString(rs.ResultHtml, "top.location.href = '", "'");
										if (!string.IsNullOrEmpty(dwnFileUrl))
										{
											// The URL was cut from HTML-escaped script text, so
											// "&amp;" must become "&" or the query parameters
											// would be mangled.
											dwnFileUrl = dwnFileUrl.Replace("&amp;", "&");

											sr = new SimpleRequest(url: dwnFileUrl, metod: HttpMetod.GET, cookies: cookies, conTimeOut: -1);

											// Same GUID naming and unpack-then-pick-first-.xml
											// steps as SimpleDownloadActiveCatalog, with the same
											// case-sensitive, top-level-only scan.
											string fold = Guid.NewGuid().ToString();

											string zipFileName = bufferFolder + "/" + fold + ".zip";
											if (sr.DownloadFile(fullFileName: zipFileName, encoding: null))
											{
												if (ZipFile.IsZipFile(zipFileName))
												{
													ZipFile zipFile = ZipFile.Read(zipFileName);

													Directory.CreateDirectory(bufferFolder + "/" + fold);

													foreach (ZipEntry zEntry in zipFile)
													{
														zEntry.Extract((bufferFolder + "/" + fold), ExtractExistingFileAction.OverwriteSilently);
													}

													foreach (FileInfo fileInf in (new DirectoryInfo(bufferFolder + "/" + fold)).GetFiles())
													{
														if (fileInf.Extension == ".xml")
														{
															xmlFullPath = fileInf.FullName;
															break;
														}
													}

													if (string.IsNullOrEmpty(xmlFullPath)) error = "non xml-files in archive";
												}
												else
												{
													error = "zip file error format";
												}
											}
											else
											{
												error = "download file fail: " + sr.OriginalError;
											}
										}
										else
										{
											error = "download file url is empty";
										}
									}
									else
									{
										error = "response state fail (3)";
									}
								}
								else
								{
									error = "response is null (3)";
								}
							}
							else
							{
								error = "file url is empty";
							}
						}
						else
						{
							error = "Content attribute is null or empty";
						}
					}
					else
					{
						error = "JSON convert fail";
					}
				}
				catch(Exception ex)
				{
					error = ex.Message;
				}
			}

			return xmlFullPath;
		}

		/// <summary>
		/// Must run before DownloadListFile: it asks the command endpoint about the catalog and
		/// stores the file key found in the reply into list.XmlFileKey. It returns true only when
		/// that key parses as a Guid.
		/// </summary>
		public static bool GetActiveListInfo(CookieContainer cookies, CatalogRecord list, out string error)
		{
			error = "";
			bool result = false;

			string postData = "{\"Id\":\"eb02fee5-a1f3-4029-aaa6-70e7211386b8\",\"Parameters\":[{\"Name\":\"IDTerroristCatalog\",\"Value\":" + list.IDTerroristCatalog + "}],\"KbObjectType\":4}";
			var cmdResult = ExecutePostXmlRequest(url: (BaseUrl + "CommandManager/Execute"), refUrl: BaseUrl, postData: postData, cookies: cookies, error: out error);
			if (string.IsNullOrEmpty(error))
			{
				string fileKey = GetPartString(val: cmdResult, fPattern: "'Name':'idxml','Value':'", sPattern: "'");
				if (string.IsNullOrEmpty(fileKey)) { fileKey = GetPartString(val: cmdResult, fPattern: "\\u0027Name\\u0027:\\u0027idxml\\u0027,\\u0027Value\\u0027:\\u0027", sPattern: "\\u0027"); }

				if (!string.IsNullOrEmpty(fileKey))
				{
					try
					{
						// new Guid throws on a malformed key; the catch turns that into error and
						// leaves the result false.
						list.XmlFileKey = new Guid(fileKey);
						result = true;
					}
					catch(Exception ex)
					{
						error = ex.Message;
					}
				}
				else
				{
					error = "fileKey is empty";
				}
			}

			return result;
		}

		/// <summary>
		/// Builds a new list on every call, with the same language and AJAX headers as ExecutePost.
		/// </summary>
		protected static List<KeyValuePair<string, string>> GetXmlRequestHeaders()
		{
			List<KeyValuePair<string, string>> res = new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Accept-Language", "ru-RU,ru;q=0.8,en-US;q=0.5,en;q=0.3"),
				new KeyValuePair<string, string>("X-Requested-With", "XMLHttpRequest")
			};

			return res;
		}

		
		/// <summary>
		/// Shared POST helper for JSON command calls. Unlike ExecutePost, it reports a non-200
		/// status or a missing response through error and takes the Referer from refUrl. The result
		/// is "" on failure, so callers test error before using it.
		/// </summary>
		protected static string ExecutePostXmlRequest(string url, string refUrl, string postData, CookieContainer cookies, out string error)
		{
			error = "";
			string result = "";
			SimpleRequest sr = new SimpleRequest(
				url: url, metod: HttpMetod.POST, cookies: cookies, conTimeOut: _maxTimeOut, userContentType: "application/json; charset=utf-8", requestHeaders: GetXmlRequestHeaders(),
				referer: refUrl, userAccept: "application/json, text/javascript, */*; q=0.01", usingKeepAlive: true, credentials: null, proxy: null);
			SimpleResponse rs = sr.Execute(postData: postData, encoding: null);
			if (rs != null && rs.Response != null)
			{
				if (rs.Response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					result = rs.ResultHtml;
				}
				else
				{
					error = "Неизвестный статус ответа (1)";
				}
			}
			else
			{
				error = "Ответ не получен";
			}

			return result;
		}

		/// <summary>
		/// Posts a fixed command, takes the catalog id from the raw reply text, then walks the
		/// first dxgvCSD grid for a row whose second cell has a link and whose sixth, seventh or
		/// eighth cell holds a dd.MM.yyyy date. The first such row gives the record, and a
		/// follow-up command is then sent for the catalog id.
		/// </summary>
		protected static CatalogRecord GetActiveCatalog_Terror(CookieContainer cookies, out string error)
		{
			error = "";
			CatalogRecord result = null;
			string jurl = "";       //ссылка на загрузку Json-объекта каталога
			string fUrl = BaseUrl + "/CommandManager/Execute";
			string post = "{\"Id\":\"a3fece6b-61f6-4ce4-bd6b-ed6fd6c960e7\", \"KbObjectType\":\"4\", \"Parameters\":[], \"State\":\"0\"}";
			string strJson = ExecutePostXmlRequest(url: fUrl, refUrl: BaseUrl, postData: post, cookies: cookies, error: out error);
			if (string.IsNullOrEmpty(error))
			{
				try
				{
					string IDTerroristCatalog = "";
					// Only the first item GetTagsData returns for these markers is kept; it is
					// used only for the follow-up command below.
					List<string> tgList = OBBELOR.Libs.Text.Html.GetTagsData("{'idxmlcatalog':", ",'", strJson);
					if(tgList.Count > 0) { IDTerroristCatalog = tgList.FirstOrDefault(); }

					// An empty reply deserializes to null, so jres.Content throws on the next
					// lines and the catch clears result.
					JSONResult jres = JsonConvert.DeserializeObject(strJson, typeof(JSONResult)) as JSONResult;

					HtmlDocument doc = new HtmlDocument();
					doc.LoadHtml(jres.Content);
					if (doc.DocumentNode != null)
					{
						// Only the first div with exactly this class attribute is searched; if it
						// is absent, result stays null and error stays empty.
						HtmlNode content = doc.DocumentNode.SelectSingleNode("//div[@class='dxgvCSD']");
						if (content != null)
						{
							foreach (HtmlNode nd1 in content.ChildNodes)
							{
								if (nd1.Name == "table")
								{
									foreach (HtmlNode nd2 in nd1.ChildNodes)
									{
										if (nd2.Name == "tr")
										{
											// n counts only td children, so whitespace text nodes
											// between cells do not shift the index; case 1 is the
											// second cell.
											int n = 0;
											foreach (HtmlNode nd3 in nd2.ChildNodes)
											{
												if (nd3.Name == "td")
												{
													switch (n)
													{
														case 1:
															// jurl is declared outside the loops, so a link
															// found in an earlier row is still set when later
															// rows are examined.
															HtmlNode htmlLink = nd3.ChildNodes.FirstOrDefault(x => (x.Name == "a"));
															if (htmlLink != null)
															{
																HtmlNode attr = htmlLink;
																if ((attr != null) && (attr.Attributes["href"] != null))
																{
																	jurl = htmlLink.Attributes["href"].Value;
																}
															}
															break;

														// Cells 5 to 7 are tried in order, and the first one
														// that parses creates the record; since DownloadUrl
														// is then non-empty, the check after n++ stops the
														// row.
														case 5:
														case 6:
														case 7:
															if (!string.IsNullOrEmpty(jurl))
															{
																DateTime dt = new DateTime(1900, 1, 1);
																if (DateTime.TryParseExact(nd3.InnerHtml, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
																{
																	result = new CatalogRecord();
																	result.CatalogType = RosFinCatalogType.Terror;

																	// Date and number are both filled with the same
																	// formatted date, e.g. "05.03.2021" for each.
																	result.TerroristCatalogDate = dt.ToString("dd.MM.yyyy");
																	result.TerroristCatalogNumber = dt.ToString("dd.MM.yyyy");
																	result.DownloadUrl = jurl;
																	result.IsActive = true;
																}
															}
															break;
													}

													n++;
													if ((result != null) && (result.DownloadUrl != "")) { break; }
												}
											}

											// These breaks carry the stop outward through the row
											// and table loops, so only the first matching row is
											// used.
											if (result != null) { break; }
										}
									}
								}

								if (result != null) { break; }
							}
						}
					}
					else
					{
						error = "ошибка загрузки контента";
					}

					// Runs only when both a record and a catalog id were found. Its reply is
					// ignored, but its out error replaces this method's error, so a failed
					// follow-up returns the record together with a non-empty error.
					if ((result != null) && (!string.IsNullOrEmpty(IDTerroristCatalog)))
					{
						string fUrlSite = BaseUrl + "/CommandManager/Execute";
						string postSite = "{\"Id\": \"c28514cb-b99b-42de-9afa-232c45f82b1f\",\"KbObjectType\": 4,\"Parameters\": [{\"Condition\": 1,\"Name\": \"IDTerroristCatalog\",\"Value\": " + IDTerroristCatalog + "}],\"State\": 0}";
						ExecutePostXmlRequest(url: fUrlSite, refUrl: BaseUrl, postData: postSite, cookies: cookies, error: out error);
					}
				}
				catch (Exception ex)
				{
					result = null;
					error = ex.Message;
				}
			}

			return result;
		}

		/// <summary>
		/// Same command-then-grid scan as the terror scraper with a different command id, but the
		/// record is built in the first cell, with the link text itself as the date. The XPath
		/// "//a" below selects the first anchor anywhere in the parsed fragment, not within the
		/// current cell.
		/// </summary>
		protected static CatalogRecord GetActiveCatalog_MoneyBlock(CookieContainer cookies, out string error)
		{
			error = "";
			CatalogRecord result = null;
			string fUrl = BaseUrl + "/CommandManager/Execute";
			string post = "{\"Id\":\"00d19daa-f42e-4634-9dae-47a1199ff70c\", \"KbObjectType\":\"3\", \"Parameters\":[], \"State\":\"0\"}";
			string analyze = ExecutePostXmlRequest(url: fUrl, refUrl: BaseUrl, postData: post, cookies: cookies, error: out error);
			if (string.IsNullOrEmpty(error))
			{
				try
				{
					JSONResult jres = JsonConvert.DeserializeObject(analyze, typeof(JSONResult)) as JSONResult;

					HtmlDocument doc = new HtmlDocument();
					doc.LoadHtml(jres.Content);
					if (doc.DocumentNode != null)
					{
						HtmlNode content = doc.DocumentNode.SelectSingleNode("//div[@class='dxgvCSD']");
						if (content != null)
						{
							foreach (HtmlNode nd1 in content.ChildNodes)
							{
								if (nd1.Name == "table")
								{
									foreach (HtmlNode nd2 in nd1.ChildNodes)
									{
										if (nd2.Name == "tr")
										{
											int n = 0;
											foreach (HtmlNode nd3 in nd2.ChildNodes)
											{
												if (nd3.Name == "td")
												{
													switch (n)
													{
														case 0:
															HtmlNode a = doc.DocumentNode.SelectSingleNode("//a");       //для этого перечня почему-то ссылка всегда в первой ячейке таблицы, а не последней
															// A missing href, or link text that is not
															// dd.MM.yyyy, resets result to null and the loops
															// move on to the next row; since the same
															// document-wide anchor is selected each time, every
															// row gives the same outcome.
															if ((a != null) && (a.GetAttributeValue("href", "") != ""))
															{
																result = new CatalogRecord();
																result.DownloadUrl = a.GetAttributeValue("href", "");

																DateTime dt = new DateTime(1900, 1, 1);
																if (DateTime.TryParseExact(a.InnerText, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
																{
																	result.TerroristCatalogDate = dt.ToString("dd.MM.yyyy");
																	result.TerroristCatalogNumber = dt.ToString("dd.MM.yyyy");
																	result.IsActive = true;
																}
																else
																{
																	result = null;
																}
															}
															else
															{
																result = null;
															}

															break;
													}

													n++;
													if ((result != null) && (result.DownloadUrl != "")) { break; }
												}
											}

											if (result != null) { break; }
										}
									}
								}

								if (result != null) { break; }
							}
						}
					}
					else
					{
						error = "ошибка загрузки контента";
					}

					// CatalogType is stamped once after the scan, only on a found record.
					if (result != null)
					{
						result.CatalogType = RosFinCatalogType.MoneyBlock;
					}
				}
				catch (Exception ex)
				{
					result = null;
					error = ex.Message;
				}
			}

			return result;
		}

		/// <summary>
		/// Identical to GetActiveCatalog_MoneyBlock except for the command id and the CatalogType
		/// stamped on the result.
		/// </summary>
		protected static CatalogRecord GetActiveCatalog_Weapon(CookieContainer cookies, out string error)
		{
			error = "";
			CatalogRecord result = null;
			string fUrl = BaseUrl + "/CommandManager/Execute";
			string post = "{\"Id\":\"36baa0e6-935e-4968-92c8-8e9f0c821dac\", \"KbObjectType\":\"3\", \"Parameters\":[], \"State\":\"0\"}";
			string analyze = ExecutePostXmlRequest(url: fUrl, refUrl: BaseUrl, postData: post, cookies: cookies, error: out error);
			if (string.IsNullOrEmpty(error))
			{
				try
				{
					JSONResult jres = JsonConvert.DeserializeObject(analyze, typeof(JSONResult)) as JSONResult;

					HtmlDocument doc = new HtmlDocument();
					doc.LoadHtml(jres.Content);
					if (doc.DocumentNode != null)
					{
						HtmlNode content = doc.DocumentNode.SelectSingleNode("//div[@class='dxgvCSD']");
						if (content != null)
						{
							foreach (HtmlNode nd1 in content.ChildNodes)
							{
								if (nd1.Name == "table")
								{
									foreach (HtmlNode nd2 in nd1.ChildNodes)
									{
										if (nd2.Name == "tr")
										{
											int n = 0;
											foreach (HtmlNode nd3 in nd2.ChildNodes)
											{
												if (nd3.Name == "td")
												{
													switch (n)
													{
														case 0:
															HtmlNode a = doc.DocumentNode.SelectSingleNode("//a");       //для этого перечня почему-то ссылка всегда в первой ячейке таблицы, а не последней
															if ((a != null) && (a.GetAttributeValue("href", "") != ""))
															{
																result = new CatalogRecord();
																result.DownloadUrl = a.GetAttributeValue("href", "");

																DateTime dt = new DateTime(1900, 1, 1);
																if (DateTime.TryParseExact(a.InnerText, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
																{
																	result.TerroristCatalogDate = dt.ToString("dd.MM.yyyy");
																	result.TerroristCatalogNumber = dt.ToString("dd.MM.yyyy");
																	result.IsActive = true;
																}
																else
																{
																	result = null;
																}
															}
															else
															{
																result = null;
															}

															break;
													}

													n++;
													if ((result != null) && (result.DownloadUrl != "")) { break; }
												}
											}

											if (result != null) { break; }
										}
									}
								}

								if (result != null) { break; }
							}
						}
					}
					else
					{
						error = "ошибка загрузки контента";
					}

					if (result != null)
					{
						result.CatalogType = RosFinCatalogType.Weapon;
					}
				}
				catch(Exception ex)
				{
					result = null;
					error = ex.Message;
				}
			}

			return result;
		}

		/// <summary>
		/// Dispatches to the scraper for the type; an unrecognised enum value returns null with an
		/// error message.
		/// </summary>
		public static CatalogRecord GetActiveCatalog(RosFinCatalogType catalogType, CookieContainer cookies, out string error)
		{
			switch (catalogType)
			{
				case RosFinCatalogType.Terror:
					return GetActiveCatalog_Terror(cookies, out error);

				case RosFinCatalogType.MoneyBlock:
					return GetActiveCatalog_MoneyBlock(cookies, out error);

				case RosFinCatalogType.Weapon:
					return GetActiveCatalog_Weapon(cookies, out error);
				
				default:
					error = "неизвестный тип каталога";
					return null;
			}
		}

		/// <summary>
		/// Posts to the terror dashboard endpoint that Logon also calls, with rowIndex sent as a
		/// string here, then deserializes the reply into Catalogs and returns its ActiveRecord
		/// unless IsError is set.
		/// </summary>
		public static CatalogRecord GetActiveCatalog_OLD(RosFinCatalogType catalogType, CookieContainer cookies, out string error)
		{
			error = "";
			CatalogRecord result = null;
			string fUrl = BaseUrl + "StartPage/TerroristCatalogUserDashboard";
			string post = "{\"rowIndex\":\"0\",\"pageLength\":10}";
			string jsonAnswer = ExecutePostXmlRequest(url: fUrl, refUrl: BaseUrl, postData: post, cookies: cookies, error: out error);
			if (string.IsNullOrEmpty(error))
			{
				try
				{
					Catalogs recList = (Catalogs)JsonConvert.DeserializeObject(jsonAnswer, typeof(Catalogs));
					if (recList != null)
					{
						if (!recList.IsError)
						{
							result = recList.ActiveRecord;
						}
						else
						{
							error = "list contains error";
						}
					}
					else
					{
						error = "list json parse fail";
					}
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
			}

			return result;
		}

	}
}
