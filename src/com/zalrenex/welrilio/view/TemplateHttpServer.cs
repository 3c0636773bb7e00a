/*
 * Serves template editing over HTTP on top of the base file server, reading and writing template
 * folders kept under the "templates" directory of the application data path. Requests to
 * "/Refresh" reload the board and template configuration and answer with a JSON tree of reading
 * messages. POST or PUT requests to "/Save" write the posted files and answer with a count. Other
 * requests go to the base server, which calls back into ProcessInterpretExtra for "templates:"
 * values that are expanded into JSON or HTML listings. A "refresh" query parameter on any request
 * that gets past "/Refresh" triggers a reload after the request has been handled.
 */
namespace com.zalrenex.welrilio.view
{
	#region

	using com.zalrenex.wijilib;
	using com.zalrenex.wijilib.config;
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Resources;
	using System.Text;
	using System.Windows.Forms;

	#endregion

	public class TemplateHttpServer : SimpleHTTPServer
	{
		/// <summary>
		/// Passed as the variant argument to getConfigTemplate whenever a template's translated
		/// title is looked up for the listings.
		/// </summary>
		protected String _currentTemplatesVariant;

		public TemplateHttpServer(String path) : base(path)
		{ }

		public TemplateHttpServer(String path, Int32 port) : base(path, port)
		{ }

		/// <summary>
		/// Returns null for any value without the "templates:" prefix; otherwise returns the
		/// expanded text.
		/// </summary>
		protected override String ProcessInterpretExtra(HttpListenerContext context, String val)
		{
			return ProcesssInterpretTemplates(context, val);
		}

		/// <summary>
		/// "/Refresh" is answered in full here and returns early. "/Save" replaces the base
		/// handling. The "refresh" query check runs last, so any reload happens after the response
		/// has been produced.
		/// </summary>
		protected override void Process(HttpListenerContext context)
		{
			if (this.ProcessRefreshRequest(context)) return;
			if (!this.ProcessPutTemplate(context))
				base.Process(context);
			this.ProcessRefreshTemplate(context);
		}

		/// <summary>
		/// Expands the keywords "files", "trans" and "json" (case-insensitive) for one template
		/// folder. The while loop only serves as a breakable block. val comes back unchanged when
		/// the folder is missing, the keyword is unknown or config.json is absent.
		/// </summary>
		protected String ProcesssInterpretOneTemplatePath(HttpListenerContext context, String val, String templatePath, Boolean trans)
		{
			while (templatePath != null)
			{ // To allow break
				if (Directory.Exists(templatePath))
				{
					if (string.Equals(val, "files", StringComparison.InvariantCultureIgnoreCase))
					{
						StringBuilder sb2 = new StringBuilder("[");
						Boolean first = true;
						// Builds a JSON array of {name, file, content}, one entry per file
						// anywhere below the "files" subfolder; with no such subfolder the result
						// is "[]".
						String dir1 = Path.Combine(templatePath, "files");
						if (Directory.Exists(dir1))
						{
							foreach (String file in Directory.GetFiles(dir1, "*", SearchOption.AllDirectories))
							{
								if (!first) sb2.Append(",");
								// Keeps the path relative to the files folder, leading separator
								// included, e.g. ".../files/a/b.txt" gives "\a\b.txt" on Windows.
								string name = file.Substring(dir1.Length);
								String content = File.ReadAllText(file, Encoding.UTF8);
								// Invalid UTF-8 bytes decode to the replacement character, so
								// finding it triggers a second read as ISO-8859-15.
								if (content.IndexOf("�", StringComparison.Ordinal) >= 0)
								{ // invalid encoding
									content = File.ReadAllText(file, Encoding.GetEncoding("iso-8859-15"));
								}
								sb2.Append("{").Append(JsonConvert.ToString("name")).Append(":").Append(JsonConvert.ToString(name)).Append(",").Append(JsonConvert.ToString("file")).Append(":")
								   .Append(JsonConvert.ToString(name)).Append(",").Append(JsonConvert.ToString("content")).Append(":").Append(JsonConvert.ToString(content)).Append("}");
								first = false;
							}
							sb2.Append("]");
							val = sb2.ToString();
						}
						else val = "[]";
						break;
					}
					if (string.Equals(val, "trans", StringComparison.InvariantCultureIgnoreCase))
					{
						StringBuilder sb2 = new StringBuilder("[");
						Boolean first = true;
						String dir1 = templatePath;
						// Finds translation files at any depth, e.g. "config-fr.ini" and
						// "config-.ini", and emits {lang, file, name, content} for each.
						foreach (String file in Directory.GetFiles(dir1, "config-*.ini", SearchOption.AllDirectories))
						{
							if (!first) sb2.Append(",");
							String lang = Path.GetFileNameWithoutExtension(file);
							string file2 = file.Substring(dir1.Length);
							String content = File.ReadAllText(file, Encoding.UTF8);
							if (content.IndexOf("�", StringComparison.Ordinal) >= 0)
							{ // invalid encoding
								content = File.ReadAllText(file, Encoding.GetEncoding("iso-8859-15"));
							}
							// Strips the 7-character "config-" prefix: "config-fr" gives "fr", and
							// "config-" gives "", which is shown with the name "<default>".
							lang = lang.Substring(7);
							sb2.Append("{").Append(JsonConvert.ToString("lang")).Append(":").Append(JsonConvert.ToString(lang)).Append(",").Append(JsonConvert.ToString("file")).Append(":")
							   .Append(JsonConvert.ToString(file2)).Append(",").Append(JsonConvert.ToString("name")).Append(":").Append(JsonConvert.ToString(lang == "" ? "<default>" : lang)).Append(",").Append(JsonConvert.ToString("content")).Append(":")
							   .Append(JsonConvert.ToString(content)).Append("}");
							first = false;
						}
						sb2.Append("]");
						val = sb2.ToString();
						break;
					}
					if (string.Equals(val, "json", StringComparison.InvariantCultureIgnoreCase))
					{
						String cfg = Path.Combine(templatePath, "config.json");
						if (File.Exists(cfg))
						{
							String cont = File.ReadAllText(cfg, Encoding.UTF8);
							if (cont.IndexOf("�", StringComparison.Ordinal) >= 0)
							{ // invalid encoding
								cont = File.ReadAllText(cfg, Encoding.GetEncoding("iso-8859-15"));
							}
							// Returns the raw file text, so callers embed it as JSON without
							// escaping.
							val = cont;
							break;
						}
						else
						{
							System.Console.WriteLine("error : " + cfg + " does not exists");
						}
					}
				}
				break;
			}
			return val;
		}

		/// <summary>
		/// Resolves the template name under the templates directory. A name resolving outside it,
		/// such as "../x", leaves val unchanged.
		/// </summary>
		protected String ProcesssInterpretOneTemplate(HttpListenerContext context, String val, String template)
		{
			if (template != null)
			{
				String templatesDir = Path.Combine(LocalDirectory.getApplicationDataPath(), "templates");
				String templatePath = Path.Combine(templatesDir, template);
				if (!IsUnderFolder(templatesDir, templatePath)) return val;
				return ProcesssInterpretOneTemplatePath(context, val, templatePath, true);
			}
			return val;
		}

		/// <summary>
		/// True when the full form of path lies inside baseDir, compared case-insensitively. An
		/// empty baseDir means the current directory.
		/// </summary>
		private static Boolean IsUnderFolder(String baseDir, String path)
		{
			String root = Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir);
			// The trailing separator keeps a sibling like "templatesX\a" from matching the root
			// "templates".
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
			String full = Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// First applies the per-template keywords when a "template" query parameter is present. It
		/// then handles "all", "names" and "names_html", which list every template folder. Any
		/// other value is returned as it stands.
		/// </summary>
		protected String ProcesssInterpretTemplates(HttpListenerContext context, String val)
		{
			if (!val.StartsWith("templates:", StringComparison.InvariantCultureIgnoreCase)) return null;
			// Drops the 10-character "templates:" prefix, so "templates:json" becomes "json".
			val = val.Substring(10);
			String t = context.Request.QueryString.Get("template");
			while (t != null)
			{ // To allow break
				val = ProcesssInterpretOneTemplate(context, val, t);
				break;
			}
			// Only reached with "all" when the per-template step left val unchanged, e.g. with no
			// template parameter.
			if (string.Equals(val, "all", StringComparison.InvariantCultureIgnoreCase))
			{
				StringBuilder sb = new StringBuilder("{");
				Boolean first = true;
				int count = 0;
				// Builds an object keyed by folder name for folders holding config.json. Each
				// entry has title, json, files and trans, plus "old" when that subfolder exists.
				foreach (String dir in Directory.GetDirectories(Path.Combine(LocalDirectory.getApplicationDataPath(), "templates")))
				{
					if (File.Exists(Path.Combine(dir, "config.json")))
					{ // candidate
						if (!first) sb.Append(",");
						String key = Path.GetFileName(dir);
						string title = key;
						IBlockInfo configTemplate = JsonConfigReader.Instance.getConfigTemplate(title, this._currentTemplatesVariant);
						// Falls back to the folder name when no configuration template is known.
						if (configTemplate != null) title = configTemplate.getTranslatedName(null);
						sb.Append(JsonConvert.ToString(key)).Append(": {").Append(JsonConvert.ToString("title")).Append(":").Append(JsonConvert.ToString(title)).Append(",").Append(JsonConvert.ToString("json")).Append(":")
						   .Append(this.ProcesssInterpretOneTemplate(context, "json", key)).Append(",").Append(JsonConvert.ToString("files")).Append(":").Append(this.ProcesssInterpretOneTemplate(context, "files", key)).Append(",").Append(JsonConvert.ToString("trans")).Append(":")
						   .Append(this.ProcesssInterpretOneTemplate(context, "trans", key));
						if (Directory.Exists(Path.Combine(dir, "old")))
						{
							Boolean first2 = true;
							sb.Append(",").Append(JsonConvert.ToString("old")).Append(": {");
							// Each subfolder of "old" with its own config.json contributes json
							// and files only, read directly from that path.
							foreach (String dir2 in Directory.GetDirectories(Path.Combine(dir, "old")))
							{
								if (File.Exists(Path.Combine(dir2, "config.json")))
								{ // candidate
									String key2 = Path.GetFileName(dir2);
									if (!first2) sb.Append(",");
									sb.Append(JsonConvert.ToString(key2)).Append(": {").Append(JsonConvert.ToString("json")).Append(":")
									   .Append(ProcesssInterpretOneTemplatePath(context, "json", dir2, false)).Append(",").Append(JsonConvert.ToString("files")).Append(":")
									   .Append(ProcesssInterpretOneTemplatePath(context, "files", dir2, false)).Append("}");
									first2 = false;
								}
							}
							sb.Append("}");
						}
						sb.Append("}");
						first = false;
						count++;
					}
				}
				sb.Append("}");
				val = sb.ToString();
				return val;
			}
			if (string.Equals(val, "names", StringComparison.InvariantCultureIgnoreCase))
			{
				StringBuilder sb = new StringBuilder("{");
				Boolean first = true;
				// Unlike "all", this lists every subfolder, with or without config.json, as a
				// key-to-title object.
				foreach (String dir in Directory.GetDirectories(Path.Combine(LocalDirectory.getApplicationDataPath(), "templates")))
				{
					if (!first) sb.Append(",");
					String key = Path.GetFileName(dir);
					string title = key;
					IBlockInfo configTemplate = JsonConfigReader.Instance.getConfigTemplate(title, this._currentTemplatesVariant);
					if (configTemplate != null) title = configTemplate.getTranslatedName(null);
					sb.Append(JsonConvert.ToString(key)).Append(":").Append(JsonConvert.ToString(title));
					first = false;
				}
				sb.Append("}");
				val = sb.ToString();
				return val;
			}
			if (string.Equals(val, "names_html", StringComparison.InvariantCultureIgnoreCase))
			{
				StringBuilder sb = new StringBuilder("");
				foreach (String dir in Directory.GetDirectories(Path.Combine(LocalDirectory.getApplicationDataPath(), "templates")))
				{
					String key = Path.GetFileName(dir);
					string key2 = key;
					// Marks the option matching the "template" query parameter, compared
					// case-insensitively, as selected.
					string sd = string.Equals(key2, t, StringComparison.OrdinalIgnoreCase) ? " selected='1' " : "";
					string title = key2;
					IBlockInfo configTemplate = JsonConfigReader.Instance.getConfigTemplate(title, this._currentTemplatesVariant);
					if (configTemplate != null) title = configTemplate.getTranslatedName(null);
					sb.Append("<option value='" + WebUtility.HtmlEncode(key) + "'" + sd + ">" + WebUtility.HtmlEncode(title) + "</option>");
				}
				val = sb.ToString();
				return val;
			}
			return val;
		}

		protected Boolean ProcessRefreshRequest(HttpListenerContext context)
		{
			// Handles "/Refresh" fully: a forced reload whose messages are returned as a JSON
			// array.
			if (context.Request.Url.AbsolutePath == "/Refresh")
			{
				StringBuilder sb = new StringBuilder();
				ProcessRefreshTemplateForced(context, sb);
				OutputJson(context, sb, HttpStatusCode.OK);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Headers and content length are set before the body is written. Closing the stream ends
		/// the response, so nothing else can be written to it afterwards. Always returns true.
		/// </summary>
		protected Boolean OutputJson(HttpListenerContext context, StringBuilder sb, HttpStatusCode status)
		{
			HttpListenerResponse resp = context.Response;
			resp.ContentType = "application/json; charset=utf-8";
			{
				byte[] buf = Encoding.UTF8.GetBytes(sb.ToString());
				context.Response.StatusCode = (int)status;
				context.Response.ContentLength64 = buf.Length;
				context.Response.AddHeader("Last-Modified", DateTime.Now.ToString("r"));
				context.Response.AddHeader("Date", DateTime.Now.ToString("r"));
				context.Response.OutputStream.Write(buf, 0, buf.Length);
				context.Response.OutputStream.Flush();
			}
			context.Response.OutputStream.Close();
			return true;
		}

		/// <summary>
		/// Clears the shared message list first, so the JSON reply holds only messages from this
		/// reload. Then it rereads board and template configuration and registers the reader. When
		/// the active device is a CBridgeBox, its loaded files are copied into an array, its
		/// configuration is cleared, and the view is rebuilt from the copied files. Messages are
		/// appended only when output is not null.
		/// </summary>
		protected Boolean ProcessRefreshTemplateForced(HttpListenerContext context, StringBuilder output)
		{
			TemplateReadingInfo.LIST.Clear();
			JsonConfigReader reader = JsonConfigReader.Instance;
			Boolean on = true;
			reader.ReadBoardsInfos(on);
			TranslationManager.Default.InsertResourceManager(Avelour.UITranslations);
			JsonConfigReader.Instance.ReadConfigTemplates(true);
			DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
			CBridgeBox box = ControllerServices.getInstance().getActiveDevice() as CBridgeBox;
			if (box != null)
			{
				Dictionary<String, MemoryFile> files = box.getModel().getLoadedFiles();
				box.getModel().getCurrentParams().clearConfiguration(true);
				MemoryFile[] vals = new MemoryFile[files.Count];
				int i = 0;
				foreach (MemoryFile vals2 in files.Values)
				{
					vals[i++] = vals2;
				}
				box.loadViewParameters(vals);
				box.clearView();
				box.refreshParamsView();
			}
			if (output != null) AddJsonReadingInfos(output, TemplateReadingInfo.LIST);
			return true;
		}

		protected Boolean ProcessRefreshTemplate(HttpListenerContext context)
		{
			String t = null;
			try
			{
				t = context.Request.QueryString.Get("refresh");
			}
			catch (Exception) { }
			if (t != null ) 
			{
				// Reload without output; the response has already been handled.
				return this.ProcessRefreshTemplateForced(context, null);
			}
			return false;
		}

		/// <summary>
		/// Writes the list as a JSON array of {level, type, msg, src, col, row}. Non-empty Childs
		/// are nested recursively under "children".
		/// </summary>
		protected void AddJsonReadingInfos(StringBuilder rep, List<TemplateReadingInfo> list)
		{
			rep.Append("[");
			foreach (TemplateReadingInfo ri in list)
			{
				rep.Append("{")
					.Append(JsonConvert.ToString("level")).Append(":").Append(JsonConvert.ToString(ri.Level.ToString())).Append(",")
					.Append(JsonConvert.ToString("type")).Append(":").Append(JsonConvert.ToString(ri.ErrorType)).Append(",")
					.Append(JsonConvert.ToString("msg")).Append(":").Append(JsonConvert.ToString(ri.Description)).Append(",")
					.Append(JsonConvert.ToString("src")).Append(":").Append(JsonConvert.ToString(ri.Source)).Append(",")
					.Append(JsonConvert.ToString("col")).Append(":").Append(JsonConvert.ToString(ri.Char)).Append(",")
					.Append(JsonConvert.ToString("row")).Append(":").Append(JsonConvert.ToString(ri.Line));
				if (ri.Childs != null && ri.Childs.Count > 0)
				{
					rep.Append(",").Append(JsonConvert.ToString("children")).Append(":");
					AddJsonReadingInfos(rep, ri.Childs);
				}
				rep.Append("}");
			}
			rep.Append("]");
		}

		/// <summary>
		/// Handles only POST or PUT with a body to "/Save". The body is a JSON object mapping keys
		/// to file contents. A key "tpl/board?files:x.txt" targets
		/// templates/tpl/old/board/files/x.txt. A key without "?" uses the "template" query
		/// parameter as the template and the whole key as the file name.
		/// </summary>
		protected Boolean ProcessPutTemplate(HttpListenerContext context)
		{
			if (context.Request.HttpMethod != "POST" && context.Request.HttpMethod != "PUT") return false;
			if (!context.Request.HasEntityBody) return false;
			if (context.Request.Url.AbsolutePath != "/Save") return false;
			String tname = context.Request.QueryString.Get("template");
			String templatesDir = Path.Combine(LocalDirectory.getApplicationDataPath(), "templates");
			Dictionary<String, String> data = null;
			using (StreamReader stream = new StreamReader(context.Request.InputStream))
			{
				data = (Dictionary<String, String>)new JsonSerializer().Deserialize(stream, typeof(Dictionary<String, String>));
			}
			int count = 0;
			foreach (KeyValuePair<String, String> kv in data)
			{
				String name = kv.Key;
				String tname2 = null;
				String oldBoard = null;
				String fname = null;
				int p = name.IndexOf("?");
				// p > 0 requires a non-empty template part before "?" or "/".
				if (p > 0)
				{
					tname2 = name.Substring(0, p);
					fname = name.Substring(p + 1);
					p = tname2.IndexOf("/");
					if (p > 0)
					{
						oldBoard = tname2.Substring(p + 1);
						tname2 = tname2.Substring(0, p);
					}
				}
				if (tname2 == null && tname != null)
				{
					tname2 = tname;
					fname = name;
				}
				if (tname2 != null)
				{
					tname2 = Path.Combine(templatesDir, tname2);
					if (oldBoard != null && oldBoard.Length > 0)
					{
						tname2 = Path.Combine(Path.Combine(tname2, "old"), oldBoard);
					}
				}
				// "config" writes config.json in the template folder. Encoding.UTF8 with
				// WriteAllText writes a byte order mark.
				if (fname == "config")
				{
					String cfgFile = Path.Combine(tname2, "config.json");
					if (!IsUnderFolder(templatesDir, cfgFile)) continue;
					File.WriteAllText(cfgFile, kv.Value, Encoding.UTF8);
					count++;
				}
				else if (fname.StartsWith("schema:"))
				{
					string sname = fname.Substring(7);
					// Schema files go to the base server's RootDirectory: "schema:" gives
					// "fr.zalrenex.template.schema.json", and "schema:x" gives
					// "fr.zalrenex.template.x.schema.json".
					String s2 = "fr.zalrenex.template" + (String.IsNullOrEmpty(sname) ? "" : "." + sname) + ".schema.json";
					s2 = Path.Combine(RootDirectory, s2);
					if (!IsUnderFolder(RootDirectory, s2)) continue;
					File.WriteAllText(s2, kv.Value, Encoding.UTF8);
					count++;
				}
				else if (fname.StartsWith("files:"))
				{
					string fname2 = fname.Substring(6);
					if (fname2.StartsWith("\\"))
					{
						fname2 = fname2.Substring(1);
					}
					// "<json>" maps to config.json inside the files folder, not the template's own
					// config.json.
					if (fname2 == "<json>")
					{
						fname2 = "config.json";
					}
					String filesDir = Path.Combine(tname2, "files");
					fname2 = Path.Combine(filesDir, fname2);
					// Both checks must pass, so names climbing out of the files folder are skipped
					// and not counted.
					if (!IsUnderFolder(templatesDir, fname2) || !IsUnderFolder(filesDir, fname2)) continue;
					// Written as UTF-8 without a byte order mark, unlike the other saved files.
					File.WriteAllText(fname2, kv.Value, new UTF8Encoding(false));
					count++;
				}
				else if (fname.StartsWith("trans:"))
				{
					// "trans:fr" writes config-fr.ini, matching the names read back by the "trans"
					// listing.
					string fname2 = "config-" + fname.Substring(6) + ".ini";
					fname2 = Path.Combine(tname2, fname2);
					if (!IsUnderFolder(templatesDir, fname2)) continue;
					File.WriteAllText(fname2, kv.Value, Encoding.UTF8);
					count++;
				}
			}
			// Reports how many entries were written; skipped or unrecognized keys are not counted.
			OutputJson(context, new StringBuilder("{\"saved\":" + count + "}"), HttpStatusCode.OK);
			return true;
		}
	}
}
