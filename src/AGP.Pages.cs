/*
 * Generates a project's output: it registers the pages and files each run will produce, builds a
 * script of generateFile calls for table, chart and field pages, and copies locale and other
 * assets into the output folders. It also writes an XML language document out as JSON, extracts
 * template archives, and writes a sync log. Generation is driven by control lists at three levels
 * (project, table, chart). BuildGenerateList fills them and MergeControlList then reapplies saved
 * "id=flags" strings. SaveControlList writes those strings back. Failures are usually reported
 * through Project.ProjErr rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace EW {
	public partial class AGP {
		#region "Save language file"
		/// <summary>
		/// Builds the JSON as a list of string fragments and joins them only at the end, so nothing
		/// is written unless the root element's lowercased name is ew-language. Any exception,
		/// including a failed write, ends up in Project.ProjErr instead of reaching the caller. The
		/// file is overwritten, not appended.
		/// </summary>
		private void SaveLangToJson(string langFile, XmlDocument xmldoc) {
			XmlNodeList xl;
			try {
				List<string> objStream = new List<string>();
				XmlElement root = xmldoc.DocumentElement;
				if (root.Name.ToLowerInvariant() == "ew-language") {
					objStream.Add("{ ");
					// Root attributes come out first as top-level members, and the comma that
					// opens the phrases section follows them.
					SaveLangNodeToJson(ref objStream, root);

					// global phrases //
					xl = root.SelectNodes("global/phrase");
					objStream.Add(", \"phrases\": {");
					// Each phrase group uses the same counting pattern: a separator goes in only
					// before the second and later entries, so a group with no valid phrases comes
					// out as an empty object.
					int cntPhrases = 0;
					foreach (XmlNode nd in xl) {
						string sPhrase = LangPhraseToJson(nd);
						if (!String.IsNullOrEmpty(sPhrase)) {
							if (cntPhrases > 0) objStream.Add(", ");
							cntPhrases++;
							objStream.Add(sPhrase);
						}
					}
					objStream.Add("},\r\n");

					// project phrases //
					xl = root.SelectNodes("project/phrase");
					objStream.Add("\"projectPhrases\": {");
					cntPhrases = 0;
					foreach (XmlNode nd in xl) {
						string sPhrase = LangPhraseToJson(nd);
						if (!String.IsNullOrEmpty(sPhrase)) {
							if (cntPhrases > 0) objStream.Add(", ");
							cntPhrases++;
							objStream.Add(sPhrase);
						}
					}
					objStream.Add("},\r\n");

					// menu phrases //
					xl = root.SelectNodes("project/menu");
					objStream.Add("\"menuPhrases\": {");
					cntPhrases = 0;
					foreach (XmlNode nd in xl) {
						string nodeId = common.GetNodeAtt(nd, "id");
						XmlNode phraseNode = nd.SelectSingleNode("phrase");
						if (phraseNode != null) {
							string sPhrase = common.GetNodeAtt(phraseNode, "value");
							if (!String.IsNullOrEmpty(nodeId) && !String.IsNullOrEmpty(sPhrase)) {
								if (cntPhrases > 0) objStream.Add(", ");
								cntPhrases++;
								objStream.Add("\"" + AGPVars.JsEncode2(nodeId) + "\": \"" + AGPVars.JsEncode2(sPhrase) + "\"");
							}
						}
					}
					objStream.Add("},\r\n");

					// table phrases //
					xl = root.SelectNodes("project/table");
					objStream.Add("\"tables\": {");
					int cntTables = 0;
					foreach (XmlNode nd in xl) {
						string nodeId = common.GetNodeAtt(nd, "id");
						// Every table node is written, even one with an empty id, so cntTables
						// counts all nodes in xl. That lets the closing brace at the end of the
						// loop decide on its trailing comma.
						cntTables++;
						objStream.Add("\"" + AGPVars.JsEncode2(nodeId) + "\": {");

						// table phrase //
						XmlNode phraseNode = nd.SelectSingleNode("phrase");
						if (phraseNode != null) {
							string sPhrase = common.GetNodeAtt(phraseNode, "value");
							// The caption carries its own trailing ", " because the fields object
							// always follows it.
							if (!String.IsNullOrEmpty(sPhrase)) objStream.Add("\"caption\": \"" + AGPVars.JsEncode2(sPhrase) + "\", ");
						}
						objStream.Add("\"fields\": {");

						// table field //
						var xl2 = nd.SelectNodes("field");
						int cntFields = 0;
						foreach (XmlNode nd2 in xl2) {
							string sField = common.GetNodeAtt(nd2, "id");

							// field phrases //
							var xl3 = nd2.SelectNodes("phrase");
							string sFieldPhrases = String.Empty;
							foreach (XmlNode nd3 in xl3) {
								string sFieldPhrasesId = common.GetNodeAtt(nd3, "id");
								string sFieldPhrasesVal = common.GetNodeAtt(nd3, "value");
								string sFieldPhrasesKey = String.Empty;
								// Only five phrase ids are mapped, matched without regard to case,
								// and each is renamed to a short key. For example, fldCaption
								// becomes caption and fldTagLnkDisp3 becomes linkdisplay3; any
								// other id is dropped.
								if (!String.IsNullOrEmpty(sFieldPhrasesId) && !String.IsNullOrEmpty(sFieldPhrasesVal)) {
									if (sFieldPhrasesId.ToLowerInvariant() == "fldcaption") {
										sFieldPhrasesKey = "caption";
									} else if (sFieldPhrasesId.ToLowerInvariant() == "fldtaglnkdisplay") {
										sFieldPhrasesKey = "linkdisplay1";
									} else if (sFieldPhrasesId.ToLowerInvariant() == "fldtaglnkdisp2") {
										sFieldPhrasesKey = "linkdisplay2";
									} else if (sFieldPhrasesId.ToLowerInvariant() == "fldtaglnkdisp3") {
										sFieldPhrasesKey = "linkdisplay3";
									} else if (sFieldPhrasesId.ToLowerInvariant() == "fldtaglnkdisp4") {
										sFieldPhrasesKey = "linkdisplay4";
									} else {
										sFieldPhrasesKey = String.Empty;
									}
									if (!String.IsNullOrEmpty(sFieldPhrasesKey)) {
										if (!String.IsNullOrEmpty(sFieldPhrases)) sFieldPhrases += ", ";
										sFieldPhrases += "\"" + sFieldPhrasesKey + "\": \"" + AGPVars.JsEncode2(sFieldPhrasesVal) + "\"";
									}
								}
							}
							// A field is written only if at least one of its phrases mapped to a
							// key, so fields with no captions or link labels do not appear under
							// fields.
							if (!String.IsNullOrEmpty(sFieldPhrases)) {
								if (cntFields > 0) objStream.Add(", ");
								cntFields++;
								objStream.Add("\"" + AGPVars.JsEncode2(sField) + "\": {" + sFieldPhrases + "}");
							}
						}

						// table - eof field //
						objStream.Add("}");

						// With 3 table nodes, cntTables is 1 and 2 on the first two passes, which
						// is less than 3, so those get a comma; the third closes without one.
						objStream.Add("}" + ((cntTables < xl.Count) ? "," : String.Empty) + "\r\n");
					}
					objStream.Add("}\r\n");

					objStream.Add("}\r\n");

					using (var sw = new StreamWriter(langFile, false, Encoding.UTF8)) {
						sw.Write(String.Join(String.Empty, objStream.ToArray()));
					}
				}
			} catch (Exception ex) {
				Project.ProjErr = ex.Message;
			}
		}
		/// <summary>
		/// Writes every attribute of the node as a "name":value member. Only the last one goes
		/// without a trailing comma, which is found by comparing the running count with the
		/// attribute count.
		/// </summary>
		private void SaveLangNodeToJson(ref List<string> objStream, XmlNode node) {
			int prevAttCount = node.Attributes.Count;
			int attCnt = 0;
			foreach (XmlAttribute attr in node.Attributes) {
				attCnt++;
				bool attrLast = (attCnt == prevAttCount);
				SaveAttributeToJson(ref objStream, attr, attrLast, false);
			}
		}
		private void SaveAttributeToJson(ref List<string> objStream, XmlAttribute attr, bool isLast, bool valueOnly) {
			string attrValue = attr.Value;
			// Only the exact lowercase strings true and false pass through unquoted, so they
			// become JSON booleans. "True" or "1" are quoted and encoded as strings.
			if (attrValue == "true" || attrValue == "false") {
			} else {
				attrValue = "\"" + AGPVars.JsEncode2(attrValue) + "\"";
			}
			// When valueOnly is set the attribute name is left out, so the fragment fits inside an
			// array instead of an object.
			if (valueOnly) {
				objStream.Add(attrValue + ((isLast) ? "" : ",")); // just value //
			} else {
				objStream.Add("\"" + AGPVars.JsEncode2(attr.Name) + "\":" + attrValue + ((isLast) ? "" : ","));
			}
		}
		/// <summary>
		/// Returns an empty string when id or value is missing, and the callers treat that as "skip
		/// this phrase".
		/// </summary>
		private string LangPhraseToJson(XmlNode node) {
			string nodeId = common.GetNodeAtt(node, "id");
			string sPhrase = common.GetNodeAtt(node, "value");
			if (!String.IsNullOrEmpty(nodeId) && !String.IsNullOrEmpty(sPhrase)) {
				return "\"" + AGPVars.JsEncode2(nodeId) + "\": \"" + AGPVars.JsEncode2(sPhrase) + "\"";
			} else {
				return String.Empty;
			}
		}
		#endregion
		#region "Gen"
		/// <summary>
		/// Returns false when no locale is given or when &lt;locale&gt;.json is not in the default
		/// locale folder. Otherwise it returns true, even if the item was switched off and nothing
		/// was copied.
		/// </summary>
		private bool CopyLocaleFile(string locale, bool testrun) {
			if (String.IsNullOrEmpty(locale)) return false;
			string sDefaultLocaleFolder = common.LoadRegDefault("LocaleFolder");
			string localeFile = locale + ".json";
			string fn = common.ProperFolderName(sDefaultLocaleFolder) + localeFile;
			if (!File.Exists(fn)) return false;
			string localeFolder = GetFolderByID("_locale");
			string destFile = OutDSN(localeFolder, localeFile, testrun);
			string itemId = "@@locale_" + locale;
			string itemMsg = "Copy locale file";
			string itemMsg2 = "Copying locale file " + localeFile + "...";
			// In a test run the file is only registered in the project control list, with no
			// header or footer, so it can appear in the generation list; nothing is copied.
			if (testrun) {
				Project.ControlList.Add(itemId, localeFile, true, itemMsg);
				Project.ControlList.Item(itemId).ItemHasHeaderFooter = false;
				return true;
			}
			bool bGen = true;
			// A file not yet in the list is copied by default; a listed one is copied only if its
			// ItemGen flag is set.
			if (Project.ControlList.ItemExist(itemId)) bGen = Project.ControlList.Item(itemId).ItemGen;
			if (bGen) {
				AGPVars.STATUS.SendMessage(itemMsg2 + "\r\n", false);
				File.Copy(fn, destFile, true);
			}
			return true;
		}
		/// <summary>
		/// Replaces each {id} placeholder with the folder that GetFolderByID returns for the
		/// trimmed id. For example, "{ img }/a.png" becomes that folder followed by "/a.png".
		/// Replace swaps every occurrence of the same placeholder, so repeated placeholders also
		/// work. Text without braces is returned unchanged.
		/// </summary>
		private string ConvertImageUrl(string url) {
			string url2 = url;
			if (!String.IsNullOrEmpty(url)) {
				string sPattern = @"{([^}]*)}";
				foreach (Match match in Regex.Matches(url, sPattern)) {
					string ctrl = match.Groups[1].Value.Trim();
					ctrl = GetFolderByID(ctrl);
					url2 = url2.Replace(match.Groups[0].Value, ctrl);
				}
			}
			return url2;
		}
		/// <summary>
		/// Returns false if the source is empty or missing. In a test run it registers the item and
		/// returns true. In a real run it copies only when the item is absent or its ItemGen is
		/// set, and returns that decision so callers know whether a copy happened.
		/// </summary>
		private bool CopyFileToDest(string ItemId, string ItemMsg, string ItemRemark, string infile, string outfolder, bool testrun) {
			bool bRet = false;
			if (String.IsNullOrEmpty(infile)) return bRet;
			if (!File.Exists(infile)) return bRet;
			string infn = common.GetFileName(infile);
			string destFile = OutDSN(outfolder, infn, testrun);
			if (testrun) {
				Project.ControlList.Add(ItemId, infn, true, ItemRemark);
				Project.ControlList.Item(ItemId).ItemHasHeaderFooter = false;
				bRet = true;
				return bRet;
			}
			bRet = true;
			if (Project.ControlList.ItemExist(ItemId)) bRet = Project.ControlList.Item(ItemId).ItemGen;
			if (bRet) {
				AGPVars.STATUS.SendMessage(ItemMsg + "\r\n", false);
				File.Copy(infile, destFile, true);
				UpdateProgress();
			}
			return bRet;
		}
		/// <summary>
		/// Queues one generateFile call for each project control that applies to the table. In a
		/// test run it returns how many destination files OutputFile accepts; a real run never
		/// increments ret, so it returns 0 there.
		/// </summary>
		private int GenTableScript(AGPTable Tbl, bool testrun) {
			int ret = 0;
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl ctrl = Project.ControlItem(i);
				bool bGenUnit = GenTableUnit(Tbl, ctrl.CtrlID, ctrl.CtrlType, ctrl.CtrlCond);
				if (bGenUnit) {
					// The skip flag lives on the shared project control, so it is reset for each
					// table and then taken from the table's own list entry. Otherwise a value left
					// over from a previous table would carry into this one.
					ctrl.CtrlSkipHeaderFooter = false;
					string itemId = ctrl.CtrlID;
					if (Tbl.ControlList.ItemExist(itemId)) {
						bGenUnit = Tbl.ControlList.Item(itemId).ItemGen;
						ctrl.CtrlSkipHeaderFooter = Tbl.ControlList.Item(ctrl.CtrlID).ItemSkipHeaderFooter;
					}
				}
				if (bGenUnit) {
					string sOFolderID = ctrl.CtrlOFolderID;
					string sOFolder = ctrl.CtrlOFolder;
					// A custom control with no tag extension ignores its configured folder and
					// writes into the table's own output folder, given relative to the root as
					// "~/" plus the folder.
					if (ctrl.CtrlID == "custom" && String.IsNullOrEmpty(ctrl.CtrlTagExt)) {
						sOFolderID = "";
						sOFolder = "~/" + Tbl.OutputFolder;
					}
					if (testrun) {
						string fc = GetFileNameByCtrl(ctrl, Tbl.TblVar, "");
						string folder = GetFolder(sOFolderID, sOFolder);
						string destFile = OutDSN(folder, fc, testrun);
						if (OutputFile(destFile, true, true, testrun)) ret++;
					} else {
						string fc = GetFileNameByCtrl(ctrl, Tbl.TblVar, "");
						string tmpFileName = GetTmpFileName(ctrl);
						// Before each file it checks for an earlier project error or a cancelled
						// status and stops. Files already queued stay in objNodeJsScript.
						if (!String.IsNullOrEmpty(Project.ProjErr)) return ret;
						if (AGPVars.STATUS.StatusIsCancelled()) return ret;
						AGPVars.STATUS.SendMessage("Preparing generation for file " + fc + "...\r\n", false);
						string folder = GetFolder(sOFolderID, sOFolder);
						string destFile = OutDSN(folder, fc, testrun);
						WriteGenLog(destFile);
						string generateMethod = common.GetFileNameWithoutExtension(tmpFileName);
						string destFileName = common.GetFileName(destFile);
						// generateMethod is inserted without quotes, so the script refers to a
						// function named after the temp file's base name. The chart and field
						// arguments are null for table pages.
						objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(destFile) + "', '" + 
							AGPVars.JsEncode(destFileName) + "', " + 
							generateMethod + ", '" +
							AGPVars.JsEncode(ctrl.CtrlID) + "', '" + AGPVars.JsEncode(Tbl.TblName) + "', null, null, " +
							((ctrl.CtrlSkipHeaderFooter) ? "true" : "false") + ");\r\n");
						gen_file_count++;
						// Stores the final destination on the table's list entry, so it can be
						// looked up after generation.
						if (Tbl.ControlList.ItemExist(ctrl.CtrlID)) Tbl.ControlList.Item(ctrl.CtrlID).ItemDest = destFile;
						// Project.ProjErr is checked again after queuing, and the table and
						// control are named in front of the message.
						if (!String.IsNullOrEmpty(Project.ProjErr)) {
							Project.ProjErr = AGPVars.ProductDispName + ": Generate Table " + Tbl.TblName + " " + ctrl.CtrlID + " page error\r\n" + Project.ProjErr;
							return ret;
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Runs only for charts marked ShowChart. It takes the table name and variable from
		/// Project.DB.CurrentTableItem, so that table must be set to the chart's owner before
		/// calling. Only chart-type controls whose condition passes and whose entry in the chart's
		/// list, if any, is enabled are queued.
		/// </summary>
		private int GenChartScript(AGPChart Cht, bool testrun) {
			int ret = 0;
			bool bGenCht = Cht.ShowChart;
			if (bGenCht) {
				string tblname = Project.DB.CurrentTableItem.TblName;
				string varName = Project.DB.CurrentTableItem.TblVar;
				for (int i = 1; i <= Project.ControlCount; i++) {
					AGPControl ctrl = Project.ControlItem(i);
					if (ctrl.CtrlType != "chart") {
						// not chart //
					} else {
						bool bCondGen = CheckCond(ctrl.CtrlCond, null);
						if (!bCondGen) {
							// not cond gen //
						} else {
							bool bGen = true;
							if (Cht.ControlList.ItemExist(ctrl.CtrlID)) bGen = Cht.ControlList.Item(ctrl.CtrlID).ItemGen;
							if (!bGen) {
								// not gen //
							} else {
								if (testrun) {
									string fc = GetFileNameByCtrl(ctrl, varName, Cht.ChartVar);
									string folder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
									string destFile = OutDSN(folder, fc, testrun);
									if (OutputFile(destFile, true, true, testrun)) ret++;
								} else {
									string fc = GetFileNameByCtrl(ctrl, varName, Cht.ChartVar);
									AGPVars.STATUS.SendMessage("Preparing generation for file " + fc + "...\r\n", false);

									string tmpFileName = GetTmpFileName(ctrl);

									string folder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
									string destFile = OutDSN(folder, fc, testrun);
									WriteGenLog(destFile);
									string generateMethod = common.GetFileNameWithoutExtension(tmpFileName);
									string destFileName = common.GetFileName(destFile);
									// Passes the chart name as the sixth argument and null for the
									// field, so the generated function can locate the chart under
									// its table.
									objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(destFile) + "', '" + 
										AGPVars.JsEncode(destFileName) + "', " + 
										generateMethod + ", '" +
										AGPVars.JsEncode(ctrl.CtrlID) + "', '" + AGPVars.JsEncode(tblname) + "', '" +
										AGPVars.JsEncode(Cht.ChartName) + "', null, " +
										((ctrl.CtrlSkipHeaderFooter) ? "true" : "false") + ");\r\n");
									gen_file_count++;
								}
							}
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// A field page is generated only if the field is flagged FldGenerate and at least one
		/// entry in the current table's control list is enabled. When every table page is switched
		/// off, its field pages are skipped too.
		/// </summary>
		private int GenFieldScript(AGPField Fld, bool testrun) {
			int ret = 0;
			bool bGenFld = Fld.FldGenerate;
			if (bGenFld) {
				bGenFld = false;
				for (int i = 1; i <= Project.DB.CurrentTableItem.ControlList.Count(); i++) {
					AGControlItem item = Project.DB.CurrentTableItem.ControlList.Item(i);
					if (item.ItemGen) {
						bGenFld = true;
						break;
					}
				}
			}
			if (bGenFld) {
				string tblname = Project.DB.CurrentTableItem.TblName;
				string varName = Project.DB.CurrentTableItem.TblVar;
				for (int i = 1; i <= Project.ControlCount; i++) {
					AGPControl ctrl = Project.ControlItem(i);
					if (ctrl.CtrlType != "field") {
						// not field //
					} else {
						bool bCondGen = CheckCond(ctrl.CtrlCond, null);
						if (!bCondGen) {
							// not cond gen //
						} else {
							if (testrun) {
								string fc = GetFileNameByCtrl(ctrl, varName, Fld.FldParm);
								string folder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
								string destFile = OutDSN(folder, fc, testrun);
								if (OutputFile(destFile, true, true, testrun)) ret++;
							} else {
								string fc = GetFileNameByCtrl(ctrl, varName, Fld.FldParm);
								AGPVars.STATUS.SendMessage("Preparing generation for file " + fc + "...\r\n", false);

								string tmpFileName = GetTmpFileName(ctrl);

								string folder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
								string destFile = OutDSN(folder, fc, testrun);
								WriteGenLog(destFile);
								string generateMethod = common.GetFileNameWithoutExtension(tmpFileName);
								string destFileName = common.GetFileName(destFile);
								// This call has seven arguments: the field name goes last and no
								// skip-header/footer flag is passed.
								objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(destFile) + "', '" + 
									AGPVars.JsEncode(destFileName) + "', " + 
									generateMethod + ", '" +
									AGPVars.JsEncode(ctrl.CtrlID) + "', '" + AGPVars.JsEncode(tblname) + "', null, '" +
									AGPVars.JsEncode(Fld.FldName) + "');\r\n");
								gen_file_count++;
							}
						}
					}
				}
			}
			return ret;
		}
		private void WriteGenLog(string fn) {
			// Keeps the run's list of generated files
			FileCacheList.Add(fn);
		}
		private void SyncLookup() {
			if (this.SyncList.Count == 0) {
			}
		}
		private void WriteSyncLog() {

			// Builds the stamp as year-month-day hour:minute:second with zero-padded parts.
			// Stripping the separators then gives a 14-digit run for the file name.
			string sLogDate = DateTime.Now.Year + "-" + common.ZeroPad(DateTime.Now.Month, 2) + "-" + common.ZeroPad(DateTime.Now.Day, 2) + " " + common.ZeroPad(DateTime.Now.Hour, 2) + ":" + common.ZeroPad(DateTime.Now.Minute, 2) + ":" + common.ZeroPad(DateTime.Now.Second, 2);
			string sLogFile = AGPVars.ReportFolder + "\\" + this.Project.ProjVar + "_" + sLogDate.Replace("-", "").Replace(":", "").Replace(" ", "") + ".log";
			// Sorting by table and then field keeps each table's entries together, which the
			// header logic below relies on.
			List<AGSyncItem> syncList = this.SyncList.OrderBy(s => s.ItemTableName).ThenBy(s => s.ItemFieldName).ToList();
			// FileMode.CreateNew makes the open throw if a log with the same second-resolution
			// name already exists.
			using (StreamWriter swLog = new StreamWriter(File.Open(sLogFile, FileMode.CreateNew), Encoding.UTF8)) {
				string msgLog = "# Software: " + AGPVars.ProductDispName;
				swLog.WriteLine(msgLog);
				msgLog = "# Version: " + AGPVars.ProductFullMetaVersion;
				swLog.WriteLine(msgLog);
				msgLog = "# Date: " + sLogDate;
				swLog.WriteLine(msgLog);
				string sTableName = String.Empty;
				for (int iSyncList = 0; iSyncList < syncList.Count; iSyncList++) {
					AGSyncItem sync = syncList.ElementAt(iSyncList);
					string syncAction = string.Empty;
					string syncTarget = string.Empty;
					// Action codes A, C and D map to labels padded to seven characters so the
					// columns line up; any other code shows as asterisks.
					switch (sync.ItemAction) {
						case "A": syncAction = "ADDED  "; break;
						case "C": syncAction = "CHANGED"; break;
						case "D": syncAction = "DELETED"; break;
						default: syncAction = "*******"; break;
					}
					switch (sync.ItemType.ToLowerInvariant()) {
						case "field": syncTarget = sync.ItemTableName + "->" + sync.ItemFieldName; break;
						default: syncTarget = sync.ItemTableName; break;
					}
					msgLog = syncAction + " : (" + sync.ItemType + ") " + syncTarget;
					if (sync.ItemAction == "C") msgLog += " - " + sync.ItemMessage;
					// A "#"-framed header block is written each time the table name changes from
					// the previous entry, which works because the list is sorted.
					if (sTableName != sync.ItemTableName) {
						sTableName = sync.ItemTableName;
						swLog.WriteLine(String.Empty);
						swLog.WriteLine("#");
						swLog.WriteLine("#" + sTableName);
						swLog.WriteLine("#");
					}
					swLog.WriteLine(msgLog);
				}
			}
			// The log file is written even when there are no entries, but Project.SyncLog only
			// points to it when there was at least one.
			if (syncList.Count > 0)
				Project.SyncLog = sLogFile;
			else
				Project.SyncLog = String.Empty;
		}
		/// <summary>
		/// Returns the folder to use for a template, or an empty string for an empty input or any
		/// exception (the message goes to Project.ProjErr). The archive is handled only when
		/// bUseGitSource is false and Unzip is true.
		/// </summary>
		private string GetTemplateFolder(string TemplateFile, string ItemName, bool IsExtension, bool Unzip, bool ForceUnzip, bool bUseGitSource) {

			string TemplateFolder = String.Empty;
			if (!String.IsNullOrEmpty(TemplateFile)) {
				try {
					string tpname = common.GetFileNameWithoutExtension(TemplateFile); // for zip/jar
					TemplateFolder = AddFolder(tpname, ItemName, IsExtension);
					if (bUseGitSource) {
					}
					else {
						if (Unzip) {
							bool forceUnzip = ForceUnzip;
							// Without ForceUnzip, an already-extracted template is reused if
							// GetTemplateRoot finds its root. If no root is found, extraction is
							// forced.
							if (!forceUnzip) {
								string realTemplateFolder = common.GetTemplateRoot(TemplateFolder);
								if (String.IsNullOrEmpty(realTemplateFolder))
									forceUnzip = true;
								else
									TemplateFolder = realTemplateFolder;
							}
							if (forceUnzip) {
								if (File.Exists(TemplateFile)) {
									// The folder is normalised to backslashes and its trailing
									// separator removed before the recursive delete, so stale
									// files from an older extraction do not mix with the new one.
									string templateFldrForDelete = TemplateFolder.Replace("/", "\\");
									if (templateFldrForDelete.EndsWith("\\"))
										templateFldrForDelete = templateFldrForDelete.Substring(0, templateFldrForDelete.Length - 1);
									if (Directory.Exists(templateFldrForDelete))
										Directory.Delete(templateFldrForDelete, true);

									m_cUnzip.ZipName = TemplateFile;
									m_cUnzip.RetainAttributes = true;
									m_cUnzip.RecreateDirs = true;
									m_cUnzip.OverwriteMode = 1;
									m_cUnzip.DestDir = TemplateFolder;
									m_cUnzip.Unzip();
									// After extraction the root is looked up again, because the
									// archive may place the template inside a subfolder; if none
									// is found the extraction folder itself is kept.
									string realTemplateFolder = common.GetTemplateRoot(TemplateFolder);
									if (!String.IsNullOrEmpty(realTemplateFolder))
										TemplateFolder = realTemplateFolder;
								}
							}
						}
					}
					return TemplateFolder;
				} catch (Exception ex) {
					Project.ProjErr = ex.Message;
					return String.Empty;
				}
			} else {
				return String.Empty;
			}
		}
		#endregion
		#region "Clear Generate List"
		/// <summary>
		/// Counts planned outputs: for each enabled entry in the project list and in every table's
		/// list, it adds one for each control with that id whose condition passes. Chart lists are
		/// not counted.
		/// </summary>
		private int GetGenCount() {
			int iGenCnt = 0;
			for (int iCnt = 1; iCnt <= Project.ControlList.Count(); iCnt++) {
				AGControlItem item = Project.ControlList.Item(iCnt);
				if (item.ItemGen) {
					foreach (AGPControl ctrl in Project.Controls) {
						if (ctrl.CtrlID == item.ItemId && CheckCond(ctrl.CtrlCond, null)) iGenCnt++;
					}
				}
			}
			foreach (AGPTable tbl in Project.DB._Tables) {
				for (int iCnt = 1; iCnt <= tbl.ControlList.Count(); iCnt++) {
					AGControlItem item = tbl.ControlList.Item(iCnt);
					if (item.ItemGen) {
						foreach (AGPControl ctrl in Project.Controls) {
							if (ctrl.CtrlID == item.ItemId && CheckCond(ctrl.CtrlCond, null)) iGenCnt++;
						}
					}
				}
			}
			return iGenCnt;
		}
		/// <summary>
		/// Empties the project, table and chart lists. BuildGenerateList is then expected to refill
		/// them from scratch.
		/// </summary>
		private void ClearGenerateList() {
			Project.ControlList.Clear();
			foreach (AGPTable tbl in Project.DB._Tables) {
				tbl.ControlList.Clear();
				foreach (AGPChart cht in tbl._Charts) {
					cht.ControlList.Clear();
				}
			}
		}
		#endregion
		#region "Build generation list"
		/// <summary>
		/// Sorts each control by type. Function, folder and field controls are never listed here.
		/// Table and report controls are listed per table, and chart controls per shown chart.
		/// Every other control is listed once at project level. Saved on/off flags are merged in at
		/// the end, so new entries start enabled.
		/// </summary>
		private void BuildGenerateList() {
			for (int ictrl = 0; ictrl < Project.Controls.Count; ictrl++) {
				var ctrl = Project.Controls.ElementAt(ictrl);
				string sItemRemark = ctrl.CtrlRemark;
				// The extension is added to the remark in parentheses, so a remark List with
				// extension php becomes "List (php)".
				if (!String.IsNullOrEmpty(ctrl.CtrlExt)) {
					if (sItemRemark != String.Empty) sItemRemark += " ";
					sItemRemark += "(" + ctrl.CtrlExt + ")";
				}
				if (ctrl.CtrlType.ToLowerInvariant() == "function") {
					continue;
				} else if (ctrl.CtrlType.ToLowerInvariant() == "folder") {
					continue;
				} else if (ctrl.CtrlType.ToLowerInvariant() == "field") {
					continue;
				} else if ((ctrl.CtrlType.ToLowerInvariant() == "table") || (ctrl.CtrlType.ToLowerInvariant() == "report")) {
					for (int iCnt = 1; iCnt <= Project.DB.TableCount; iCnt++) {
						var tbl = Project.DB.TableSeq(iCnt);
						// A table that is not itself generated still takes part when it has system
						// generation units.
						if (!tbl.TblGen) {
							if (string.IsNullOrEmpty(tbl.TblSysGenUnits)) continue;
						}
						// table page //
						bool bGenUnit = GenTableUnit(tbl, ctrl.CtrlID, ctrl.CtrlType, ctrl.CtrlCond);
						if (!bGenUnit) continue;
						tbl.ControlList.Add(ctrl.CtrlID, GetFileNameByCtrl(ctrl, tbl.TblVar, ""), true, sItemRemark);
						if (tbl.ControlList.ItemExist(ctrl.CtrlID)) {
							if (ctrl.CtrlID == "custom") {
								// A custom page gets a header and footer only if the table
								// includes files and the table name ends in .php. Other controls
								// use the control's own setting.
								tbl.ControlList.Item(ctrl.CtrlID).ItemHasHeaderFooter = tbl.IncludeFiles &&
									tbl.TblName.ToLowerInvariant().EndsWith(".php");
							} else {
								tbl.ControlList.Item(ctrl.CtrlID).ItemHasHeaderFooter = ctrl.CtrlHasHeaderFooter;
							}
						}
					}
				} else if (ctrl.CtrlType.ToLowerInvariant() == "chart") {
					for (int iCnt = 1; iCnt <= Project.DB.TableCount; iCnt++) {
						var tbl = Project.DB.TableSeq(iCnt);
						for (int iCht = 1; iCht <= tbl.ChartCount; iCht++) {
							var cht = tbl.ChartSeq(iCht);
							if (!cht.ShowChart) continue;
							string sTblVar = tbl.TblVar;
							string sChartVar = cht.ChartVar;
							// A dashboard chart that points to an existing source table and chart
							// is named after that source's variables. Then its file matches the
							// source chart's page.
							if (tbl.TblReportType == "dashboard") {
								if (!string.IsNullOrEmpty(cht.ChartSourceTable) && !string.IsNullOrEmpty(cht.ChartSourceChart)) {
									if (Project.DB.TableExist(cht.ChartSourceTable)) {
										if (Project.DB.TableItem(cht.ChartSourceTable).ChartExist(cht.ChartSourceChart)) {
											sTblVar = Project.DB.TableItem(cht.ChartSourceTable).TblVar;
											sChartVar = Project.DB.TableItem(cht.ChartSourceTable).ChartItem(cht.ChartSourceChart).ChartVar;
										}
									}
								}
							}
							cht.ControlList.Add(ctrl.CtrlID, GetFileNameByCtrl(ctrl, sTblVar, sChartVar), true, sItemRemark);
							if (cht.ControlList.ItemExist(ctrl.CtrlID))
								cht.ControlList.Item(ctrl.CtrlID).ItemHasHeaderFooter = ctrl.CtrlHasHeaderFooter;
						}
					}
				} else {
					if (!CheckCond(ctrl.CtrlCond, null)) continue;
					string sFileName = GetFileNameByCtrl(ctrl, "", "");
					// A wildcard file name means the control copies a whole folder, so the entry
					// is labelled with its input folder, or with its id if it has none.
					if (sFileName == "*" || sFileName == "*.*") {
						if (!string.IsNullOrEmpty(ctrl.CtrlIFolder))
							sFileName = ctrl.CtrlIFolder;
						else
							sFileName = ctrl.CtrlID;
					}
					if (!String.IsNullOrEmpty(sFileName)) {
						Project.ControlList.Add(ctrl.CtrlID, sFileName, true, sItemRemark);
						Project.ControlList.Item(ctrl.CtrlID).ItemHasHeaderFooter = ctrl.CtrlHasHeaderFooter;
					}
				}
			}
			AGPVars.STATUS.DispStatus("Merging generation list...");
			MergeControlList();
		}
		/// <summary>
		/// Joins the control id and its tag extension with an underscore; custom with extension x
		/// gives custom_x. With no extension it is just the id.
		/// </summary>
		private string CtrlItemId(AGPControl Ctrl) {
			string itemId = Ctrl.CtrlID;
			if (!String.IsNullOrEmpty(Ctrl.CtrlTagExt)) itemId += "_" + Ctrl.CtrlTagExt;
			return itemId;
		}
		/// <summary>
		/// Reapplies saved flags to the freshly built lists: the project list from OtherGenList,
		/// each table from TblGenList and each chart from ChartGenList. Only the whole string is
		/// trimmed, so an entry with spaces after a comma will not match its id.
		/// </summary>
		private void MergeControlList() {
			string sGenList = Project.OtherGenList;
			if (!String.IsNullOrEmpty(sGenList)) {
				sGenList = sGenList.Trim();
				var arGenList = sGenList.Split(',');
				for (int iCnt = 1; iCnt <= Project.ControlList.Count(); iCnt++) {
					AGControlItem item = Project.ControlList.Item(iCnt); // reference //
					MergeControlItem(ref item, arGenList); // update (item becomes like a reference).
				}
			}
			for (int iTable = 1; iTable <= Project.DB.TableCount; iTable++) {
				AGPTable Tbl = Project.DB.TableSeq(iTable);
				sGenList = Tbl.TblGenList;
				if (!String.IsNullOrEmpty(sGenList)) {
					sGenList = sGenList.Trim();
					var arGenList = sGenList.Split(',');
					for (int iCnt = 1; iCnt <= Tbl.ControlList.Count(); iCnt++) {
						AGControlItem item = Tbl.ControlList.Item(iCnt); // reference //
						MergeControlItem(ref item, arGenList); // update (item becomes like a reference).

					}
				}

				for (int iChart = 1; iChart <= Tbl.ChartCount; iChart++) {
					AGPChart Cht = Tbl.ChartSeq(iChart);
					sGenList = Cht.ChartGenList;
					if (!String.IsNullOrEmpty(sGenList)) {
						sGenList = sGenList.Trim();
						var arGenList = sGenList.Split(',');
						for (int iCnt = 1; iCnt <= Cht.ControlList.Count(); iCnt++) {
							AGControlItem item = Cht.ControlList.Item(iCnt); // reference //
							MergeControlItem(ref item, arGenList); // update (item becomes like a reference).
						}
					}
				}
			}
		}
		/// <summary>
		/// Does the reverse of MergeControlList: it writes each list as comma-separated id=flag
		/// pairs, where bit 1 means generate and bit 2 means skip header/footer. An item with both
		/// set gives id=3. Tables are saved only if they take part in generation, and charts only
		/// if shown.
		/// </summary>
		private void SaveControlList() {
			string sGenList = string.Empty;
			for (int iCnt = 1; iCnt <= Project.ControlList.Count(); iCnt++) {
				AGControlItem item = Project.ControlList.Item(iCnt); // reference //
				if (sGenList != string.Empty) sGenList += ",";
				sGenList += item.ItemId + "=";
				int iFlag = 0;
				if (item.ItemGen) iFlag |= 1;
				if (item.ItemSkipHeaderFooter) iFlag |= 2;
				sGenList += iFlag.ToString();
			}
			// The property is assigned only when the text actually changed, which avoids a write
			// when nothing differs.
			if (Project.OtherGenList != sGenList) Project.OtherGenList = sGenList;
			for (int iTable = 1; iTable <= Project.DB.TableCount; iTable++) {
				AGPTable Tbl = Project.DB.TableSeq(iTable);
				if (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
					sGenList = string.Empty;
					for (int iCnt = 1; iCnt <= Tbl.ControlList.Count(); iCnt++) {
						AGControlItem item = Tbl.ControlList.Item(iCnt); // reference //
						if (sGenList != string.Empty) sGenList += ",";
						sGenList += item.ItemId + "=";
						int iFlag = 0;
						if (item.ItemGen) iFlag |= 1;
						if (item.ItemSkipHeaderFooter) iFlag |= 2;
						sGenList += iFlag.ToString();
					}
					if (Tbl.TblGenList != sGenList) Tbl.TblGenList = sGenList;
				}
				for (int iChart = 1; iChart <= Tbl.ChartCount; iChart++) {
					AGPChart Cht = Tbl.ChartSeq(iChart);
					if (Cht.ShowChart) {
						sGenList = string.Empty;
						for (int iCnt = 1; iCnt <= Cht.ControlList.Count(); iCnt++) {
							AGControlItem item = Cht.ControlList.Item(iCnt); // reference //
							if (sGenList != string.Empty) sGenList += ",";
							sGenList += item.ItemId + "=";
							int iFlag = 0;
							if (item.ItemGen) iFlag |= 1;
							if (item.ItemSkipHeaderFooter) iFlag |= 2;
							sGenList += iFlag.ToString();
						}
						if (Cht.ChartGenList != sGenList) Cht.ChartGenList = sGenList;
					}
				}
			}
		}
		/// <summary>
		/// Finds the first entry starting with the item's id followed by "=" and reads the single
		/// digit after it as flags. With "list=2" the item is left disabled and set to skip
		/// header/footer. Including "=" in the prefix stops list from matching listx. An entry
		/// whose character is not a digit makes Convert throw, and that entry is then skipped.
		/// </summary>
		private void MergeControlItem(ref AGControlItem item, string[] ar) {
			foreach (string arItem in ar) {
				string prefix = item.ItemId + "=";
				// The length check ensures there is at least one character after the prefix to
				// read as the flag.
				if (arItem.Length > prefix.Length) {
					if (prefix == arItem.Substring(0, prefix.Length)) {
						try {
							int iFlag = Convert.ToInt32(arItem.Substring(prefix.Length, 1));
							item.ItemGen = ((iFlag & 1) == 1);
							item.ItemSkipHeaderFooter = ((iFlag & 2) == 2);
						} catch {
							continue;
						}
						break;
					}
				}
			}
		}
		#endregion
		#region "Input / ItemID Helpers"
		/// <summary>
		/// Returns the full path of the control's input file under the template folder. It returns
		/// an empty string when the control has no input file or the file does not exist.
		/// </summary>
		private string GetInputFileNameByCtrlID(string CtrlID) {
			string fn = GetCtrlIFiles(CtrlID);
			if (!String.IsNullOrEmpty(fn)) {
				fn = common.ProperFolderName(AGPVars.TemplateFolder) + fn;
				if (!File.Exists(fn)) fn = String.Empty;
			}
			return fn;
		}
		/// <summary>
		/// Ids are compared without regard to case, and the first matching control wins. An unknown
		/// id gives an empty string.
		/// </summary>
		private string GetCtrlIFiles(string CtrlID) {
			foreach (AGPControl item in Project.Controls) {
				if (item.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant()) {
					return item.CtrlIFiles;
				}
			}
			return String.Empty;
		}
		/// <summary>
		/// Resolves the output file name with empty table and chart variables, so it suits
		/// project-level controls, not pages tied to a table.
		/// </summary>
		private string GetFileNameByCtrlID(string CtrlID) {
			foreach (AGPControl item in Project.Controls) {
				if (item.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant()) {
					return GetFileNameByCtrl(item, string.Empty, string.Empty);
				}
			}
			return String.Empty;
		}
		#endregion
	}
}
