/*
 * Extends the name and device overrides of DataProviderProxy to single-series providers and
 * forwards the per-series value, enumerator and probe queries to the wrapped series.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.resource;

namespace com.zalrenex {
    public class OneDataProviderProxy : DataProviderProxy, IOneDataProvider {
        protected IOneDataProvider _oneBase;
        public OneDataProviderProxy(IOneDataProvider dp, string name, string device, string deviceSn, string deviceName)
            : base(dp, name, device, deviceSn, deviceName) {
            // Same object as the base class field, kept typed as IOneDataProvider so the
            // single-series methods can call it without casting.
            _oneBase = dp;
        }

        public virtual object getValueAt(DateTime date) {
            return _oneBase.getValueAt(date);
        }

        public virtual IEnumerable<Doublet<DateTime, object>> getValueEnumerator() {
            return _oneBase.getValueEnumerator();
        }
        public virtual double getDoubleValueAt(DateTime date) {
            return _oneBase.getDoubleValueAt(date);
        }

        public virtual IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator() {
            return _oneBase.getDoubleValueEnumerator();
        }

        public virtual IDataTypeProbe getDataTypeProbe() {
            return _oneBase.getDataTypeProbe();
        }
    }
}
