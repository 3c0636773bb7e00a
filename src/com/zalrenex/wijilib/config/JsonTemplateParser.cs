/*
 * Reads a JSON template into a BlockInfo by walking the inherited streaming JSON reader token by
 * token. readRoot handles top-level properties: it sets block attributes directly and hands nested
 * sections to readInOutOptions for field options and to readFilesInfos for file entries. Those in
 * turn descend into readInOutOptionConfig or readFileInfoConfig. Each while loop records a reader
 * depth and stops once a token comes back to that depth or shallower, so a helper stops at the end
 * of the object it was entered on. Fields and files already on the supplied BlockInfo are matched
 * by name and reused instead of recreated, and the lookup tables built in the constructor are
 * shared by every parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Newtonsoft.Json;
using System.IO;
using System.Diagnostics;
using com.zalrenex.wijilib.bin;

namespace com.zalrenex.wijilib.config {
	public class JsonTemplateParser : BaseJsonParser {
		/// <summary>
		/// Picks which lookup table and default type name readInOutOptionConfig applies; basic and
		/// templateGroup both use the full _jsonElements table, and only basic honours the template
		/// key.
		/// </summary>
		public enum FieldType {
			basic = 0,
			input = 1,
			output = 2,
			templateGroup = 3
		}

		private BlockInfo _current;

		/// <summary>
		/// Maps lowercased option property names to settings for basic and templateGroup options;
		/// readInOutOptionConfig lowercases each property before the lookup.
		/// </summary>
		public Dictionary<string, FBase> _jsonElements = null;
		/// <summary>
		/// A copy of _jsonElements with one extra key and many keys removed; it is used for options
		/// read with FieldType.input.
		/// </summary>
		public Dictionary<string, FBase> _jsonElementsForInputs = null;
		/// <summary>
		/// Copied from the input table when it is built, so it starts with the same keys as
		/// _jsonElementsForInputs.
		/// </summary>
		public Dictionary<string, FBase> _jsonElementsForOutputs = null;
		public Dictionary<string, FBase> _jsonElementsForTemplateGroup = null;
		/// <summary>
		/// Settings whose setter receives true as the third argument; membership is tested with
		/// Array.IndexOf for each value read through the lookup table.
		/// </summary>
		public FBase[] forceCalc = new FBase[] { FBase.calcValue, FBase.outValue, FBase.inValue, FBase.exists };

		/// <summary>
		/// The lookup tables are filled here once; fillJsonElements skips the work when
		/// _jsonElements is already set.
		/// </summary>
		public JsonTemplateParser () {
			fillJsonElements ();
		}

		/// <summary>
		/// Stores ct so that readRoot fills it in place of a new block; the result is cast with as,
		/// so anything that is not a BlockInfo becomes null instead of throwing.
		/// </summary>
		public BlockInfo parse (Stream stream, BlockInfo ct, String fileName) {
			_current = ct;
			return parse (stream, fileName) as BlockInfo;
		}

		public BlockInfo parseString (string content, BlockInfo ct, String fileName) {
			_current = ct;
			return parse (content, fileName) as BlockInfo;
		}

		/// <summary>
		/// Lists the block's existing fields as candidates for name matching; it returns an empty
		/// list, never null, because readRoot calls AddRange on the result.
		/// </summary>
		protected List<IBaseFieldInfo> getFileDefinedOptions (BlockInfo ct) {
			List<IBaseFieldInfo> fileDefinedOptions = new List<IBaseFieldInfo>();
			if (ct != null) {
				if (ct.getFields ().Count > 0) {
					fileDefinedOptions = new List<IBaseFieldInfo> ();
					foreach (FieldInfo fi in ct.getFields().Values) {
						fileDefinedOptions.Add (fi);
					}
				}
			}
			return fileDefinedOptions;
		}
		/// <summary>
		/// Returns null when the block has no file entries, which readFilesInfos accepts. ct must
		/// be non-null here; readRoot always passes one.
		/// </summary>
		protected List<IFileInfos> getFileDefinedFileOptions (BlockInfo ct) {
			List<IFileInfos> fileDefinedOptions = null;
			if (ct.getFilesInfos().Count > 0) {
				fileDefinedOptions = new List<IFileInfos> ();
				foreach (FileInfos fi in ct.getFilesInfos().Values) {
					fileDefinedOptions.Add (fi);
				}
			}
			return fileDefinedOptions;
		}
		/// <summary>
		/// Top-level properties are acted on only while _root is empty; the section cases set it to
		/// the section name while they read and clear it afterwards, so the next top-level key is
		/// handled again.
		/// </summary>
		public override object readRoot (int depth) {
			_root = string.Empty;
			BlockInfo ctb = _current;
			if (ctb == null)
				ctb = new BlockInfo ();

			List<IBaseFieldInfo> ctOpts = getFileDefinedOptions (ctb);
			List<IFileInfos> ctFOpts = getFileDefinedFileOptions (ctb);
			while (reader.Read ()) {
				if (depth >= reader.Depth)
					break;
				if (reader.TokenType == JsonToken.PropertyName) {
					if (string.IsNullOrEmpty (_root)) {
						string prop = (string)reader.Value;
						// Moves onto the value token so that the read helpers below see the value
						// and not the property name.
						reader.Read ();
						switch (prop) {
						case W.V.ath:
							ctb.setName (readString());
							break;
						case W.V.uhh:
						case W.V.uht:
							ctb.setNoRenumFileNames (readBoolOrInt ());
							break;
						case W.V.tgr:
							ctb.setFor (readString());
							break;
						case W.V.ni:
							ctb.setUiWeight ((double)readDouble ());
							break;
						case W.V.orc:
							ctb.setForce (readBoolOrInt());
							break;
						case W.V.nzg:
							ctb.setCanAdd (readString());
							break;
						case "test":
							ctb.setTest (readString());
							break;
						// Accepts either an array of strings or a single scalar, which is wrapped
						// in a one-element array.
						case "onload":
							if (reader.TokenType == JsonToken.StartArray)
								ctb.setOnLoad (readStringList (reader.Depth).ToArray ());
							else if (reader.TokenType == JsonToken.StartObject)
								continue;
							else
								ctb.setOnLoad (new string[] { readString () });
							break;
						case W.V.rff:
							ctb.setValid (readString());
							break;
						case W.V.ndv:
							ctb.setVersion ((double)readDouble ());
							break;
						case W.V.ntw:
							if (reader.TokenType == JsonToken.StartArray)
								ctb.setUse (readStringList (reader.Depth).ToArray ());
							else if (reader.TokenType == JsonToken.String) {
								String one = readString ();
								ctb.setUse (new string[] { one });
							}
							else if (reader.TokenType == JsonToken.StartObject)
								continue;
							else
								ctb.setUse (new string[] { readString () });
							break;
						case W.V.aio:
							ctb.setBlockFamily (readString());
							break;
						case W.V.ftw:
							ctb.setInputs (getOneOrMoreInt ());
							break;
						case W.V.tex:
							if (reader.TokenType == JsonToken.StartArray)
								ctb.setOutputs (readStringList (reader.Depth).ToArray ());
							else if (reader.TokenType == JsonToken.StartObject)
								continue;
							else
								ctb.setOutputs (new string[] { readString () });
							break;
						case W.V.xgk:
							ctb.setCron (readString());
							break;
						case W.V.aln:
							ctb.setMaxCron ((int)readDouble ());
							break;
						case "croncommand":
							ctb.setCronCommand (readString());
							break;
						case "oldcroncommands":
							ctb.setOldCronCommands (readStringList (reader.Depth).ToArray ());
							break;
						case "defaultaction":
							ctb.setDefaultActionName (readString());
							break;
						// The AuxCron is attached to the block before it is read, so ReadAuxCron
						// fills the same instance; the reader sits on the StartObject, whose depth
						// ReadAuxCron records.
						case "auxcron":
							ctb.setAuxCron (new BlockInfo.AuxCron (ctb));
							ReadAuxCron (ctb.getAuxCron () as BlockInfo.AuxCron);
							break;
						// ctOpts grows with each section read, so a field named again in a later
						// section of the same file is matched and reused instead of duplicated.
						case W.V.cmp:
							_root = prop ?? "";
							List<IBaseFieldInfo> ctInputs = readInOutOptions (ctOpts, JsonTemplateParser.FieldType.input);
							ctOpts.AddRange (ctInputs);
							ctb.addFieldsInfos (ctInputs);
							_root = "";
							break;
						case "outputoptions":
							_root = prop ?? "";
							List<IBaseFieldInfo> ctOutpus = readInOutOptions (ctOpts, JsonTemplateParser.FieldType.output);
							ctOpts.AddRange (ctOutpus);
							ctb.addFieldsInfos (ctOutpus);
							_root = "";
							break;
						case W.V.fst:
						case W.V.sot:
							_root = prop ?? "";
							List<IBaseFieldInfo> ctOptions = readInOutOptions (ctOpts, JsonTemplateParser.FieldType.basic);
							ctOpts.AddRange (ctOptions);
							ctb.addFieldsInfos (ctOptions);
							_root = "";
							break;
						case "files":
							_root = prop ?? "";
							// reader.Depth is the depth of the files object's start, so
							// readFilesInfos stops at its closing brace; ctFOpts may be null when
							// the block had no files.
							List<IFileInfos> ctFiles = this.readFilesInfos (reader.Depth, ctFOpts);
							ctb.updateFiles (ctFiles);
							_root = "";
							break;
						} /// end switch (prop) 
					} /// end if (string.IsNullOrEmpty (_root)) 
				} /// end if (reader.TokenType == JsonToken.PropertyName) 
			}

			return ctb;
		}
		/// <summary>
		/// Each property name is a file name. An existing FileInfos whose fullName matches ignoring
		/// case is reused, so the key "main.CFG" reuses an entry named "Main.cfg"; otherwise a new
		/// one is created.
		/// </summary>
		public List<IFileInfos> readFilesInfos (int depth, IEnumerable<IFileInfos> l) {
			List<IFileInfos> fil = new List<IFileInfos> ();

			while (reader.Read ()) {
				if (depth >= reader.Depth)
					break;
				if (reader.TokenType == JsonToken.PropertyName) {
					string fName = readString ();
					reader.Read ();
					FileInfos fInfos = null;
					if (l != null) {
						foreach (IFileInfos ifi in l) {
							if (ifi is FileInfos && string.Equals (fName, ifi.fullName (), StringComparison.InvariantCultureIgnoreCase)) {
								fInfos = (FileInfos)ifi;
								break;
							}
						}
					}
					if (fInfos == null)
						fInfos = new FileInfos (fName);
					// Only an object value configures the entry, but the entry is added to the
					// result whatever the value is.
					if (reader.TokenType == JsonToken.StartObject)
						readFileInfoConfig (reader.Depth, fInfos);
					fil.Add (fInfos);
				}
			}
			return fil;
		}

		/// <summary>
		/// Property names are lowercased before the switch, so the literal labels match any casing;
		/// "ForceRenumber" reaches the forcerenumber case.
		/// </summary>
		public void readFileInfoConfig (int depth, FileInfos fi) {
			while (reader.Read ()) {
				if (depth >= reader.Depth)
					return;
				if (reader.TokenType == JsonToken.PropertyName) {
					string prop = readString ().ToLower();
					reader.Read ();
					switch (prop) {
					case W.V.ndk:
						fi.setOptional (readBoolOrInt ());
						break;
					case W.V.uzs:
						fi.setPart (readBoolOrInt ());
						break;
					case W.V.rfj:
						fi.setOld(readBoolOrInt ());
						break;
					case W.V.ibt:
						fi.setMultiple (readBoolOrInt ());
						break;
					case W.V.tff:
						fi.setParse (readBoolOrInt ());
						break;
					case W.V.xkb:
						fi.setOut (readBoolOrInt ());
						break;
					case W.V.nxx:
						fi.setContent (readString ());
						break;
					case "forcerenumber":
						fi.setForceRenumber (readBoolOrInt ());
						break;
					case "exists":
						fi.setExists (readString ());
						break;
					case "forcesend":
						fi.setForceSend (readString ());
						break;
					case "onadd":
						if (reader.TokenType == JsonToken.StartArray)
							fi.setOnAdd (readStringList (reader.Depth).ToArray ());
						else if (reader.TokenType == JsonToken.StartObject)
							continue;
						else
							fi.setOnAdd (new string[] { readString () });
						break;
					case "onchange":
						if (reader.TokenType == JsonToken.StartArray)
							fi.setOnChange (readStringList (reader.Depth).ToArray ());
						else if (reader.TokenType == JsonToken.StartObject)
							continue;
						else
							fi.setOnChange (new string[] { readString () });
						break;
					case "ondelete":
						if (reader.TokenType == JsonToken.StartArray)
							fi.setOnDelete (readStringList (reader.Depth).ToArray ());
						else if (reader.TokenType == JsonToken.StartObject)
							continue;
						else
							fi.setOnDelete (new string[] { readString () });
						break;
					case "isprocess":
						fi.setIsProcess (readBoolOrInt ());
						break;
					case "writeifotherchange":
						// The number is truncated to int, so 2.9 becomes 2.
						fi.setWriteOnlyOnOtherChange ((int)readDouble ());
						break;
					case "create":
						if (reader.TokenType == JsonToken.StartArray)
							fi.setCreate (readStringList (reader.Depth).ToArray ());
						else if (reader.TokenType == JsonToken.StartObject)
							continue;
						else
							fi.setCreate (new string[] { readString () });
						break;
					// Any value other than an object is ignored for this key.
					case W.V.lgf:
						if (reader.TokenType == JsonToken.StartObject)
							fi.setIniExists(ReadExtraObject ());
						break;
					case W.V.ixb:
						fi.setEncoding (readString ());
						break;
					case "extrainfos":
						if (reader.TokenType == JsonToken.StartArray)
							fi.setExtraInfos (readStringList (reader.Depth).ToArray ());
						else if (reader.TokenType == JsonToken.StartObject)
							continue;
						else
							fi.setExtraInfos (new string[] { readString () });
						break;
					case "noregen":
						fi.setNoRenumFileName (readBoolOrInt ());
						break;
					// Unknown keys are reported with line, position and file name, and parsing
					// goes on with the next property.
					default:
						Trace.TraceWarning ($"Unknown file element: {prop} ({getCurrentLineNumber ()}:{getCurrentLinePosition ()} {_currentFileName})");
						break;
					}
				}
			}
		}
		/// <summary>
		/// Must be called with the reader on a StartObject; it collects flat property values as
		/// strings under lowercased keys, and a repeated key overwrites the earlier value.
		/// </summary>
		public Dictionary<String,String> ReadExtraObject () {
			Dictionary<String, String> extraInfos= new Dictionary<string, string>();
			int depth = reader.Depth;
			while (reader.Read ()) {
				int rd = reader.Depth;
				if (depth >= rd)
					break;
				if (reader.TokenType == JsonToken.PropertyName) {
					string prop = readString ();
					reader.Read ();
					extraInfos[prop.ToLowerInvariant ()] = readString();
				}
			}
			return extraInfos;
		}
		/// <summary>
		/// Reads the auxcron object: "value" sets a string, and "events" fills the local event map;
		/// other keys are read past without effect.
		/// </summary>
		public void ReadAuxCron (BlockInfo.AuxCron auxCron) {
			int depth = reader.Depth;
			while (reader.Read ()) {
				int rd = reader.Depth;
				if (depth >= rd)
					break;
				if (reader.TokenType == JsonToken.PropertyName) {
					string prop = readString ();
					reader.Read ();
					switch (prop) {
						case "value":
							auxCron.setValue (readString ());
							break;
						case "events":
							// These hold the current event object's fields and are reset at each
							// EndObject, so one event's values never leak into the next.
							string nextLabel = null;
							string act = null;
							if (reader.TokenType != JsonToken.StartArray)
								break;
							// Walks the array until its EndArray. A bare string becomes a key with
							// a null action; an object becomes its "next" label mapped to its
							// "value". For example ["a", {"next":"b","value":"x"}] yields a→null
							// and b→x.
							do {
								reader.Read ();
								if (reader.TokenType == JsonToken.String) {
									auxCron.getLocalEvents ()[readString()] = null;
								}
								else if (reader.TokenType == JsonToken.PropertyName) {
									string p2 = readString ();
									reader.Read ();
									switch (p2) {
										case "next" :
											nextLabel = readString ();
											break;
										case "value":
											act = readString ();
											break;
									}
								}
								else if (reader.TokenType == JsonToken.EndObject) {
									// An object without a non-empty "next" is dropped, even when
									// it has a "value".
									if (!string.IsNullOrEmpty (nextLabel))
										auxCron.getLocalEvents () [nextLabel] = act;
									nextLabel = null;
									act = null;
								}
							} while (reader.TokenType != JsonToken.EndArray);
							break;
					}
				}
			}
		}
		/// <summary>
		/// Returns the first existing BaseFieldInfo whose name matches exactly, case-sensitively
		/// unlike file matching, otherwise a new FieldInfo with that name.
		/// </summary>
		public BaseFieldInfo CreateConfigInfos (String name, IEnumerable<IBaseFieldInfo> l, FieldType type) {
			if (l != null) {
				foreach (IBaseFieldInfo o in l) {
					if (o is BaseFieldInfo && o.name () == name) {
						return (BaseFieldInfo)o;
					}
				}
			}
			return new FieldInfo (name);
		}
		/// <summary>
		/// Builds the shared tables in order: generated names first, then explicit aliases that
		/// overwrite them, then removals. Two keys each map to hasPostText and to hasPreText.
		/// </summary>
		protected void fillJsonElements () {
			if (_jsonElements == null) {
				_jsonElements = new Dictionary<string, FBase> ();
				// Generated keys are lowercased so that they match the lowercased property names
				// looked up in readInOutOptionConfig.
				foreach (FBase jE in FView.advanced.all ()) {
					_jsonElements[jE.ToString().ToLowerInvariant()] = jE;
				}

				_jsonElements[W.V.cef] = FBase.enumeration;
				_jsonElements[W.V.alz] = FBase.inValue;
				_jsonElements[W.V.nhy] = FBase.outValue;
				_jsonElements[W.V.elh] = FBase.calcValue;
				_jsonElements[W.V.pur] = FBase.defaultValue;
				_jsonElements[W.V.xtu] = FBase.minimum;
				_jsonElements[W.V.xbq] = FBase.maximum;
				_jsonElements[W.V.cng] = FBase.interruptHiCmd;
				_jsonElements[W.V.ond] = FBase.interruptLoCmd;
				_jsonElements[W.V.jbo] = FBase.interruptNumber;
				_jsonElements[W.V.kjz] = FBase.interruptIf;
				_jsonElements[W.V.cot] = FView.controlType;
				_jsonElements[W.V.bxv] = FView.enabled;
				_jsonElements[W.V.xvx] = FView.hasPostText;
				_jsonElements[W.V.utg] = FView.hasPostText;
				_jsonElements[W.V.nyf] = FView.hasPreText;
				_jsonElements[W.V.ajj] = FView.hasPreText;
				_jsonElements[W.V.fxx] = FBase.exists;
				_jsonElements[W.V.btf] = FView.isGroup;

				// The removals come before the input copy is taken, so these keys are missing from
				// all three tables.
				_jsonElements.Remove (W.V.bth);
				_jsonElements.Remove (W.V.dhu);
				_jsonElements.Remove (W.V.dke);

				// A separate dictionary copy, so the additions and removals below leave
				// _jsonElements unchanged.
				_jsonElementsForInputs = new Dictionary<string, FBase> (_jsonElements);
				_jsonElementsForInputs[W.V.tuw] = FViewExt.active;
				_jsonElementsForInputs.Remove (W.V.cef);
				_jsonElementsForInputs.Remove (W.V.alz);
				_jsonElementsForInputs.Remove (W.V.xtu);
				_jsonElementsForInputs.Remove (W.V.xbq);
				_jsonElementsForInputs.Remove (W.V.cng);
				_jsonElementsForInputs.Remove (W.V.ond);
				_jsonElementsForInputs.Remove (W.V.jbo);
				_jsonElementsForInputs.Remove (W.V.kjz);
				_jsonElementsForInputs.Remove (W.V.btf);

				_jsonElementsForInputs.Remove (W.V.uuf);
				_jsonElementsForInputs.Remove (W.V.uui);
				_jsonElementsForInputs.Remove (W.V.uux);
				_jsonElementsForInputs.Remove (W.V.uuz);
				_jsonElementsForInputs.Remove (W.V.uun);
				_jsonElementsForInputs.Remove (W.V.uuk);
				_jsonElementsForInputs.Remove (W.V.vkt);
				_jsonElementsForInputs.Remove (W.V.vkt);

				_jsonElementsForInputs.Remove (W.V.nwe);
				_jsonElementsForInputs.Remove (W.V.szt);
				_jsonElementsForInputs.Remove (W.V.zod);
				_jsonElementsForInputs.Remove (W.V.vwc);
				_jsonElementsForInputs.Remove (W.V.rfg);
				_jsonElementsForInputs.Remove (W.V.zwv);
				_jsonElementsForInputs.Remove (W.V.zwo);
				_jsonElementsForInputs.Remove (W.V.zwq);

				_jsonElementsForInputs.Remove (W.V.efu);

				// The output table is copied after all input removals, so it shares their key set
				// but is a separate dictionary.
				_jsonElementsForOutputs = new Dictionary<string, FBase> (_jsonElementsForInputs);
			}
		}
		/// <summary>
		/// The reader must sit on the option's StartObject. For input and output the table is
		/// switched and a type name is set, which a later type key can still override.
		/// </summary>
		public void readInOutOptionConfig (BaseFieldInfo option, FieldType type) {
			int depth = reader.Depth;
			Dictionary<string,FBase> jsonElements = _jsonElements;
			if (type == FieldType.input) {
				jsonElements = _jsonElementsForInputs;
				option.setTypeName ("input");
			}
			if (type == FieldType.output) {
				jsonElements = _jsonElementsForOutputs;
				option.setTypeName ("output");
			}
			// Holds sub-options read by the W.V.sot key. If that key comes before the template key
			// they are attached when the template is created; if it comes after, they are added
			// straight to the existing template, so either order works.
			List<IBaseFieldInfo> fil = null;

			while (reader.Read ()) {
				if (depth >= reader.Depth)
					return;
				try {
					if (reader.TokenType == JsonToken.PropertyName) {
						string prop = readString ().ToLower();
						reader.Read ();
						// When the value is one of the four listed names the generator tag is
						// added; the property still goes on to the table lookup below.
						if (W.V.thr.Equals (prop)) {
							if ("generator".Equals (readString ()) || "generator_plot".Equals (readString ()) 
							    || "autonomous_fifo_n".Equals(readString()) || "autonomous_fifo".Equals(readString())) {
								option.addTag (W.P.vfx, "generator");
						} }

						FBase fb;
						if (jsonElements.TryGetValue (prop, out fb)) {
							// The value's parser is chosen from the setting's base type. List
							// values always pass true, while the other types pass true only for
							// forceCalc members.
							switch (fb.baseType()) {
							case ConfigType.boolType: option.setb (fb, readString(), Array.IndexOf(forceCalc, fb) >= 0); break;
							case ConfigType.intType: option.seti (fb, readString (), Array.IndexOf (forceCalc, fb) >= 0); break;

							case ConfigType.stringType: option.set (fb, readString (), Array.IndexOf (forceCalc, fb) >= 0, false); break;

							case ConfigType.listType: option.set (fb, readStringOrList (), true); break;
							case ConfigType.inheritType:
							case ConfigType.interruptCondition:
								option.seto (fb, readString (), Array.IndexOf (forceCalc, fb) >= 0); break;
							case ConfigType.floatType: option.setd (fb, readString (), Array.IndexOf (forceCalc, fb) >= 0); break;
							}
						} else {
							switch (prop) {
							case W.V.ndt: option.setTypeName (readString ()); break;
							case W.V.jua: option.addTag(W.P.dsr, readString()); break;
							case W.V.xzb: option.addTag(W.P.kww, readString()); break;
							case W.V.vzl: option.addTag(W.P.cki, readString()); break;
							// Only basic options take a template: the option becomes a group with
							// isGroup set, keeps any control type it already has, and gets a
							// BlockOverrideInfo built from the template name.
							case W.V.nib:
								if (type == FieldType.basic) {
									string template = readString();
									option.setTypeName ("group");
									option.set (FView.isGroup, true);
									if (!option.has (FView.controlType))
										option.set (FView.controlType, W.P.ejk);
									BlockOverrideInfo bot = new BlockOverrideInfo(template, (FieldInfo) option);
									((FieldInfo)option).setTemplate (bot);
									if (fil != null) {
										BlockInfo.addFieldsInfos (bot, fil);
									}
								}
								break;
							case W.V.sot:
								fil = readInOutOptions ( null, FieldType.templateGroup );
								if (((FieldInfo)option).getTemplate () is BlockOverrideInfo) {
									BlockInfo.addFieldsInfos (((FieldInfo)option).getTemplate(), fil);
								}
								break;
							// The lowercased value is sorted into enumNotFound codes 1, 2 or 3; a
							// value outside the listed names leaves the setting untouched.
							case W.V.hwr:
								string nL = readString().ToLower();
								if (nL == W.P.hye
									|| nL == W.P.xdt
									|| nL == W.P.eyj
									) {
									option.set (FBase.enumNotFound, 1);
								} else if (nL == W.P.icx
									|| nL == W.P.dfi
									) {
									option.set (FBase.enumNotFound, 2);
								} else if (nL == W.P.edf
									|| nL == W.P.tcl
									|| nL == W.P.krk
									) {
									option.set (FBase.enumNotFound, 3);
								}
								break;
							// A single command value sets both the high and the low interrupt
							// commands.
							case W.V.guf:
								string interruptCmd = readString ();
								option.set (FBase.interruptHiCmd, interruptCmd);
								option.set (FBase.interruptLoCmd, interruptCmd);
								break;
							// Builds newLine from the value: "hide" gives 1+2=3, "nohide" gives 1,
							// "nextline" gives 2, "none nextline" gives 3, and "separate" gives 3
							// only when nothing earlier matched; anything else gives 0.
							case W.V.jsm:
								string def = readString ();
								int firstLineAlso = 0;
								if (def == "hide"
								    || def.Contains ("nohide")
								    || def.Contains ("none")
								    ) {
									firstLineAlso = 1;
									}
								if (def == "nextline"
									|| def == "hide"
								    || def.Contains ("nextline")
									) {
									firstLineAlso += 2;
									}
								if (firstLineAlso == 0) {
									if (def.Contains ("separate")
									) firstLineAlso = 3;
								} 
								option.set (FView.newLine, firstLineAlso);

								break;
							case W.V.jfr:
								option.addTag(W.P.dsr, readString());
								break;
							case W.V.uep:
								option.addTag(W.P.kww, readString());
								break;
							case W.V.unk:
								option.addTag(W.P.cki, readString());
								break;
							// Tags are replaced only when the value is an object; other value
							// types are ignored.
							case W.V.pbr:
								if (reader.TokenType == JsonToken.StartObject) {
									option.setTags (readDictionary(null, option));
								}
								break;
							case W.V.xcr:
								option.addTag (W.P.vfx, "generator");
								break;
							// Unknown option keys are reported with their position and file name
							// but do not stop the parse.
							default:
								Trace.TraceWarning ($"Unknown option element: {prop} ({this.getCurrentLineNumber()}:{this.getCurrentLinePosition()} {_currentFileName})");
								break;
							}
						}
					} 
				}
				catch (Exception e) {
					throw;
				}
			}
		}
		/// <summary>
		/// Each property name in the section is one option, matched against l through
		/// CreateConfigInfos. A null l becomes an empty list, so templateGroup options are always
		/// new fields.
		/// </summary>
		public List<IBaseFieldInfo> readInOutOptions (IEnumerable<IBaseFieldInfo> l, FieldType type) {

			int depth = reader.Depth;
			List<IBaseFieldInfo> fil = new List<IBaseFieldInfo> ();
			if (l == null)
				l = new List<IBaseFieldInfo> ();

			while (reader.Read ()) {
				if (depth >= reader.Depth)
					break;
				if (reader.TokenType == JsonToken.PropertyName) {
					string key = readString ();
					reader.Read ();
					BaseFieldInfo bfi = CreateConfigInfos (key, l, type);
					if (reader.TokenType == JsonToken.StartObject)
						readInOutOptionConfig (bfi, type);
					// Every option is added, including one whose value was not an object and so
					// kept its defaults; the list holds only this section's options, which the
					// caller appends to its own.
					fil.Add (bfi);
				}
			}
			return fil;
		}
	}
}
