using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace com.zalrenex.units
{
    /// <summary>
    /// Units and data types read from an XML file (units.xml in the data folder):
    /// <code>
    /// &lt;units&gt;
    ///   &lt;unit abbr="m" name="meter"/&gt;                              a base unit
    ///   &lt;unit abbr="km" name="kilometer" def="m" factor="1000"/&gt;    value in def = value * factor + offset
    ///   &lt;unit abbr="m/s" name="meter per second" def="m/s"/&gt;       a unit composed of registered units
    ///   &lt;datatype name="Height" unit="m" async="false"&gt;             unit="" : dimensionless
    ///     &lt;import id="14" type="s" size="2" factor="1" offset="0" calcin="" calcout=""/&gt;
    ///     &lt;unit .../&gt;                                              units known by this data type only
    ///   &lt;/datatype&gt;
    /// &lt;/units&gt;
    /// </code>
    /// </summary>
    public class XmlUnitLibrary
    {
        private XmlDocument _document;

        /// <summary>
        /// Reads the whole stream and closes it; a malformed file throws here.
        /// </summary>
        public XmlUnitLibrary(Stream stream)
        {
            _document = new XmlDocument();
            using (stream)
            {
                _document.Load(stream);
            }
        }

        /// <summary>
        /// The library built into the program, used when no units file can be read.
        /// </summary>
        public static XmlUnitLibrary NewDefaultLibrary()
        {
            return new XmlUnitLibrary(new MemoryStream(Encoding.UTF8.GetBytes(DefaultLibrary)));
        }

        /// <summary>
        /// Registers the units into registry (units definitions are read with parser) and, when the
        /// registry is also an IDataTypeRegistry, the data types with their own units.
        /// </summary>
        public void LoadTo(IUnitRegistry registry, IUnitParser parser)
        {
            IDataTypeRegistry dataTypeRegistry = registry as IDataTypeRegistry;
            foreach (XmlNode node in _document.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                if (element.Name == "unit")
                {
                    registry.addRegisteredUnit(readUnit(element, parser));
                }
                else if (element.Name == "datatype")
                {
                    string name = element.GetAttribute("name");
                    DataTypeInfo dti = new DataTypeInfo(name, getAttribute(element, "async") == "true");
                    if (dataTypeRegistry != null)
                        dataTypeRegistry.setCurrentUnitRegistry(name);
                    foreach (XmlNode child in element.ChildNodes)
                    {
                        XmlElement ce = child as XmlElement;
                        if (ce == null)
                            continue;
                        if (ce.Name == "unit")
                            registry.addRegisteredUnit(readUnit(ce, parser));
                        else if (ce.Name == "import")
                            dti.addImportInfo(int.Parse(ce.GetAttribute("id"), CultureInfo.InvariantCulture),
                                getDouble(ce, "factor", 1), getDouble(ce, "offset", 0), getAttribute(ce, "type"),
                                (int)getDouble(ce, "size", 2), getAttribute(ce, "calcin"), getAttribute(ce, "calcout"));
                    }
                    string unit = getAttribute(element, "unit");
                    if (unit != null)
                        dti.DefaultUnit = parser.ParseUnit(unit, null, null, true);
                    if (dataTypeRegistry != null)
                    {
                        dataTypeRegistry.setCurrentUnitRegistry(null);
                        dataTypeRegistry.addDataType(dti);
                    }
                    else
                        dti.UnitRegister = registry;
                }
            }
        }

        private static Unit readUnit(XmlElement element, IUnitParser parser)
        {
            string abbr = element.GetAttribute("abbr");
            string name = getAttribute(element, "name");
            string def = getAttribute(element, "def");
            if (def == null)
                return new BaseUnit(abbr, name);
            if (getAttribute(element, "factor") == null && getAttribute(element, "offset") == null)
                return parser.ParseUnit(def, abbr, name, true);
            return new ScaledShiftedUnit(abbr, name, parser.ParseUnit(def, null, null, true),
                getDouble(element, "factor", 1), getDouble(element, "offset", 0));
        }

        private static string getAttribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        private static double getDouble(XmlElement element, string name, double defaultValue)
        {
            string s = getAttribute(element, name);
            if (string.IsNullOrEmpty(s))
                return defaultValue;
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Import numbers as in DataTypeManager.convertDataType; raw values are taken as they are
        /// (factor 1) unless a units.xml file says otherwise.
        /// </summary>
        private const string DefaultLibrary =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<units>
  <unit abbr=""m"" name=""meter""/>
  <unit abbr=""kg"" name=""kilogram""/>
  <unit abbr=""s"" name=""second""/>
  <unit abbr=""A"" name=""ampere""/>
  <unit abbr=""K"" name=""kelvin""/>
  <unit abbr=""o"" name=""byte""/>
  <unit abbr=""dBm"" name=""decibel-milliwatt""/>
  <unit abbr=""NTU"" name=""nephelometric turbidity unit""/>
  <unit abbr=""FNU"" name=""formazin nephelometric unit""/>
  <unit abbr=""km"" name=""kilometer"" def=""m"" factor=""1000""/>
  <unit abbr=""cm"" name=""centimeter"" def=""m"" factor=""0.01""/>
  <unit abbr=""mm"" name=""millimeter"" def=""m"" factor=""0.001""/>
  <unit abbr=""in"" name=""inch"" def=""m"" factor=""0.0254""/>
  <unit abbr=""ft"" name=""foot"" def=""m"" factor=""0.3048""/>
  <unit abbr=""g"" name=""gram"" def=""kg"" factor=""0.001""/>
  <unit abbr=""mg"" name=""milligram"" def=""kg"" factor=""0.000001""/>
  <unit abbr=""ms"" name=""millisecond"" def=""s"" factor=""0.001""/>
  <unit abbr=""min"" name=""minute"" def=""s"" factor=""60""/>
  <unit abbr=""h"" name=""hour"" def=""s"" factor=""3600""/>
  <unit abbr=""d"" name=""day"" def=""s"" factor=""86400""/>
  <unit abbr=""mA"" name=""milliampere"" def=""A"" factor=""0.001""/>
  <unit abbr=""°C"" name=""degree Celsius"" def=""K"" offset=""273.15""/>
  <unit abbr=""°F"" name=""degree Fahrenheit"" def=""K"" factor=""0.55555555555555556"" offset=""255.37222222222222""/>
  <unit abbr=""ko"" name=""kilobyte"" def=""o"" factor=""1024""/>
  <unit abbr=""W"" name=""watt"" def=""kg*m^2/s^3""/>
  <unit abbr=""Wh"" name=""watt hour"" def=""W*h""/>
  <unit abbr=""kWh"" name=""kilowatt hour"" def=""Wh"" factor=""1000""/>
  <unit abbr=""V"" name=""volt"" def=""W/A""/>
  <unit abbr=""mV"" name=""millivolt"" def=""V"" factor=""0.001""/>
  <unit abbr=""S"" name=""siemens"" def=""A/V""/>
  <unit abbr=""mS"" name=""millisiemens"" def=""S"" factor=""0.001""/>
  <unit abbr=""µS"" name=""microsiemens"" def=""S"" factor=""0.000001""/>
  <unit abbr=""µS/cm"" name=""microsiemens per centimeter"" def=""µS/cm""/>
  <unit abbr=""mS/cm"" name=""millisiemens per centimeter"" def=""mS/cm""/>
  <unit abbr=""Pa"" name=""pascal"" def=""kg/m/s^2""/>
  <unit abbr=""hPa"" name=""hectopascal"" def=""Pa"" factor=""100""/>
  <unit abbr=""mbar"" name=""millibar"" def=""Pa"" factor=""100""/>
  <unit abbr=""bar"" name=""bar"" def=""Pa"" factor=""100000""/>
  <unit abbr=""psi"" name=""pound per square inch"" def=""Pa"" factor=""6894.757""/>
  <unit abbr=""mH2O"" name=""meter of water"" def=""Pa"" factor=""9806.65""/>
  <unit abbr=""m3"" name=""cubic meter"" def=""m^3""/>
  <unit abbr=""l"" name=""liter"" def=""m3"" factor=""0.001""/>
  <unit abbr=""m3/h"" name=""cubic meter per hour"" def=""m3/h""/>
  <unit abbr=""l/s"" name=""liter per second"" def=""l/s""/>
  <unit abbr=""l/min"" name=""liter per minute"" def=""l/min""/>
  <unit abbr=""m/s"" name=""meter per second"" def=""m/s""/>
  <unit abbr=""km/h"" name=""kilometer per hour"" def=""km/h""/>
  <unit abbr=""mg/l"" name=""milligram per liter"" def=""mg/l""/>
  <unit abbr=""%"" name=""percent"" def="""" factor=""0.01""/>
  <unit abbr=""ppm"" name=""part per million"" def="""" factor=""0.000001""/>
  <datatype name=""Door""><import id=""0"" type=""b"" size=""1""/></datatype>
  <datatype name=""Debug""><import id=""2"" type=""u""/></datatype>
  <datatype name=""Voltage"" unit=""V""><import id=""5"" type=""u""/></datatype>
  <datatype name=""Current"" unit=""A""><import id=""8"" type=""s""/></datatype>
  <datatype name=""InternTemperature"" unit=""°C""><import id=""11"" type=""s""/></datatype>
  <datatype name=""MeasureTemperature"" unit=""°C""><import id=""12"" type=""s""/></datatype>
  <datatype name=""DataTemperature"" unit=""°C""><import id=""13"" type=""s""/></datatype>
  <datatype name=""Height"" unit=""m""><import id=""14"" type=""s""/></datatype>
  <datatype name=""Memory"" unit=""o""><import id=""16"" type=""u"" size=""4""/></datatype>
  <datatype name=""Gsm_Rssi"" unit=""dBm""><import id=""17"" type=""s""/></datatype>
  <datatype name=""Rf_Rssi"" unit=""dBm""><import id=""18"" type=""s""/></datatype>
  <datatype name=""Date""><import id=""19"" type=""date"" size=""4""/></datatype>
  <datatype name=""Overflow"" unit=""""><import id=""20"" type=""u""/></datatype>
  <datatype name=""Counter"" unit=""""><import id=""22"" type=""u"" size=""4""/></datatype>
  <datatype name=""CapacitiveSaturation"" unit=""%""><import id=""23"" type=""u""/></datatype>
  <datatype name=""Speed"" unit=""m/s""><import id=""24"" type=""s""/></datatype>
  <datatype name=""SignalQuality"" unit=""%""><import id=""25"" type=""u""/></datatype>
  <datatype name=""Conductivity"" unit=""µS/cm""><import id=""26"" type=""real"" size=""4""/></datatype>
  <datatype name=""Salinity"" unit=""""><import id=""27"" type=""real"" size=""4""/></datatype>
  <datatype name=""DissolvedOxygenSaturation"" unit=""%""><import id=""28"" type=""real"" size=""4""/></datatype>
  <datatype name=""DissolvedOxygen"" unit=""mg/l""><import id=""29"" type=""real"" size=""4""/></datatype>
  <datatype name=""PH"" unit=""""><import id=""30"" type=""real"" size=""4""/></datatype>
  <datatype name=""Redox"" unit=""mV""><import id=""31"" type=""real"" size=""4""/></datatype>
  <datatype name=""FNUTurbidity"" unit=""FNU""><import id=""32"" type=""real"" size=""4""/></datatype>
  <datatype name=""Turbidity"" unit=""NTU""><import id=""33"" type=""real"" size=""4""/></datatype>
  <datatype name=""FlowRate"" unit=""m3/h""><import id=""34"" type=""real"" size=""4""/></datatype>
  <datatype name=""Precipitation"" unit=""mm""><import id=""35"" type=""u""/></datatype>
  <datatype name=""Distance"" unit=""m""><import id=""36"" type=""u""/></datatype>
  <datatype name=""Pressure"" unit=""hPa""><import id=""37"" type=""real"" size=""4""/></datatype>
  <datatype name=""Concentration"" unit=""mg/l""><import id=""38"" type=""real"" size=""4""/></datatype>
  <datatype name=""Volume"" unit=""m3""><import id=""39"" type=""real"" size=""4""/></datatype>
  <datatype name=""Duration"" unit=""s""><import id=""40"" type=""u"" size=""4""/></datatype>
  <datatype name=""Altitude"" unit=""m""><import id=""41"" type=""real"" size=""4""/></datatype>
  <datatype name=""ZalrenexId""><import id=""64"" type=""sn"" size=""8""/></datatype>
  <datatype name=""Frame""><import id=""65"" type=""a""/></datatype>
  <datatype name=""Sample""><import id=""66"" type=""a""/></datatype>
  <datatype name=""MultiMeasure"" unit=""""><import id=""67"" type=""real"" size=""4""/></datatype>
  <datatype name=""MultiPulse"" unit=""""><import id=""68"" type=""u"" size=""4""/></datatype>
  <datatype name=""Energy"" unit=""Wh""><import id=""69"" type=""real"" size=""4""/></datatype>
  <datatype name=""EchoPosition"" unit=""""><import id=""70"" type=""u"" size=""2""/></datatype>
  <datatype name=""EdgeDistance"" unit=""""><import id=""71"" type=""real"" size=""4""/></datatype>
</units>";
    }
}
