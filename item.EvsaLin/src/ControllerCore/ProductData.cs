/*
 * Defines the product catalogue that is loaded from and saved to XML with XmlSerializer. A root
 * container holds one list per product kind. Each kind derives from obraVel, which carries a name,
 * translations, product numbers and documents. Three collection types implement IXmlSerializable
 * by hand, because XmlSerializer cannot write a Dictionary; they write each entry as a flat child
 * element. Every product kind has a typed Clone. It first calls the generic base Clone for the
 * shared members, then copies its own properties, including XmlIgnore ones that exist only at run
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using static item.Products.TempSensorData;

namespace item.Products
{
	/// <summary>
	/// Maps a language key to its localized text; each entry becomes one Translation element with
	/// Language and Localized attributes.
	/// </summary>
	[XmlRoot("Translations")]
	public class TranslationTable : Dictionary<string,string>, IXmlSerializable
	{
		public void WriteXml(XmlWriter writer)
		{
			// Only the child elements are written here; XmlSerializer writes the surrounding
			// Translations element itself.
			foreach(string key in Keys)
			{
				writer.WriteStartElement("Translation");
				writer.WriteAttributeString("Language", key);
				writer.WriteAttributeString("Localized", this[key]);
				writer.WriteEndElement();
			}
		}

		public void ReadXml(XmlReader reader)
		{
			// IsEmptyElement must be captured before Read moves past the start tag. For
			// <Translations/> there is no end tag, so the early return avoids a failing
			// ReadEndElement.
			bool isEmptyElement = reader.IsEmptyElement;

			// Move to next node.
			reader.Read();

			if(isEmptyElement) {return;}

			// Process until end element.
			while(reader.NodeType != XmlNodeType.EndElement)
			{
				// Child nodes without attributes are skipped whole, so unknown elements do not
				// stop the loop.
				if(reader.HasAttributes == true)
				{
					string language = reader.GetAttribute("Language");
					string localized = reader.GetAttribute("Localized");

					// Dictionary.Add throws on a repeated Language value or a missing one (null
					// key); that aborts the whole load, which DeserializeFromXML turns into an
					// empty catalogue.
					Add(language, localized);

					// Read leaves the Translation start tag, and MoveToContent skips whitespace,
					// so the loop condition sees the next element or the parent's end tag.
					reader.Read();
					reader.MoveToContent();
				}
				else
				{
					reader.Skip();
				}
			}

			// Check for end element and move to next node.
			reader.ReadEndElement();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
	}

	/// <summary>
	/// Holds integer product numbers, written as one ProductNumber element per value with the
	/// number as text.
	/// </summary>
	[XmlRoot("ProductNumbers")]
	public class ProductNumberTable : List<int>, IXmlSerializable
	{
		public void WriteXml(XmlWriter writer)
		{
			foreach(int key in this)
			{
				writer.WriteStartElement("ProductNumber");
				writer.WriteString(key.ToString());
				writer.WriteEndElement();
			}
		}

		public void ReadXml(XmlReader reader)
		{
			bool isEmptyElement = reader.IsEmptyElement;

			// Move to next node.
			reader.Read();

			if(isEmptyElement) { return; }

			// Process until end element.
			while((reader.NodeType != XmlNodeType.EndElement) && (reader.Name == "ProductNumber"))
			{
				// ReadInnerXml returns the element text and advances past its end tag even when
				// int.Parse then fails. For example, <ProductNumber>12345</ProductNumber> adds
				// 12345, while <ProductNumber>x</ProductNumber> is dropped by the empty catch and
				// the loop goes on. The loop ends at the first element with another name.
				try
				{
					// Extract the product number from the list
					string value = reader.ReadInnerXml();
					this.Add(int.Parse(value));
				}
				catch { }
			}

			// Check for end element and move to next node.
			reader.ReadEndElement();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
	}

	/// <summary>
	/// Maps a curve point index to a resistance/temperature pair, written as CurvePoint elements
	/// with Index, Resistance and Temperature attributes.
	/// </summary>
	[XmlRoot("TempCurves")]
	public class TempCurveTable : Dictionary<int, TempCurvePoint>, IXmlSerializable
	{
		public void WriteXml(XmlWriter writer)
		{
			foreach(KeyValuePair<int, TempCurvePoint> item in this)
			{
				writer.WriteStartElement("CurvePoint");
				writer.WriteAttributeString("Index", item.Key.ToString());
				// ToString here and the Parse calls in ReadXml both use the current culture's
				// number format, so a saved file reads back correctly under the same culture.
				writer.WriteAttributeString("Resistance", item.Value.CurveResistance.ToString());
				writer.WriteAttributeString("Temperature", item.Value.CurveTemperature.ToString());
				writer.WriteEndElement();
			}
		}

		public void ReadXml(XmlReader reader)
		{
			bool isEmptyElement = reader.IsEmptyElement;

			// Move to next node.
			reader.Read();

			if (isEmptyElement) { return; }

			// Process until end element.
			while(reader.NodeType != XmlNodeType.EndElement)
			{
				if(reader.HasAttributes == true)
				{
					// A missing attribute gives null and makes Parse throw, as does a repeated
					// Index in Add; either aborts deserialization of the whole file.
					int index = int.Parse(reader.GetAttribute("Index"));
					double rr = double.Parse(reader.GetAttribute("Resistance"));
					double tt = double.Parse(reader.GetAttribute("Temperature"));

					Add(index, new TempCurvePoint { CurveResistance = rr, CurveTemperature = tt });

					reader.Read();
					reader.MoveToContent();
				}
				else
				{
					reader.Skip();
				}
			}

			// Check for end element and move to next node.
			reader.ReadEndElement();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
	}

	// Base-class for all Product-Data
	public class obraVel
	{
		public string Name { get; set; }

		/// <summary>
		/// Created up front so Clone can add entries straight away.
		/// </summary>
		public TranslationTable Translations { get; set; } = new TranslationTable();
		public ProductNumberTable ProductNumbers { get; set; } = new ProductNumberTable();
		// The number the core writes to the controller for this product (see ControllerCore.ComponentsAndMovement.cs).
		[XmlIgnore] public int ItemNumber => ProductNumbers.FirstOrDefault();
		public List<Document> Documents { get; set; }  = new List<Document>();

		/// <summary>
		/// Builds a T and gives it its own product number table, its own translation entries and a
		/// Clone of each Document, so the copy shares no collection with the source. Properties
		/// declared in T stay at T's defaults; each derived Clone copies them afterwards.
		/// </summary>
		public T Clone<T>() where T : obraVel, new()
		{
			T dst = new T()
			{
				ProductNumbers = new ProductNumberTable(),
				Name = Name,
			};

			dst.ProductNumbers.AddRange(ProductNumbers);

			foreach (var x in Translations)
				dst.Translations.Add(x.Key, x.Value);

			foreach (var x in Documents)
			{
				dst.Documents.Add(x.Clone());
			}

			return dst;
		}
	}

	/// <summary>
	/// Motor parameters; the XmlIgnore members are never read from or written to the file, start at
	/// 0 after loading, and are carried only by Clone.
	/// </summary>
	public class MotorData : obraVel
	{
		public int PolePairs { get; set; }
		public double NominalCurrent_A { get; set; }		// In mA in XML file !
		public double MaximumCurrent_A { get; set; }		// In mA in XML file !
		public string AngleEncoder { get; set; }
		public double AngleEncoderOffset { get; set; }
		public double TorqueConstant { get; set; }
		public double MaximumSpeed { get; set; }
		public bool Direction { get; set; }
		public bool DigitalTemperature { get; set; }
		public bool AnalogTemperature { get; set; }
		public bool DigitalTemperatureType { get; set; }
		public double AnalogTemperatureLimit { get; set; }	// In 0,1°C in XML file !
		public double MotorTemperatureWarning { get; set; }	// In 0,1°C in XML file !
		public string SensorName { get; set; }
		public double CurrentGain { get; set; }
		public double CurrentTime { get; set; }
		public double SpeedFilter { get; set; }
		public bool HasAbsoluteEncoder { get; set; }
		public bool HasMotorBrake { get; set; }
		[XmlIgnore] public double DrehzahlgrenzePositiv { get; set; }
		[XmlIgnore] public double DrehzahlgrenzeNegativ { get; set; }
		[XmlIgnore] public double Durchdrehschutz { get; set; }
		[XmlIgnore] public double CalculatedMaximumCurrent_A { get; set; } // In A unit !!!
		[XmlIgnore] public double CalculatedNominalCurrent_A { get; set; } // In A unit !!!

		/// <summary>
		/// Copies every property declared in MotorData after the base copy, so a new property must
		/// be added here too or clones will lose it.
		/// </summary>
		public new MotorData Clone()
		{
			MotorData dst = base.Clone<MotorData>();
			dst.PolePairs = this.PolePairs;
			dst.NominalCurrent_A = this.NominalCurrent_A;
			dst.MaximumCurrent_A = this.MaximumCurrent_A;
			dst.AngleEncoder = this.AngleEncoder;
			dst.AngleEncoderOffset = this.AngleEncoderOffset;
			dst.TorqueConstant = this.TorqueConstant;
			dst.MaximumSpeed = this.MaximumSpeed;
			dst.Direction = this.Direction;
			dst.DigitalTemperature = this.DigitalTemperature;
			dst.AnalogTemperature = this.AnalogTemperature;
			dst.DigitalTemperatureType = this.DigitalTemperatureType;
			dst.AnalogTemperatureLimit = this.AnalogTemperatureLimit;
			dst.MotorTemperatureWarning = this.MotorTemperatureWarning;
			dst.SensorName = this.SensorName;
			dst.CurrentGain = this.CurrentGain;
			dst.CurrentTime = this.CurrentTime;
			dst.SpeedFilter = this.SpeedFilter;
			dst.HasAbsoluteEncoder = this.HasAbsoluteEncoder;
			dst.HasMotorBrake = this.HasMotorBrake;
			dst.DrehzahlgrenzePositiv = this.DrehzahlgrenzePositiv;
			dst.DrehzahlgrenzeNegativ = this.DrehzahlgrenzeNegativ;
			dst.Durchdrehschutz = this.Durchdrehschutz;
			dst.CalculatedMaximumCurrent_A = this.CalculatedMaximumCurrent_A;
			dst.CalculatedNominalCurrent_A = this.CalculatedNominalCurrent_A;
			return dst;
		}

	}

	/// <summary>
	/// XmlSerializer writes the member names, not the numbers, so renaming a member breaks files
	/// that already use the old name.
	/// </summary>
	public enum ModuleSlot
	{
		Module1 = 0,
		Module2 = 1,
		FSM = 2
	}

	public class ModuleData : obraVel
	{
		public ModuleSlot Slot { get; set; }
		/// <summary>
		/// Run-time only: not stored in XML, but copied by Clone.
		/// </summary>
		[XmlIgnore] public string SerialNumber { get; set; }
		public new ModuleData Clone()
		{
			ModuleData dst = base.Clone<ModuleData>();
			dst.Slot = Slot;
			dst.SerialNumber = this.SerialNumber;
			return dst;
		}
	}

	/// <summary>
	/// Every property is written as an attribute of the Document element; Clone copies all five
	/// strings.
	/// </summary>
	public class Document
	{
		[XmlAttribute]public string Title { get; set; }
		[XmlAttribute] public string Description { get; set; }

		[XmlAttribute]public string Path { get; set; }	// Filename from symeDor

		[XmlAttribute]public string URL { get; set; } // URL from web site

		[XmlAttribute] public string Language { get; set; }

		public Document Clone()
		{
			Document dst = new Document()
			{
				Title = this.Title,
				Description = this.Description,
				Path = this.Path,
				URL = this.URL,
				Language = this.Language,
			};
			return dst;
		}
	}

	public class ControllerData : obraVel
	{
		public string Series { get; set; }
		public string ArsType { get; set; }
		public string HWConfig { get; set; }
		public string ShortName { get; set; }
		[XmlIgnore] public string SoftwareVersion { get; set; }
		public bool RequiresDin4 { get; set; }
		public bool RequiresDin5 { get; set; }
		public int NumberOfDIN { get; set; }
		public int NumberOfDOUT { get; set; }
		public bool HasBluetooth { get; set; }
		public bool HasPositionNames { get; set; }
		public double MaxNominalCurrent { get; set; }
		/// <summary>
		/// Starts as true, so a controller entry whose file lacks this element is treated as not
		/// supported.
		/// </summary>
		public bool IsNotSupported { get; set; } = true;
		/// <summary>
		/// Get-only, so XmlSerializer neither writes nor reads it; the comparison with "BL" is
		/// case-sensitive.
		/// </summary>
		public bool IsBLSeries => Series == "BL";

		/// <summary>
		/// Copies every property declared here, including the run-time-only SoftwareVersion, after
		/// the base copy.
		/// </summary>
		public new ControllerData Clone()
		{
			ControllerData dst = base.Clone<ControllerData>();
			dst.Series = this.Series;
			dst.ArsType = this.ArsType;
			dst.ShortName = this.ShortName;
			dst.SoftwareVersion = this.SoftwareVersion;
			dst.RequiresDin4 = this.RequiresDin4;
			dst.RequiresDin5 = this.RequiresDin5;
			dst.NumberOfDIN = this.NumberOfDIN;
			dst.NumberOfDOUT = this.NumberOfDOUT;
			dst.HasPositionNames = this.HasPositionNames;
			dst.HasBluetooth = this.HasBluetooth;
			dst.MaxNominalCurrent = this.MaxNominalCurrent;
			dst.HWConfig = this.HWConfig;
			dst.IsNotSupported=this.IsNotSupported;
			return dst;
		}
	}

	public class TempSensorData : obraVel
	{
		public bool IsLinear { get; set; }
		public double ShortCircuit { get; set; }
		public double WireBreak { get; set; }
		public double Resistance25 { get; set; }
		public double Resistance100 { get; set; }
		public TempCurveTable TempCurve { get; set; } = new TempCurveTable();
		public class TempCurvePoint
		{
			public double CurveResistance { get; set; }
			public double CurveTemperature { get; set; }
			public TempCurvePoint Clone()
			{
				TempCurvePoint dst = new TempCurvePoint()
				{
					CurveResistance = CurveResistance,
					CurveTemperature = CurveTemperature
				};
				return dst;
			}
		}
		public static int MAXTEMPPOINTS = 10;

		/// <summary>
		/// Each curve point is cloned under its original index, so editing the copy's points leaves
		/// the source curve unchanged.
		/// </summary>
		new public TempSensorData Clone()
		{
			TempSensorData dst = base.Clone<TempSensorData>();
			dst.IsLinear = this.IsLinear;
			dst.ShortCircuit = this.ShortCircuit;
			dst.WireBreak = this.WireBreak;
			dst.Resistance25 = this.Resistance25;
			dst.Resistance100 = this.Resistance100;
			foreach (var item in this.TempCurve)
			{
				dst.TempCurve.Add(item.Key, item.Value.Clone()); 
			}
			return dst;
		}

	}

	// Including gearbox !
	public class LinearUnitData : obraVel
	{
		public double MaximumTorque { get; set; }
		public double MaximumSpeed { get; set; }
		public double MaximumAcceleration { get; set; }
		/// <summary>
		/// Stays at 100.0 when a file has no FeedConstant element.
		/// </summary>
		public double FeedConstant { get; set; } = 100.0;
		public double MinimumPosition { get; set; }
		public double MaximumPosition { get; set; }
		public double SpeedControlGain { get; set; }
		public double SpeedControlTime { get; set; }
		public double SpeedControlGain_BL_C { get; set; }
		public double SpeedControlTime_BL_C { get; set; }
		public double PositionControlGain { get; set; }
		public double PositionControlDeadRange { get; set; }
		public double MaximumFollowingError { get; set; }
		public double SecurityDistance { get; set; }
		public double LinearIdentSpeed { get; set; }
		public int TransmissionPositions { get; set; }
		public bool IsCantileverPossible { get; set; }
		public bool IsParallelDrivePossible { get; set; }

		/// <summary>
		/// Copies every property declared in LinearUnitData after the base copy.
		/// </summary>
		new public LinearUnitData Clone()
		{
			LinearUnitData dst = base.Clone<LinearUnitData>();
			dst.FeedConstant = this.FeedConstant;
			dst.MaximumTorque = this.MaximumTorque;
			dst.MaximumSpeed = this.MaximumSpeed;
			dst.MaximumAcceleration = this.MaximumAcceleration;
			dst.MinimumPosition = this.MinimumPosition;
			dst.MaximumPosition = this.MaximumPosition;
			dst.SpeedControlGain = this.SpeedControlGain;
			dst.SpeedControlTime = this.SpeedControlTime;
			dst.SpeedControlGain_BL_C = this.SpeedControlGain_BL_C;
			dst.SpeedControlTime_BL_C = this.SpeedControlTime_BL_C;
			dst.PositionControlGain = this.PositionControlGain;
			dst.PositionControlDeadRange = this.PositionControlDeadRange;
			dst.MaximumFollowingError = this.MaximumFollowingError;
			dst.SecurityDistance = this.SecurityDistance;
			dst.LinearIdentSpeed = this.LinearIdentSpeed;
			dst.TransmissionPositions = this.TransmissionPositions;
			dst.IsCantileverPossible = this.IsCantileverPossible;
			dst.IsParallelDrivePossible = this.IsParallelDrivePossible;
			return dst;
		}
	}

	// Gearbox data for use with motors
	public class GearboxUnitData : obraVel
	{
		/// <summary>
		/// Stays at 1.0 when the file has no GearReduction element.
		/// </summary>
		public double GearReduction { get; set; } = 1.0;

		new public GearboxUnitData Clone()
		{
			GearboxUnitData dst = base.Clone<GearboxUnitData>();
			dst.GearReduction = this.GearReduction;
			return dst;
		}
	}

	// Limit switch data for use with linear and axis drives
	public class LimitSwitchData : obraVel
	{
		public bool IsOpener { get; set; }

		new public LimitSwitchData Clone()
		{
			LimitSwitchData dst = base.Clone<LimitSwitchData>();
			dst.IsOpener = this.IsOpener;
			return dst;
		}
	}

	// Valid drive set for use in linear and axis actuators
	public class DriveSetData : obraVel
	{
		public bool IsParallelDrive { get; set; }
		new public DriveSetData Clone()
		{
			DriveSetData dst = base.Clone<DriveSetData>();
			dst.IsParallelDrive = this.IsParallelDrive;
			return dst;
		}
	}




	// Main container for all available products
	public class itemProductData
	{
		/// <summary>
		/// The three File* values are written as attributes of the root element.
		/// </summary>
		[XmlAttribute] public int FileVersion { get; set; }
		[XmlAttribute] public string FileWriter { get; set; } = "";
		[XmlAttribute] public string FileDate { get; set; } = "";
		/// <summary>
		/// Each list starts empty, so a section missing from the file loads as an empty list rather
		/// than null.
		/// </summary>
		public List<MotorData> MotorList { get; set; } = new List<MotorData>();
		public List<TempSensorData> SensorList { get; set; } = new List<TempSensorData>();
		public List<LinearUnitData> LinearUnitList { get; set; } = new List<LinearUnitData>();
		public List<GearboxUnitData> GearboxUnitList { get; set; } = new List<GearboxUnitData>();
		public List<LimitSwitchData> LimitSwitchList { get; set; } = new List<LimitSwitchData>();
		public List<ModuleData> ModuleList { get; set; } = new List<ModuleData>();
		public List<ControllerData> ControllerList { get; set; } = new List<ControllerData>();
		public List<DriveSetData> DriveSetList { get; set; } = new List<DriveSetData>();

		// Serialize to filename
		public string SerializeToXML(string filename)
		{
			var serializer = new XmlSerializer(typeof(itemProductData));
			using (StreamWriter wr = new StreamWriter((filename)))
			{
				serializer.Serialize(wr, this);
			}
			using (StringWriter sw = new StringWriter())
			{
				serializer.Serialize(sw, this);
				return sw.ToString();
			}
		}

		// Deserialize from specified filename
		public static itemProductData DeserializeFromXML(string filename)
		{
			try
			{
				var serializer = new XmlSerializer(typeof(itemProductData));
				if (!System.IO.File.Exists(filename))
					return new itemProductData();

				using (StreamReader rd = new StreamReader(filename))
				{
					var data = (itemProductData)serializer.Deserialize(rd);
					return data;
				}
			}
			catch(Exception)
			{
				return new itemProductData();
			}
		}

		/// <summary>
		/// Disposing the StreamReader also closes the caller's stream, so it cannot be used after
		/// this call.
		/// </summary>
		public static itemProductData DeserializeFromXML(Stream StreamData)
		{
			try
			{
				var serializer = new XmlSerializer(typeof(itemProductData));
				using (StreamReader rd = new StreamReader(StreamData))
				{
					var data = (itemProductData)serializer.Deserialize(rd);
					return data;
				}
			}
			catch (Exception)
			{
				return new itemProductData();
			}
		}


	}
}
