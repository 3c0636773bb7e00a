/*
 * Holds an in-memory array of time-stamped measurements, each carrying one value per probe column,
 * and answers value and date queries over it. Lookups go through a binary search that starts from
 * a remembered index, so that walking forward through dates stays cheap. A single-entry cache maps
 * the last probe object to its column. Static helpers build a string key from device and probe
 * list to match providers, cluster providers into retrievals by overlapping date windows, and
 * search provider trees for a probe or a filter definition. getOneDataProviders splits the columns
 * into single-series wrappers.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex {
	public class SimpleDataProvider : IDataProvider {
		/// <summary>
		/// Joins probe strings with commas, so probes "A" and "B" give "A,B"; the result is empty
		/// when the array is null, empty, or its first entry is null.
		/// </summary>
		public static string dataTypesProbesToString(IDataTypeProbe[] dtps) {
			if (dtps == null || dtps.Length == 0 || dtps[0] == null)
				return string.Empty;
			string res = dtps[0].ToString();
			for (int i = 1; i < dtps.Length; i++) {
				res += ","+dtps[i].ToString();
			}
			return res;
		}
		/// <summary>
		/// Providers match when their keys, the device (or serial number when useSn is set) plus
		/// "~" plus the probe list, are equal strings.
		/// </summary>
		public static bool isSameGroup(IDataProvider dp1, IDataProvider dp2, bool useSn = false) {
			if (useSn)
				return dp1.getDeviceSn() + "~" + dataTypesProbesToString(dp1.getDataTypesProbes())==dp2.getDeviceSn()+"~" + dataTypesProbesToString(dp2.getDataTypesProbes());
			else
				return dp1.getDevice() + "~" +dataTypesProbesToString(dp1.getDataTypesProbes()) == dp2.getDevice() + "~" + dataTypesProbesToString(dp2.getDataTypesProbes());
		}
		/// <summary>
		/// Returns the first position whose element is in the same group as dp, or -1 for null
		/// input or no match.
		/// </summary>
		public static int findSameGroupIndex<T>(IList<T> dpList, IDataProvider dp, bool useSn = false) where T:IDataProvider {
			if (dp == null || dpList == null)
				return -1;
			else
				for (int i = 0; i < dpList.Count; i++)
					if (isSameGroup(dp, dpList[i],useSn))
						return i;
			return -1;
		}
		/// <summary>
		/// The array overloads always compare by device, never by serial number.
		/// </summary>
		public static int findSameGroupIndex<T>(T[] dpList, IDataProvider dp) where T:IDataProvider {
			if (dp == null || dpList == null)
				return -1;
			else
				for (int i = 0; i < dpList.Length; i++)
					if (isSameGroup(dp, dpList[i]))
						return i;
			return -1;
		}
		public static int findSameGroupIndex(IDataProvider[] dpList, IDataProvider dp) {
			if (dp == null || dpList == null)
				return -1;
			else
				for (int i = 0; i < dpList.Length; i++)
					if (isSameGroup(dp, dpList[i]))
						return i;
			return -1;
		}
		/// <summary>
		/// Like findSameGroupIndex, but the match uses isSameData.
		/// </summary>
		public static int findSameDataIndex(IDataProvider[] dpList, IDataProvider dp) {
			if (dp == null || dpList == null)
				return -1;
			else
				for (int i = 0; i < dpList.Length; i++)
					if (isSameData(dp, dpList[i]))
						return i;
			return -1;
		}
		/// <summary>
		/// Same group, and also equal file-created date, first and last data dates, and data count.
		/// </summary>
		public static bool isSameData(IDataProvider dp1, IDataProvider dp2, bool useSn = false) {
			return isSameGroup(dp1, dp2, useSn) &&
				dp1.getFileCreatedDate()==dp2.getFileCreatedDate() &&
				dp1.getFirstDataDate() == dp2.getFirstDataDate() &&
				dp1.getLastDataDate() == dp2.getLastDataDate() &&
				dp1.getDataCount() == dp2.getDataCount();
		}
		/// <summary>
		/// Clusters providers into retrievals. Each provider not yet taken seeds a window from
		/// getBeginEndDates. Repeated sweeps over all providers add any provider whose dates fall
		/// inside the window, widen the window and track the latest retrieval date. Sweeps stop
		/// once one adds nothing. The cluster is keyed by the later of that retrieval date and the
		/// window end, and a later cluster with the same key replaces the earlier one.
		/// </summary>
		public static Dictionary<DateTime,List<IDataProvider>> findDataProvidersRetrievals(IEnumerable<IDataProvider> providers) {
			var res = new Dictionary<DateTime, List<IDataProvider>>();
			if (providers != null) {
				var done = new List<IDataProvider>();
				foreach(var p in providers) {
					if (!done.Contains(p)) {
						var beginEnd = getBeginEndDates(p);
						var lastRetrival= p.getRetrievalDate();
						var dps = new List<IDataProvider>();
						dps.Add(p);
						int lastDoneCount = done.Count;
						// The sweep repeats because a window widened by one provider can admit
						// providers that an earlier sweep rejected.
						do {
							lastDoneCount = done.Count;
							foreach(var p2 in providers) {
								if (p != p2 &&!done.Contains(p2) && acceptInDates(p2,beginEnd.Key,beginEnd.Value)) {
									done.Add(p2);
									if (p2.getRetrievalDate() > lastRetrival)
										lastRetrival = p2.getRetrievalDate();
									var diffBeginEnd = getBeginEndDates(p2);
									// Bounds equal to DateTime.MinValue are ignored so a provider
									// without data cannot stretch the window.
									if (diffBeginEnd.Key != DateTime.MinValue && diffBeginEnd.Key < beginEnd.Key)
										beginEnd.Key= diffBeginEnd.Key;
									if (diffBeginEnd.Value != DateTime.MinValue && diffBeginEnd.Value > beginEnd.Value)
										beginEnd.Value = diffBeginEnd.Value;
									dps.Add(p2);
								}
							}
						} while (lastDoneCount<done.Count);
						if (beginEnd.Value > lastRetrival)
							lastRetrival = beginEnd.Value;
						res[lastRetrival] = dps;
					}
				}
			}
			return res;
		}
		/// <summary>
		/// Begin is the earlier of the file-created date and the first data date, and end is the
		/// later of the last data date and the retrieval date, with MinValue dates skipped. Created
		/// 10:00, first 9:00, last 11:00 and retrieval 12:00 give (9:00, 12:00); a provider with no
		/// dates gives (MaxValue, MinValue).
		/// </summary>
		public static Doublet<DateTime, DateTime> getBeginEndDates(IDataProvider provider) {
			DateTime begin = DateTime.MaxValue;
			DateTime end = DateTime.MinValue;
			if (provider != null) {
				if (provider.getFileCreatedDate() != DateTime.MinValue)
					begin = provider.getFileCreatedDate();
				if (provider.getLastDataDate() != DateTime.MinValue)
					end= provider.getLastDataDate();
				if (provider.getFirstDataDate() != DateTime.MinValue) {
					if (begin > provider.getFirstDataDate())
						begin= provider.getFirstDataDate();
				}
				if (provider.getRetrievalDate() != DateTime.MaxValue)
					if (provider.getRetrievalDate() > end)
						end = provider.getRetrievalDate();
			}
			return new Doublet<DateTime, DateTime>(begin, end);
		}
		/// <summary>
		/// Retrieval and created dates are tested on the closed range [begin, end]; first and last
		/// data dates are tested on the half-open range [begin, end).
		/// </summary>
		public static bool acceptInDates(IDataProvider dp1, DateTime begin, DateTime end) {
			if (dp1 == null)
				return false;
			if (dp1.getRetrievalDate() != DateTime.MinValue &&
				dp1.getRetrievalDate() >= begin && dp1.getRetrievalDate() <= end)
				return true;
			if (dp1.getFileCreatedDate() != DateTime.MinValue &&
				dp1.getFileCreatedDate() >= begin && dp1.getFileCreatedDate() <= end)
				return true;
			if (dp1.getFirstDataDate() >= begin && dp1.getFirstDataDate() < end)
				return true;
			if (dp1.getLastDataDate() >= begin && dp1.getLastDataDate() < end)
				return true;
			return false;
		}
		/// <summary>
		/// True when the retrieval or created dates differ by under 5 seconds, or when one
		/// provider's first data date, retrieval date or created date falls in the other's [first,
		/// last) data range. For example, retrievals at 12:00:00 and 12:00:03 differ by 3 s, which
		/// counts as the same retrieval.
		/// </summary>
		public static bool canBeSameRetrieval(IDataProvider dp1, IDataProvider dp2) {
			if (dp1 == null || dp2 == null) return false;
			if (dp1.getRetrievalDate() != DateTime.MinValue) {
				if (Math.Abs((dp1.getRetrievalDate() - dp2.getRetrievalDate()).TotalSeconds) < 5.0)
					return true;
			}
			if (dp1.getFileCreatedDate() != DateTime.MinValue) {
				if (Math.Abs((dp1.getFileCreatedDate() - dp2.getFileCreatedDate()).TotalSeconds) < 5.0)
					return true;
			}
			if (dp1.getFirstDataDate() >= dp2.getFirstDataDate() && dp1.getFirstDataDate() < dp2.getLastDataDate())
				return true;
			if (dp2.getFirstDataDate() >= dp1.getFirstDataDate() && dp2.getFirstDataDate() < dp1.getLastDataDate())
				return true;
			if (dp1.getRetrievalDate() != DateTime.MinValue) {
				if (dp1.getRetrievalDate() >= dp2.getFirstDataDate() && dp1.getRetrievalDate() < dp2.getLastDataDate())
					return true;
			}
			if (dp2.getRetrievalDate() != DateTime.MinValue) {
				if (dp2.getRetrievalDate() >= dp1.getFirstDataDate() && dp2.getRetrievalDate() < dp1.getLastDataDate())
					return true;
			}
			if (dp1.getFileCreatedDate() != DateTime.MinValue) {
				if (dp1.getFileCreatedDate() >= dp2.getFirstDataDate() && dp1.getFileCreatedDate() < dp2.getLastDataDate())
					return true;
			}
			if (dp2.getFileCreatedDate() != DateTime.MinValue) {
				if (dp2.getFileCreatedDate() >= dp1.getFirstDataDate() && dp2.getFileCreatedDate() < dp1.getLastDataDate())
					return true;
			}
			return false;
		}
		public static bool isFilter(IOneDataProvider odp) {
			return retrieveFilter(odp) != null;
		}
		public static IUserFilter retrieveFilter(IOneDataProvider odp) {
			return retrieveFilter(odp, null);
		}
		/// <summary>
		/// The search uses the provider's first probe.
		/// </summary>
		public static IUserFilter retrieveFilter(IOneDataProvider odp, Type filterType) {
			if (odp == null || odp.getDataTypesProbes() == null || odp.getDataTypesProbes().Length == 0)
				return null;
			IDataTypeProbe dtp = odp.getDataTypesProbes()[0];
			return retrieveFilter(odp, dtp, filterType);
		}
		/// <summary>
		/// Depth-first search: odp itself when its probes contain dtp; otherwise, for each child,
		/// its descendants are searched before the child itself is tested.
		/// </summary>
		public static IDataProvider retrieveInChildDataProvider(IDataProvider odp, IDataTypeProbe dtp) {
			if (odp == null || odp.getDataTypesProbes() == null || odp.getDataTypesProbes().Length == 0
				|| dtp == null)
				return null;
			if (DataTypeProbe.Contains(odp.getDataTypesProbes(), dtp))
				return odp;
			IDataProvider[] dps = odp.getChildsDataProviders();
			if (dps != null) {
				foreach (IDataProvider dpChild in dps) {
					IDataProvider[] dps2 = dpChild.getChildsDataProviders();
					if (dps2 != null) {
						foreach (IDataProvider dpChild2 in dps2) {
							IDataProvider dp20 = retrieveInChildDataProvider(dpChild2, dtp);
							if (dp20 != null)
								return dp20;
						}
					}
					if (DataTypeProbe.Contains(dpChild.getDataTypesProbes(), dtp))
						return dpChild;
				}
			}
			return null;
		}
		/// <summary>
		/// A filter provider with a definition returns the definition's parent when filterType is
		/// null or matches the definition's or the parent's type. A filter provider without a
		/// definition returns null without searching its children. Otherwise the search recurses
		/// only into children with a probe of the same data type and probe as dtp.
		/// </summary>
		public static IUserFilter retrieveFilter(IDataProvider odp, IDataTypeProbe dtp, Type filterType) {
			if (odp == null || odp.getDataTypesProbes() == null || odp.getDataTypesProbes().Length == 0)
				return null;
			if (dtp == null)
				dtp = odp.getDataTypesProbes()[0];
			if (odp is IDataFilterProvider) {
				var fd = (odp as IDataFilterProvider).getFilterDefinition();
				if (fd != null) {
					if (filterType==null|| filterType.IsAssignableFrom(fd.GetType())||
						(fd.getParent()!=null && filterType.IsAssignableFrom(fd.getParent().GetType())))
						return fd.getParent();
				} else return null;
				
			}
			IDataProvider[] dps = odp.getChildsDataProviders();
			if (dps != null) {
				foreach (IDataProvider dpChild in dps) {
					foreach (IDataTypeProbe dtpChild in dpChild.getDataTypesProbes()) {
						if (dtpChild.getDataType()==dtp.getDataType()
							&& dtpChild.getProbe()== dtp.getProbe()) {
							var udc = retrieveFilter(dpChild, dtp, filterType);
							if (udc != null)
								return udc;
						}
					}
				}
			}
			return null;
		}
		public static IDataProvider create(IDataTypeProbe[] dataTypes, IMeasurement[] measures) {
			return new SimpleDataProvider(dataTypes, measures);
		}
		protected string _name;
		protected string _device;
		protected string _deviceSn;
		protected string _deviceName;
		/// <summary>
		/// DateTime.MinValue marks an unset date, matching the checks in the static helpers.
		/// </summary>
		protected DateTime _retrievalDate = DateTime.MinValue;
		protected DateTime _createdDate = DateTime.MinValue;
		protected IDataTypeProbe[] _dateTypes;
		/// <summary>
		/// The measurements are left out when the object is serialized.
		/// </summary>
		[NonSerialized()]
		protected IMeasurement[] _measures;

		/// <summary>
		/// Single-entry cache for getDTPIndex, keyed by object reference.
		/// </summary>
		private IDataTypeProbe _optPreviousDTP;
		private int _optPreviousIndex;
		/// <summary>
		/// Search hint for getMeasurementIndexAt; binary-search hits store their position here.
		/// </summary>
		protected int _previousIndex;

		public SimpleDataProvider(IDataTypeProbe[] dataTypes, IMeasurement[] measures):this(string.Empty, string.Empty, dataTypes, measures, DateTime.MinValue,DateTime.MinValue) {
		}
		public SimpleDataProvider(string name,string device, IDataTypeProbe[] dataTypes, IMeasurement[] measures, DateTime retrievalDate, DateTime createdDate) {
			_name = name;
			_device = device;
			_dateTypes = dataTypes;
			_measures = measures;
			_retrievalDate=retrievalDate;
			_createdDate = createdDate;
		}
		public virtual string getName() {
			return _name;
		}
		public IDataProvider setName(string value) {
			_name = value;
			return this;
		}
		public string getDevice() {
			return _device;
		}
		public IDataProvider setDevice(string value) {
			_device = value;
			return this;
		}
		public string getDeviceSn() {
			return _deviceSn;
		}
		public IDataProvider setDeviceSn(string value) {
			_deviceSn=value;
			return this;
		}
		public string getDeviceName() {
			return _deviceName;
		}
		public IDataProvider setDeviceName(string value) {
			_deviceName=value;
			return this;
		}
		public virtual DateTime getRetrievalDate() {
			return _retrievalDate;
		}
		public IDataProvider setRetrievalDate(DateTime value) {
			_retrievalDate= value;
			return this;
		}
		public IDataProvider setFileCreatedDate(DateTime value) {
			_createdDate=value;
			return this;
		}
		public virtual DateTime getFileCreatedDate() {
			return _createdDate;
		}
		/// <summary>
		/// A reference hit returns the cached column; otherwise Array.IndexOf looks the probe up
		/// and the result is cached, including -1.
		/// </summary>
		private int getDTPIndex(IDataTypeProbe dtp) {
			if (object.ReferenceEquals(_optPreviousDTP, dtp)) {
				return _optPreviousIndex;
			} else {
				_optPreviousDTP = dtp;
				_optPreviousIndex = Array.IndexOf<IDataTypeProbe>(getDataTypesProbes(), dtp);
				return _optPreviousIndex;
			}
		}
		/// <summary>
		/// The first and last measurements are taken as the earliest and latest, which relies on
		/// the array being in time order.
		/// </summary>
		public DateTime getFirstDataDate() {
			if (getAsMeasurementArray() == null || _measures.Length == 0)
				return DateTime.MinValue;
			return _measures[0].getTime();
		}
		public DateTime getFirstDataDate(IDataTypeProbe dtp) {
			if (getDTPIndex(dtp) < 0)
				return DateTime.MinValue;
			return getFirstDataDate();
		}
		public DateTime getLastDataDate() {
			if (getAsMeasurementArray() == null || _measures.Length == 0||_measures[_measures.Length - 1]==null)
				return DateTime.MinValue;
			return _measures[_measures.Length - 1].getTime();
		}
		public DateTime getLastDataDate(IDataTypeProbe dtp) {
			if (Array.IndexOf<IDataTypeProbe>(getDataTypesProbes(), dtp) < 0)
				return DateTime.MinValue;
			return getLastDataDate();
		}
		public virtual IDataTypeProbe[] getDataTypesProbes() {
			return _dateTypes;
		}
		/// <summary>
		/// Exact-time lookup with no probe filter.
		/// </summary>
		public IMeasurement getMeasurementAt(DateTime date) {
			int i = getMeasurementIndexAt(date, false, null, ref _previousIndex);
			if (i >= 0 && i < getAsMeasurementArray().Length)
				return _measures[i];
			return null;
		}
		/// <summary>
		/// Requires measurements sorted by ascending time. With next false, only an exact time
		/// match counts; with next true, the first measurement at or after date counts. With a
		/// probe, a candidate counts only when its value in that column is non-null. Returns -1
		/// when nothing qualifies.
		/// </summary>
		public int getMeasurementIndexAt(DateTime date, bool next, IDataTypeProbe dtp ,ref int beginAtIndex) {
			if (getAsMeasurementArray() == null || _measures.Length == 0)
				return -1;
			// A date at or before the first measurement gives index 0 for an exact or next search,
			// with no value check, and -1 otherwise.
			if (date <= getFirstDataDate()) {
				if (!next && date!=getFirstDataDate())
					return -1;
				return 0;
			}
			if (date > getLastDataDate())
				return -1;
			// 1000 means no probe filter: every later check on index == 1000 skips the non-null
			// value test.
			int index = 1000;
			if(dtp!=null)
					index = getDTPIndex(dtp);
			if(index<0)
				return -1;
			//on part des index du nb de mesure en essayant le precedent
			int begin = 0;
			var dtmp = date.Ticks;
			int end = _measures.Length;
			int mid;
			// Hint fast path. Hint at or after date: return it if it qualifies, else limit the
			// search to [0, hint]. Hint before date: start the search there, and for a next search
			// return hint+1 when it is after date. Times 10, 20, 30 ticks, hint 0, next search for
			// 15: 10 < 15, so begin is 0; 20 > 15, so hint becomes 1 and 1 is returned.
			if (end > beginAtIndex) {
				var diffTime = (_measures[beginAtIndex].getTime().Ticks - dtmp);
				if (diffTime >= 0) {
					if (!next) {
						if (diffTime == 00 && (index==1000 || _measures[beginAtIndex].getValueAsObject(index) != null))
							return beginAtIndex;
					} else {
						//valeur suivante
						if (diffTime > 0.1 && beginAtIndex>0) {
							if ((_measures[beginAtIndex - 1].getTime().Ticks - dtmp)<0 &&( index==1000 || _measures[beginAtIndex].getValueAsObject(index) != null))
								return beginAtIndex;
						} else {
							if (index == 1000 || _measures[beginAtIndex].getValueAsObject(index) != null)
								return beginAtIndex;
						}
					}
					end = beginAtIndex + 1;
				} else {
					if (diffTime < 1) {
						//precedent marche pas -> ecart trop petit
						begin = beginAtIndex;
						if (next && beginAtIndex + 1 < _measures.Length
							&& (_measures[beginAtIndex + 1].getTime().Ticks - dtmp)>0
							&& (index == 1000 || _measures[beginAtIndex+1].getValueAsObject(index) != null)) {
							beginAtIndex++;
							return beginAtIndex;
						}
					}
				}
			}
			// Binary search over [begin, end): a measurement at or after date moves end to mid, an
			// earlier one moves begin past mid.
			while (begin < end) {
				mid = (end+begin)/2;
				var diffTime = (_measures[mid].getTime().Ticks - dtmp);
				if (diffTime >= 0) {
					if (!next) {
						if (diffTime == 00 && (index == 1000 || _measures[mid].getValueAsObject(index) != null))
								return beginAtIndex = mid;
						
					} else {
						//valeur suivante
						if (mid == 0 || (mid > 0 && _measures[mid-1].getTime().Ticks<dtmp)) {
							if (index == 1000 || _measures[mid].getValueAsObject(index) != null)
								return beginAtIndex = mid;
						}
					}
					end = mid;
				} else {
					begin = mid + 1;
				}
			}
			return -1;
		}
		public object[] getValuesAt(DateTime date) {
			var res=getMeasurementAt(date);
			if (res != null)
				return res.getValuesAsObjectArray();
			else
				return null;
		}
		public object getValueAt(DateTime date, IDataTypeProbe type) {
			getAsMeasurementArray();
			var i = getDTPIndex(type);
			if (i < 0) return null;
			var measure = getMeasurementAt(date);
			if(measure != null )
				return measure.getValueAsObject(i);
			else
				return null;
		}
		public double[] getDoubleValuesAt(DateTime date) {
			var mesure = getMeasurementAt(date);
			if (mesure != null) {
				var res = new double[getDataTypesProbes().Length];
				for (int i = 0; i < res.Length; i++)
					res[i] = mesure.getDataAsDouble(i);
				return res;
			} else
				return null;
		}
		/// <summary>
		/// NaN when the probe is unknown, cannot be expressed as a double, or has no measurement at
		/// exactly that date.
		/// </summary>
		public double getDoubleValueAt(DateTime date, IDataTypeProbe type) {
			getAsMeasurementArray();
			var i = getDTPIndex(type);
			if (i < 0)
				return double.NaN;
			if (!type.canBeExpressedAsDouble())
				return double.NaN;
			var mesure = getMeasurementAt(date);
			if (mesure != null)
				return mesure.getDataAsDouble(i);
			else
				return double.NaN;
		}

		public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator() {
			return new DPDoubleEnumerable(this);
		}

		/// <summary>
		/// Searches from date plus one second, so measurements less than a second after date are
		/// skipped. For date 12:00:00 with measurements at 12:00:00.5 and 12:00:02, the result is
		/// 12:00:02. From DateTime.MinValue, the result is the first measurement.
		/// </summary>
		public DateTime getDateAfter(DateTime date) {
			getAsMeasurementArray();
			var index = getMeasurementIndexAt(date.AddSeconds(1), true, null,ref _previousIndex);
			if (index < 0)
				return DateTime.MinValue;
			return _measures[index].getTime();
		}
		public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp) {
			if (getDTPIndex(dtp)<0)
				return DateTime.MinValue;
			getAsMeasurementArray();
			var index = getMeasurementIndexAt(date.AddSeconds(1), true, dtp, ref _previousIndex);
			if (index < 0)
				return DateTime.MinValue;
			return _measures[index].getTime();
		}

		public int getDataIndice(IDataTypeProbe type) {
			return getDTPIndex(type);
		}
		public int getRecordsCount() {
			if (getAsMeasurementArray() != null)
				return _measures.Length;
			else return 0;
		}
		/// <summary>
		/// Counts cells, not rows: 10 measurements with 3 probes give 30.
		/// </summary>
		public int getDataCount() {
			if (getAsMeasurementArray() != null)
				return _measures.Length*getDataTypesProbes().Length;
			else return 0;
		}
		public virtual IMeasurement[] getAsMeasurementArray() {
			return _measures;
		}
		/// <summary>
		/// One unnamed wrapper per column index, so each wrapper builds its name from this
		/// provider's name and its probe.
		/// </summary>
		public IOneDataProvider[] getOneDataProviders() {
			IOneDataProvider[] res= new IOneDataProvider[this.getDataTypesProbes().Length];
			for (int i = 0; i < _dateTypes.Length;i++)
				res[i] = new RestrictToOneDataProvider(null, this, i);
			return res;
		}
		public virtual IDataProvider[] getChildsDataProviders() {
			return null;
		}

		public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator() {
			return new DPObjectEnumerable(this);
		}

		/// <summary>
		/// Nothing is cached here, so there is nothing to clear, and the version stays 0.
		/// </summary>
		public IDataProvider resetCache() {
			return this;
		}

		public int getVersionNumber() {
			return 0;
		}
		public string getSpecialFunctions() {
			return string.Empty;
		}
	}
}
