using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.zalrenex;
using com.zalrenex.units;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using Xunit;

namespace Avelour.Tests
{
    // Units (DataTypeManager and its unit library) and data providers with filters, which the
    // graphs and exports rest on.
    public class UnitsAndDataTests
    {
        public UnitsAndDataTests()
        {
            TestHost.UseTestFolder();
        }

        [Fact]
        public void AValueConvertsBetweenTwoUnits()
        {
            Unit celsius = DataTypeManager.Instance.getGlobalUnit("°C");
            Unit fahrenheit = DataTypeManager.Instance.getGlobalUnit("°F");

            QuantityTransformation t = celsius.GetTransformationTo(fahrenheit);

            Assert.Equal(212.0, t.Transform(100), 6);
            Assert.Equal(32.0, t.Transform(0), 6);
            Assert.Equal(100.0, t.Reverse().Transform(212), 6);
        }

        [Fact]
        public void AComposedUnitConvertsAndAnUnrelatedOneDoesNot()
        {
            Unit kmh = DataTypeManager.Instance.getGlobalUnit("km/h");
            Unit ms = DataTypeManager.Instance.getGlobalUnit("m/s");
            Unit m3h = DataTypeManager.Instance.getGlobalUnit("m3/h");
            Unit ls = DataTypeManager.Instance.getGlobalUnitParser().ParseUnit("l/s", null, null, true);

            Assert.Equal(10.0, kmh.GetTransformationTo(ms).Transform(36), 9);
            Assert.Equal(1.0, m3h.GetTransformationTo(ls).Transform(3.6), 9);
            Assert.Null(kmh.GetTransformationTo(m3h));
        }

        private static IOneDataProvider hourlyTemperatures(DateTime start, double[] values, int minutesApart)
        {
            IDataTypeProbe[] dtps = new IDataTypeProbe[] { DataTypeProbe.get(11, 0) };
            List<IMeasurement> measures = new List<IMeasurement>();
            for (int i = 0; i < values.Length; i++)
                measures.Add(new Measurement(start.AddMinutes(i * minutesApart), dtps, new object[] { values[i] }));
            IDataProvider dp = new SimpleDataProvider("temp", "dev", dtps, measures.ToArray(), DateTime.MinValue, DateTime.MinValue);
            return new RestrictToOneDataProvider("temp", dp, 0);
        }

        [Fact]
        public void AUnitChosenForACurveIsTheOneItsPresentationReportsOnValidated()
        {
            UnitHelper.DefaultUnitsProvider = com.zalrenex.welrilio.view.Settings.Instance;
            IOneDataProvider temps = hourlyTemperatures(new DateTime(2024, 5, 1, 10, 0, 0), new double[] { 1, 2 }, 20);
            GraphPresentationConfiguration presentation = new GraphPresentationConfiguration();
            presentation.setDataProvider(temps);
            System.Windows.Forms.ComboBox units = (System.Windows.Forms.ComboBox)presentation.Controls.Find("_cmbUnit", true)[0];
            Assert.True(units.Items.Count > 1);
            Unit seen = null;
            bool changed = false;
            presentation.Validated += (s, e) => { seen = presentation.SelectedUnit; changed = presentation.hasUnitChanged(); };

            units.SelectedIndex = units.SelectedIndex == 0 ? 1 : 0;

            Assert.Same(units.SelectedItem, seen);
            Assert.True(changed);
        }

        [Fact]
        public void AnAggregationFilterGivesOneMeasurePerPeriod()
        {
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0);
            // 10:00 10:20 10:40 | 11:00 11:20 11:40 | 12:00
            IOneDataProvider baseProvider = hourlyTemperatures(start, new double[] { 1, 2, 3, 10, 20, 30, 7 }, 20);
            IFilterDefinition avg = new AggregationFilterDefinition(AggregationFilterDefinition.AggregationFunction.AVG,
                TimePeriod.Hour, 1, PeriodDatePosition.FIRST);
            IFilterDefinition max = new AggregationFilterDefinition(AggregationFilterDefinition.AggregationFunction.MAX,
                TimePeriod.Hour, 1, PeriodDatePosition.FIRST);

            IMeasurement[] avgs = avg.createProvider(baseProvider).getAsMeasurementArray();
            IMeasurement[] maxs = max.createProvider(baseProvider).getAsMeasurementArray();

            Assert.Equal(3, avgs.Length);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), avgs[0].getTime());
            Assert.Equal(2.0, avgs[0].getDataAsDouble(0), 9);
            Assert.Equal(new DateTime(2024, 5, 1, 11, 0, 0), avgs[1].getTime());
            Assert.Equal(20.0, avgs[1].getDataAsDouble(0), 9);
            Assert.Equal(7.0, avgs[2].getDataAsDouble(0), 9);
            Assert.Equal(30.0, maxs[1].getDataAsDouble(0), 9);
        }

        [Fact]
        public void ATimeOffsetFilterShiftsTheMeasures()
        {
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0);
            IOneDataProvider baseProvider = hourlyTemperatures(start, new double[] { 1, 2, 3 }, 10);
            IFilterDefinition offset = new TimeOffsetFilterDefinition(3600);

            IDataFilterProvider shifted = offset.createProvider(baseProvider);
            IMeasurement[] measures = shifted.getAsMeasurementArray();

            Assert.Equal(3, measures.Length);
            Assert.Equal(start.AddHours(1), measures[0].getTime());
            Assert.Equal(1.0, measures[0].getDataAsDouble(0), 9);
            Assert.Equal(start.AddHours(1).AddMinutes(20), measures[2].getTime());
            Assert.Equal(3.0, measures[2].getDataAsDouble(0), 9);
            Assert.Equal(2.0, shifted.getDoubleValueAt(start.AddHours(1).AddMinutes(10)), 9);
        }

        [Fact]
        public void ADateRangeKeepsEveryMeasureInsideIt()
        {
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0);
            // 10:00 10:20 10:40 11:00, the range 10:10 to 10:50 holds 10:20 and 10:40
            IOneDataProvider baseProvider = hourlyTemperatures(start, new double[] { 1, 2, 3, 4 }, 20);

            IMeasurement[] inRange = new DateRestrictedDataProvider(baseProvider, start.AddMinutes(10), start.AddMinutes(50)).getAsMeasurementArray();
            IMeasurement[] toTheEnd = new DateRestrictedDataProvider(baseProvider, start.AddMinutes(10), start.AddHours(2)).getAsMeasurementArray();

            Assert.Equal(2, inRange.Length);
            Assert.Equal(3.0, inRange[1].getDataAsDouble(0), 9);
            Assert.Equal(3, toTheEnd.Length);
            Assert.Equal(4.0, toTheEnd[2].getDataAsDouble(0), 9);
        }

        [Fact]
        public void AVolumeFilterAnswersItsFirstDateBeforeAnyOtherQuery()
        {
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0);
            IDataTypeProbe[] dtps = new IDataTypeProbe[] { DataTypeProbe.fromDataType(DataTypes.FlowRate) };
            List<IMeasurement> measures = new List<IMeasurement>();
            for (int i = 0; i < 3; i++)
                measures.Add(new Measurement(start.AddMinutes(i * 10), dtps, new object[] { 1.0 }));
            IOneDataProvider flow = new RestrictToOneDataProvider("flow", new SimpleDataProvider("flow", "dev", dtps, measures.ToArray(), DateTime.MinValue, DateTime.MinValue), 0);

            IDataFilterProvider volume = new VolumeFilterDefinition().createProvider(flow);

            Assert.NotEqual(DateTime.MinValue, volume.getDateAfter(DateTime.MinValue));
        }
    }
}
