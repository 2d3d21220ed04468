/*
 * Builds the controller's parameter table inside the partial class ControllerCore by calling
 * AddComObject once per parameter, with no branches, loops or return value. Each call is
 * positional: object type, device type, display type, flag mask, unit, index, subindex, default,
 * category and, for array entries, a trailing object type that names the pointer entry indexing
 * the array. Entries are tied together by conventions: pointer entries come before the arrays that
 * name them, many position values split into signed H and unsigned L halves at consecutive
 * indices, and multi-part names flag their later parts ISPART. Index alone is not unique, and a
 * few index and subindex pairs are shared too.
 */
using System;
using System.IO.Ports;
using System.Management;

using System.Xml;    		            // In- and Output eXtensible Markup Language
using System.Xml.Serialization;	        // XML Serialization Layer

using SimpleTcp;
using System.IO.MemoryMappedFiles;
using ItemProductsListDLL;
using ItemSharedDLL;

namespace item.ControllerCore
{
public sealed partial class ControllerCore : IControllerCore, IDisposable
{
	#region ControllerCore methods

	/// <summary>
	/// Registers the whole table in one fixed sequence. The order follows the source grouping, not
	/// the index: RESOLVER_ABSOLUTE_POSITION (465) comes before 456 to 461, ERRORBUFFER_INFO2 (630)
	/// before 628, and PROFINETPROFIENERGY (924) after 938. Each array entry is registered after
	/// the pointer entry it names, so a new array belongs below its pointer. The method takes
	/// nothing and returns nothing, so any error raised inside AddComObject ends registration
	/// partway through the list.
	/// </summary>
	private void AddComObjects()
	{
		// Applications Parameters
		//												ObjectType					    VarType			AccType							 								  Unit			      Index	 SubIndex	  Default		   Category									 ObjectType
		AddComObject( ComObjectType.PRODNOMOTOR,					  typeof(Int32),			typeof(Int32),		ComStatusFlags.NOTSAVEDTOIMS,	                          ComUnitType.NONE,			  1504,	 0,			  0,		   XMLCategory.APPLICATIONPARAMETERS);	// PRODNOMOTOR				CO_COMMAND_PRODNO_MOTOR
		// The product-number entries at 1504 to 1507 share one shape: Int32 on both sides, unit
		// NONE, default 0 and the NOTSAVEDTOIMS flag. The motor, linear-unit, gearbox and
		// temperature-sensor numbers all use it, so they sit in APPLICATIONPARAMETERS while still
		// carrying that flag. PRODNOLIMITSWITCH at 1514 has the same types and flag but is filed
		// under NOCATEGORY.
		AddComObject( ComObjectType.PRODNOLINEARUNIT,			  typeof(Int32),			typeof(Int32),		ComStatusFlags.NOTSAVEDTOIMS,	                          ComUnitType.NONE,			  1505,  0,			  0,		   XMLCategory.APPLICATIONPARAMETERS);	// PRODNOLINEARUNIT   CO_COMMAND_PRODNO_LINEARUNIT
		AddComObject( ComObjectType.PRODNOGEARBOX,				  typeof(Int32),			typeof(Int32),		ComStatusFlags.NOTSAVEDTOIMS,	                          ComUnitType.NONE,			  1506,  0,			  0,		   XMLCategory.APPLICATIONPARAMETERS);	// PRODNOGEARBOX			  CO_COMMAND_PRODNO_GEARBOX
		AddComObject( ComObjectType.PRODNOTEMPSENSOR,			  typeof(Int32),			typeof(Int32),		ComStatusFlags.NOTSAVEDTOIMS,	                          ComUnitType.NONE,			  1507,  0,			  0,		   XMLCategory.APPLICATIONPARAMETERS);	// PRODNOTEMPSENSOR	  CO_COMMAND_PRODNO_TENSOR
		// Unlike the product numbers around it, AXISAPPLICATIONTYPE has a flag mask of 0, so
		// NOTSAVEDTOIMS is not set. It shares their Int32 types, unit NONE, default 0 and
		// APPLICATIONPARAMETERS category, and its index 1508 follows straight on from
		// PRODNOTEMPSENSOR at 1507.
		AddComObject( ComObjectType.AXISAPPLICATIONTYPE,			typeof(Int32),			typeof(Int32),		0,							                      	  	  ComUnitType.NONE,			  1508,  0,			  0,		   XMLCategory.APPLICATIONPARAMETERS);	// AXISAPPLICATIONTYPE	CO_COMMAND_AXIS_APPLICATION_TYPE
		// ILMUNAME1 to ILMUNAME3 sit at the consecutive indices 1511 to 1513. Each has an Int32
		// device type and a String display type. Only the first has a flag mask of 0. The second
		// and third carry ISPART together with NOTSAVEDTOIMS, so this first entry is the one of
		// the three without the ISPART flag. POSITIONNAME1 to POSITIONNAME3 further down repeat
		// this pattern.
		AddComObject( ComObjectType.ILMUNAME1,						  typeof(Int32),			typeof(String),		0,							  ComUnitType.NONE,			  1511,  0,			  0,		   XMLCategory.NOCATEGORY);				// ILMU_NAME1				  CO_COMMAND_ILMU_NAME1 
		// ISPART is set on the second and third name entries only. The same two flags, ISPART and
		// NOTSAVEDTOIMS, go together again on POSITIONNAME2 and POSITIONNAME3, which makes the
		// pairing a table-wide convention for the later parts of a split string.
		AddComObject( ComObjectType.ILMUNAME2,						  typeof(Int32),			typeof(String),		ComStatusFlags.ISPART | ComStatusFlags.NOTSAVEDTOIMS,		  ComUnitType.NONE,			  1512,  0,			  0,		   XMLCategory.NOCATEGORY);				// ILMU_NAME2				  CO_COMMAND_ILMU_NAME2 
		AddComObject( ComObjectType.ILMUNAME3,						  typeof(Int32),			typeof(String),		ComStatusFlags.ISPART | ComStatusFlags.NOTSAVEDTOIMS,		  ComUnitType.NONE,			  1513,  0,			  0,		   XMLCategory.NOCATEGORY);				// ILMU_NAME3				  CO_COMMAND_ILMU_NAME3 
		// PRODNOLIMITSWITCH has the same types, flag and default as the product numbers at 1504 to
		// 1507. It sits at 1514, after the name entries, and its category is NOCATEGORY rather
		// than APPLICATIONPARAMETERS.
		AddComObject( ComObjectType.PRODNOLIMITSWITCH,			  typeof(Int32),			typeof(Int32),		ComStatusFlags.NOTSAVEDTOIMS,	                          ComUnitType.NONE,			  1514,	 0,			  0,		   XMLCategory.NOCATEGORY);				// PRODNOLIMITSWITCH  CO_COMMAND_PRODNO_LIMITSWITCH
		// AXISTYPE (1515) and TRANSMISSIONPOSITION (1516) have a flag mask of 0 and the NOCATEGORY
		// category. They carry neither NOTSAVEDTOIMS nor any access restriction, and they close
		// the block of application entries that starts at 1504.
		AddComObject( ComObjectType.AXISTYPE,						    typeof(Int32),			typeof(Int32),		0,																  ComUnitType.NONE,			  1515,  0,			  0,		   XMLCategory.NOCATEGORY);				// AXISTYPE					  CO_COMMAND_AXIS_TYPE_DEF
		AddComObject( ComObjectType.TRANSMISSIONPOSITION,			typeof(Int32),			typeof(Int32),		0,																  ComUnitType.NONE,			  1516,  0,			  0,		   XMLCategory.NOCATEGORY);				// TRANSMISSIONPOSITION		CO_COMMAND_TRANSMISSION_POSITION

		// Control and status words
		AddComObject( ComObjectType.STATUSWORD,				typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOREAD | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	15,	1,	0,	XMLCategory.NOCATEGORY);		// STATUSWORD
		// REGLERFREIGABE combines WRITEONLY with both NOREAD and NOWRITE, and adds
		// CONTROLLERALLOWED. The four control and status words at 15 to 18 are the only plain
		// device entries at subindex 1. Indices 17 and 18 come back later at subindex 4 for
		// Profibus receive data, so those entries differ only in their subindex.
		AddComObject( ComObjectType.REGLERFREIGABE,			typeof(UInt32),			typeof(UInt32),	ComStatusFlags.WRITEONLY | ComStatusFlags.NOREAD | ComStatusFlags.NOWRITE | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,
																																ComUnitType.NONE,	16,	1,	0,	XMLCategory.NOCATEGORY);		// CONTROLLERENABLE
		// SETCONFIGWORD uses Int32 on both sides, while STATUSWORD and REGLERFREIGABE above it use
		// UInt32. Its flags match REGLERFREIGABE exactly: WRITEONLY, NOREAD, NOWRITE,
		// CONTROLLERALLOWED and NOTSAVEDTOIMS. Its address (17, subindex 1) differs from
		// PROFIBUSRECEIVETELEGRAMDATA0 (17, subindex 4) only in the subindex.
		AddComObject( ComObjectType.SETCONFIGWORD,			typeof(Int32),			typeof(Int32),	ComStatusFlags.WRITEONLY | ComStatusFlags.NOREAD | ComStatusFlags.NOWRITE | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,
																																ComUnitType.NONE,	17,	1,	0,	XMLCategory.NOCATEGORY);		// SETCONFIGWORD
		// RESETCONFIGWORD has the same flags as SETCONFIGWORD except CONTROLLERALLOWED.
		// SDCARDCOMMAND, registered much later, uses this same reduced mask. Within the block of
		// control words at 15 to 18, it is the one write entry without CONTROLLERALLOWED.
		AddComObject( ComObjectType.RESETCONFIGWORD,		typeof(Int32),			typeof(Int32),	ComStatusFlags.WRITEONLY | ComStatusFlags.NOREAD | ComStatusFlags.NOWRITE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	18,	1,	0,	XMLCategory.NOCATEGORY);		// RESETCONFIGWORD

		// Motor Control Parameters
		AddComObject( ComObjectType.CURRENTCYCLETIME,     typeof(UInt32),     typeof(Double), 0,                                               ComUnitType.TIME,           20,  0,     0,      XMLCategory.DEVICEPARAMETERS); // CURRENTCYCLETIME
		// The cycle times for speed (21), position (22) and interpolator (23) are marked READONLY
		// and NOTSAVEDTOIMS and filed under NOCATEGORY. CURRENTCYCLETIME at 20 has flags 0 and
		// sits in DEVICEPARAMETERS. All four have a UInt32 device type, a Double display type and
		// the TIME unit.
		AddComObject( ComObjectType.SPEEDCYCLETIME,       typeof(UInt32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.TIME,			  21,  0,			  0,		   XMLCategory.NOCATEGORY);		        // SPEEDCYCLETIME
		AddComObject( ComObjectType.POSCYCLETIME,         typeof(UInt32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.TIME,			  22,  0,			  0,		   XMLCategory.NOCATEGORY);		        // POSCYCLETIME
		AddComObject( ComObjectType.INTERPOLATORCYCLETIME,typeof(UInt32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.TIME,			  23,  0,			  0,		   XMLCategory.NOCATEGORY);           // INTERPOLATORCYCLETIME
		// The cycle factors at 24 to 26 stay UInt32 on both sides with unit NONE, unlike the cycle
		// times they follow. Times therefore show as Double in a unit, while the factors remain
		// plain integers. All three factors have flags 0 and are saved in DEVICEPARAMETERS.
		AddComObject( ComObjectType.SPEEDCYCLEFACTOR,		  typeof(UInt32),			typeof(UInt32),	0,																	    ComUnitType.NONE,			  24,  0,			  0,		   XMLCategory.DEVICEPARAMETERS);     // SPEEDCYCLEFACTOR
		AddComObject( ComObjectType.POSCYCLEFACTOR,  		  typeof(UInt32),			typeof(UInt32),	0,																	    ComUnitType.NONE,			  25,  0,			  0,		   XMLCategory.DEVICEPARAMETERS);     // POSCYCLEFACTOR
		AddComObject( ComObjectType.INTERPOLATORCYCLEFACTOR,typeof(UInt32),		typeof(UInt32),	0,																	    ComUnitType.NONE,			  26,  0,			  0,		   XMLCategory.DEVICEPARAMETERS);     // INTERPOLATORCYCLEFACTOR
		// The maximum (38) and nominal (39) motor currents are the only entries that use the
		// CURRENTEFF unit. The current values elsewhere in the table, such as set points, actual
		// values and torque scales, use CURRENT. Both entries map an unsigned device value to a
		// Double and sit in DEVICEPARAMETERS.
		AddComObject( ComObjectType.MOTORMAXCURRENT,		  typeof(UInt32),			typeof(Double),	0,																	    ComUnitType.CURRENTEFF,	  38,  0,			  0,		   XMLCategory.DEVICEPARAMETERS);     // MOTORMAXCURRENT
		AddComObject( ComObjectType.MOTORNOMINALCURRENT,	  typeof(UInt32),			typeof(Double),	0,																	    ComUnitType.CURRENTEFF,	  39,  0,			  0,		   XMLCategory.DEVICEPARAMETERS);     // MOTORNOMINALCURRENT
		// CURRENTGAIN (44) and CURRENTTIME (45) form a gain and time pair in CONTROLLERPARAMETERS.
		// The speed controller (104/105) follows the same gain-then-time layout, but there the
		// gain's device type is Int32 rather than UInt32.
		AddComObject( ComObjectType.CURRENTGAIN, 			typeof(UInt32),			typeof(Double),	0,																	    ComUnitType.GAIN,			  44,  0,			  0,	 XMLCategory.CONTROLLERPARAMETERS); // CURRENTGAIN
		AddComObject( ComObjectType.CURRENTTIME, 			typeof(UInt32),			typeof(Double),	0,																	    ComUnitType.TIME,			  45,  0,			  0,		 XMLCategory.CONTROLLERPARAMETERS); // CURRENTTIME

		// Signals Parameters
		AddComObject( ComObjectType.BLINDSTROMGAIN,      	typeof(UInt32),			typeof(Double),	0,																	    ComUnitType.GAIN,			  46,  0,			  0,	 XMLCategory.SIGNALS); // BLINDSTROMGAIN
		// BLINDSTROMTIMECONSTANT follows BLINDSTROMGAIN at 46/47 with the same gain-then-time
		// layout as the current controller above. Both are in SIGNALS instead of
		// CONTROLLERPARAMETERS, and both have an unsigned device type and a Double display type.
		AddComObject( ComObjectType.BLINDSTROMTIMECONSTANT,				typeof(UInt32),			typeof(Double),	0,																		  ComUnitType.TIME,			  47,  0,			  0,		   XMLCategory.SIGNALS); // BLINDSTROMTIMECONSTANT
		// The VERGLEICHSMOMENT entries at 52 to 54 pair an unsigned filter time (TIME) with a
		// signed value and window (both Int32, CURRENT). The same three-part layout of filter
		// time, value and window comes back for VERGLEICHSDREHZAHL at 130 to 133, although there
		// the filter time sits between the window and the threshold.
		AddComObject( ComObjectType.VERGLEICHSMOMENTFILTERZEIT,		typeof(UInt32),			typeof(Double),	0,																		  ComUnitType.TIME,			  52,  0,			  0,		   XMLCategory.SIGNALS);	// VERGLEICHSMOMENTFILTERZEIT
		// VERGLEICHSMOMENT has an Int32 device type, so unlike the UInt32 time entries around it,
		// it can hold values below zero. Its unit is CURRENT, as for the other torque values in
		// this table.
		AddComObject( ComObjectType.VERGLEICHSMOMENT,			        typeof(Int32),			typeof(Double),	0,																		  ComUnitType.CURRENT,	  53,  0,			  0,		   XMLCategory.SIGNALS);  // VERGLEICHSMOMENT
		AddComObject( ComObjectType.VERGLEICHSMOMENTFENSTER,			typeof(Int32),			typeof(Double),	0,																		  ComUnitType.CURRENT,	  54,  0,			  0,		   XMLCategory.SIGNALS);  // VERGLEICHSMOMENTFENSTER
		// BLINDSTROMSOLLWERT has flags 0, so none of READONLY, WRITEONLY or NOTSAVEDTOIMS is set,
		// yet it is filed under NOCATEGORY. The actual values that follow at 58 to 70 are all
		// READONLY.
		AddComObject( ComObjectType.BLINDSTROMSOLLWERT,					  typeof(Int32),			typeof(Double),	0,																		    ComUnitType.CURRENT,		57,  0,			  0,	       XMLCategory.NOCATEGORY);   // BLINDSTROMSOLLWERT
		// PHASENSTROMU and PHASENSTROMV use the mask READONLY | NOTSAVEDTOIMS with NOCATEGORY.
		// That mask recurs for most measured values down the table. Some actual values add
		// VOLATILE as well, such as SPEEDACTUAL, POSACTUAL and the temperatures.
		AddComObject( ComObjectType.PHASENSTROMU,					      typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.CURRENT,		58,  0,			  0,		   XMLCategory.NOCATEGORY);   // PHASENSTROMU
		AddComObject( ComObjectType.PHASENSTROMV,					      typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.CURRENT,		59,  0,			  0,		   XMLCategory.NOCATEGORY);   // PHASENSTROMV
		AddComObject( ComObjectType.BLINDSTROMACTUAL,						typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.CURRENT,		61,  0,			  0,		   XMLCategory.NOCATEGORY);   // BLINDSTROMACTUAL
		// CURRENTACTUAL sits at index 69, subindex 0. TORQUEACTUAL, registered near the end of the
		// list, has the same address and unit and adds VOLATILE. Two object types therefore point
		// at one device location.
		AddComObject( ComObjectType.CURRENTACTUAL,					    typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.CURRENT,		69,  0,			  0,		   XMLCategory.NOCATEGORY);   // CURRENTACTUAL
		// WIRKLEISTUNGACTUAL is the only entry that uses the POWER unit. Like the phase and
		// reactive current values above it, it is read-only and excluded by NOTSAVEDTOIMS.
		AddComObject( ComObjectType.WIRKLEISTUNGACTUAL,						typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.POWER,			70,  0,			  0,		   XMLCategory.NOCATEGORY);   // WIRKLEISTUNGACTUAL

		// I2t Parameters
		AddComObject( ComObjectType.I2TTIME,													typeof(UInt32),			typeof(Double),	0,																	    ComUnitType.TIME,			  73,  0,			  0,	 XMLCategory.DEVICEPARAMETERS); // I2TTIME
		// I2TENDSTUFE (74) and I2TMOTOR (75) are read-only PERCENT readings. The I2TTIME entry
		// just before them at 73 is writable and saved in DEVICEPARAMETERS. The later I2TPFC and
		// I2TBREMSCHOPPER at 297/298 follow this read-only percentage form.
		AddComObject( ComObjectType.I2TENDSTUFE,											typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.PERCENT,		74,  0,			  0,		   XMLCategory.NOCATEGORY);   // I2TENDSTUFE
		AddComObject( ComObjectType.I2TMOTOR,													typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.PERCENT,		75,  0,			  0,		   XMLCategory.NOCATEGORY);   // I2TMOTOR

		// MOTID Parameter
		AddComObject( ComObjectType.MOTIDISTATUS,													typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			81,  0,			  0,		   XMLCategory.NOCATEGORY); // MOTIDISTATUS

		// Speed Control Parameters
		AddComObject( ComObjectType.SPEEDCONTROLBITS,									  typeof(Int32),			typeof(Int32),	0,																		    ComUnitType.NONE,			  96,  0,			  0,		   XMLCategory.APPLICATIONPARAMETERS); // SPEEDCONTROLBITS
		// SPEEDCONTROLGAIN has an Int32 device type, while the gain and time entries nearby,
		// including SPEEDCONTROLTIME just below, have UInt32. Both speed-controller entries sit in
		// CONTROLLERPARAMETERS next to the position controller entries at 146 to 157.
		AddComObject( ComObjectType.SPEEDCONTROLGAIN,					  typeof(Int32),			typeof(Double),	0,																		  ComUnitType.GAIN,			  104, 0,			  0,		   XMLCategory.CONTROLLERPARAMETERS); // SPEEDCONTROLGAIN
		AddComObject( ComObjectType.SPEEDCONTROLTIME,						typeof(UInt32),			typeof(Double),	0,																		  ComUnitType.TIME,			  105, 0,			  0,		   XMLCategory.CONTROLLERPARAMETERS); // SPEEDCONTROLTIME
		// DREHZAHLSCHLEPPFEHLER at 111 is a read-only SPEED value. The later
		// DREHZAHLSCHLEPPFEHLERFILTERED at 168 uses the POS unit instead, so the two similar names
		// do not share a unit.
		AddComObject( ComObjectType.DREHZAHLSCHLEPPFEHLER,        typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.SPEED,			  111, 0,			  0,		   XMLCategory.NOCATEGORY);		// DREHZAHLSCHLEPPFEHLER
		// The positive (120) and negative (121) speed limits are signed SPEED values saved in
		// SAFETYPARAMETERS. Both have flags 0. Only these two entries of the speed block use that
		// category.
		AddComObject( ComObjectType.DREHZAHLGRENZEPOSITIV,        typeof(Int32),			typeof(Double),	0,																					        ComUnitType.SPEED,			  120, 0,			  0,	 XMLCategory.SAFETYPARAMETERS);	  // DREHZAHLGRENZEPOSITIV
		AddComObject( ComObjectType.DREHZAHLGRENZENEGATIV,        typeof(Int32),			typeof(Double),	0,																				          ComUnitType.SPEED,			  121, 0,			  0,	 XMLCategory.SAFETYPARAMETERS);	  // DREHZAHLGRENZENEGATIV
		// EINRICHTDREHZAHL uses the PERCENT unit while the other speed entries around it use
		// SPEED. Any change to its display scaling goes through the PERCENT unit.
		AddComObject( ComObjectType.EINRICHTDREHZAHL,				      typeof(Int32),			typeof(Double),	0,																				          ComUnitType.PERCENT,		  122, 0,			  0,		   XMLCategory.NOCATEGORY);	      // EINRICHTDREHZAHL
		// The VERGLEICHSDREHZAHL entries at 130 to 133 form a group of value, window, filter time
		// and threshold. The filter time is UInt32 with the TIME unit, and the other three are
		// Int32 with the SPEED unit. All four have flags 0 and NOCATEGORY.
		AddComObject( ComObjectType.VERGLEICHSDREHZAHL,            typeof(Int32),			typeof(Double),	0,																				          ComUnitType.SPEED,			  130, 0,			  0,		   XMLCategory.NOCATEGORY);	      // VERGLEICHSDREHZAHL
		AddComObject( ComObjectType.VERGLEICHSDREHZAHLFENSTER,     typeof(Int32),			typeof(Double),	0,																				          ComUnitType.SPEED,			  131, 0,			  0,		   XMLCategory.NOCATEGORY);	      // VERGLEICHSDREHZAHLFENSTER
		AddComObject( ComObjectType.VERGLEICHSDREHZAHLFILTERZEIT,  typeof(UInt32),			typeof(Double),	0,																				          ComUnitType.TIME,			  132, 0,			  0,		   XMLCategory.NOCATEGORY);	      // VERGLEICHSDREHZAHLFILTERZEIT
		AddComObject( ComObjectType.VERGLEICHSDREHZAHLSCHWELLWERT, typeof(Int32),			typeof(Double),	0,																				          ComUnitType.SPEED,			  133, 0,			  0,		   XMLCategory.NOCATEGORY);	      // VERGLEICHSDREHZAHLSCHWELLWERT

		// Position Control Parameters
		AddComObject( ComObjectType.POSCONTROLGAIN,		    		typeof(Int32),			typeof(Double),	0,																		  ComUnitType.GAIN,			  146, 0,			  0,		   XMLCategory.CONTROLLERPARAMETERS); // POSCONTROLGAIN
		// The positive (152) and negative (153) speeds of the position controller are signed SPEED
		// values in CONTROLLERPARAMETERS. The dead range pairs that follow use this same category.
		AddComObject( ComObjectType.POSCONTROLPOSSPEED,						typeof(Int32),			typeof(Double),	0,													                                ComUnitType.SPEED,			152, 0,			  0,		 XMLCategory.CONTROLLERPARAMETERS); // POSCONTROLPOSSPEED
		AddComObject( ComObjectType.POSCONTROLNEGSPEED,						  typeof(Int32),			typeof(Double),	0,													                                ComUnitType.SPEED,			153, 0,			  0,		   XMLCategory.CONTROLLERPARAMETERS); // POSCONTROLNEGSPEED
		// The dead range is stored as H and L halves at consecutive indices: 154/155 for the
		// positive side and 156/157 for the negative. Each H half is Int32 with unit POSH and
		// flags 0. Each L half is UInt32 with unit POSL and NOTSAVEDTOIMS. Every H and L pair in
		// this table keeps this split of signed high half and unsigned low half.
		AddComObject( ComObjectType.POSCONTROLDEADRANGEPOSH,			  typeof(Int32),			typeof(Double),	0,													                                ComUnitType.POSH,			154, 0,			  0,		     XMLCategory.CONTROLLERPARAMETERS); // POSCONTROLDEADRANGEPOSH
		// The L half carries NOTSAVEDTOIMS but keeps the CONTROLLERPARAMETERS category of its H
		// partner, so both halves are still grouped under one category.
		AddComObject( ComObjectType.POSCONTROLDEADRANGEPOSL,			  typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,	                                ComUnitType.POSL,			155, 0,			  0,		     XMLCategory.CONTROLLERPARAMETERS); // POSCONTROLDEADRANGEPOSL
		AddComObject( ComObjectType.POSCONTROLDEADRANGENEGH,			typeof(Int32),			typeof(Double),	0,															                                ComUnitType.POSH,			156, 0,			  0,		     XMLCategory.CONTROLLERPARAMETERS); // POSCONTROLDEADRANGENEGH
		AddComObject( ComObjectType.POSCONTROLDEADRANGENEGL,			typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,	  	                                ComUnitType.POSL,			157, 0,			  0,		     XMLCategory.CONTROLLERPARAMETERS); // POSCONTROLDEADRANGENEGL
		// DREHZAHLSCHLEPPFEHLERFILTERED at 168 has the POS unit, not the SPEED unit of
		// DREHZAHLSCHLEPPFEHLER at 111. Like that entry, it is read-only and not saved.
		AddComObject( ComObjectType.DREHZAHLSCHLEPPFEHLERFILTERED,typeof(Int32),		typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.POS,			168, 0,			  0,		     XMLCategory.NOCATEGORY);		    // DREHZAHLSCHLEPPFEHLERFILTERED
		// The VERGLEICHSSCHLEPPFEHLER limits are two H and L pairs at 172 to 175, with the
		// negative side (172/173) at lower indices than the positive (174/175). Their filter time
		// follows at 176. The same layout repeats for VERGLEICHSZIEL at 179 to 183.
		AddComObject( ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH,		typeof(Int32),			typeof(Double),	0,																		                                  ComUnitType.POSH,			172, 0,			  0,		     XMLCategory.NOCATEGORY);	        // VERGLEICHSSCHLEPPFEHLERNEGH
		AddComObject( ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGL,		typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,										                    ComUnitType.POSL,			173, 0,			  0,		     XMLCategory.NOCATEGORY);	        // VERGLEICHSSCHLEPPFEHLERNEGL
		AddComObject( ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH,		typeof(Int32),			typeof(Double),	0,																		                                  ComUnitType.POSH,			174, 0,			  0,		     XMLCategory.NOCATEGORY);	        // VERGLEICHSSCHLEPPFEHLERPOSH
		AddComObject( ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSL,		typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,										                    ComUnitType.POSL,			175, 0,			  0,		     XMLCategory.NOCATEGORY);	        // VERGLEICHSSCHLEPPFEHLERPOSL
		// VERGLEICHSSCHLEPPFEHLERFILTERZEIT is unsigned with the TIME unit, like every filter time
		// in the table, and is filed under NOCATEGORY like the pairs before it.
		AddComObject( ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT,	typeof(UInt32),			typeof(Double),	0,															                                ComUnitType.TIME,			176, 0,			  0,		     XMLCategory.NOCATEGORY);	    // VERGLEICHSSCHLEPPFEHLERFILTERZEIT
		// VERGLEICHSZIEL copies the VERGLEICHSSCHLEPPFEHLER layout: negative H/L at 179/180,
		// positive H/L at 181/182 and a filter time at 183. All five entries use NOCATEGORY.
		AddComObject( ComObjectType.VERGLEICHSZIELNEGH,							typeof(Int32),			typeof(Double),	0,				                        					                            ComUnitType.POSH,			179, 0,			  0,		     XMLCategory.NOCATEGORY);	      // VERGLEICHSZIELNEGH
		AddComObject( ComObjectType.VERGLEICHSZIELNEGL,							typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,		                    				            ComUnitType.POSL,			180, 0,			  0,		     XMLCategory.NOCATEGORY);	      // VERGLEICHSZIELNEGL
		AddComObject( ComObjectType.VERGLEICHSZIELPOSH,							typeof(Int32),			typeof(Double),	0,				                        					                            ComUnitType.POSH,			181, 0,			  0,		     XMLCategory.NOCATEGORY);	      // VERGLEICHSZIELPOSH
		AddComObject( ComObjectType.VERGLEICHSZIELPOSL,							typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,		                    				            ComUnitType.POSL,			182, 0,			  0,		     XMLCategory.NOCATEGORY);	      // VERGLEICHSZIELPOSL
		AddComObject( ComObjectType.VERGLEICHSZIELFILTERZEIT,				typeof(UInt32),			typeof(Double),	0,														                                ComUnitType.TIME,			183, 0,			  0,		     XMLCategory.NOCATEGORY);	      // VERGLEICHSZIELFILTERZEIT
		// SCHLEPPFEHLERGRENZE is an H and L pair at 184/185 in SAFETYPARAMETERS. As elsewhere,
		// only the L half carries NOTSAVEDTOIMS, and it keeps its category.
		AddComObject( ComObjectType.SCHLEPPFEHLERGRENZEH,						typeof(Int32),			typeof(Double),	0,																		                                  ComUnitType.POSH,			184, 0,			  0,		     XMLCategory.SAFETYPARAMETERS);		    // SCHLEPPFEHLERGRENZEH
		AddComObject( ComObjectType.SCHLEPPFEHLERGRENZEL,						typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,		                                ComUnitType.POSL,			185, 0,			  0,		     XMLCategory.SAFETYPARAMETERS);		    // SCHLEPPFEHLERGRENZEL
		// POSTRIGGERCONTROL is a plain Int32 entry with flags 0. It precedes the two trigger
		// pointers and the four trigger arrays at 194 to 199.
		AddComObject( ComObjectType.POSTRIGGERCONTROL,									typeof(Int32),			typeof(Int32),	0,																	                            ComUnitType.NONE,			192, 0,			  0,		     XMLCategory.NOCATEGORY);	      // POSTRIGGERCONTROL
		// POSTRIGGERINDEX is a POINTER entry. POSTRIGGERLEFT (196) and POSTRIGGERRIGHT (197) name
		// it as their trailing argument. Every POINTER entry in the table also carries
		// NOTSAVEDTOIMS, and each one is registered above the arrays that refer to it.
		AddComObject( ComObjectType.POSTRIGGERINDEX,										typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,	                            ComUnitType.NONE,			194, 0,			  0,		     XMLCategory.NOCATEGORY);	      // POSTRIGGERINDEX
		// ROTORTRIGGERINDEX at 195 is the pointer named by ROTORTRIGGERLEFT (198) and
		// ROTORTRIGGERRIGHT (199). The position pointer and the rotor pointer each serve two
		// arrays with the same left and right layout.
		AddComObject( ComObjectType.ROTORTRIGGERINDEX,									typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,	                            ComUnitType.NONE,			195, 0,			  0,		     XMLCategory.NOCATEGORY);	      // ROTORTRIGGERINDEX
		// An array entry is flagged ISARRAY and names its pointer in the eleventh argument. Its
		// flags are just ISARRAY, so unlike the pointer itself it is not marked NOTSAVEDTOIMS. The
		// left and right trigger values have an Int32 device type and a Double display type with
		// the POS unit.
		AddComObject( ComObjectType.POSTRIGGERLEFT,											typeof(Int32),		  typeof(Double),	ComStatusFlags.ISARRAY,				                                ComUnitType.POS,			196, 0,			  0,		     XMLCategory.NOCATEGORY, ComObjectType.POSTRIGGERINDEX);	// POSTRIGGERLEFT
		AddComObject( ComObjectType.POSTRIGGERRIGHT,										typeof(Int32),			typeof(Double),	ComStatusFlags.ISARRAY,				                                ComUnitType.POS,			197, 0,			  0,		     XMLCategory.NOCATEGORY, ComObjectType.POSTRIGGERINDEX);	// POSTRIGGERRIGHT
		// The rotor trigger arrays use the ROTORANGLE unit, the same as HALL_OFFSET,
		// RESOLVEROFFSET and GEBERWINKELACTUAL. They mirror the POS-unit trigger arrays just
		// above.
		AddComObject( ComObjectType.ROTORTRIGGERLEFT,										typeof(Int32),			typeof(Double),	ComStatusFlags.ISARRAY,				                                ComUnitType.ROTORANGLE,	  198, 0,			  0,		     XMLCategory.NOCATEGORY, ComObjectType.ROTORTRIGGERINDEX);	// ROTORTRIGGERLEFT
		AddComObject( ComObjectType.ROTORTRIGGERRIGHT,									typeof(Int32),			typeof(Double),	ComStatusFlags.ISARRAY,				                                ComUnitType.ROTORANGLE,	  199, 0,			  0,		     XMLCategory.NOCATEGORY, ComObjectType.ROTORTRIGGERINDEX);	// ROTORTRIGGERRIGHT

		// Device and power section Parameters
		AddComObject( ComObjectType.PFCOPERATION,													typeof(Int32),			typeof(Int32),	0,																      					ComUnitType.NONE,			244, 0,			  0,		   XMLCategory.DEVICEPARAMETERS); // PFCOPERATION
		// BREMSWIDERSTAND at 245 is a plain Int32 with unit NONE in DEVICEPARAMETERS, like
		// PFCOPERATION at 244. Neither is converted to a Double display value.
		AddComObject( ComObjectType.BREMSWIDERSTAND,											typeof(Int32),			typeof(Int32),	0,	                                                ComUnitType.NONE,			245, 0,			  0,		     XMLCategory.DEVICEPARAMETERS); // BREMSWIDERSTAND
		AddComObject( ComObjectType.OVERVOLTAGE,													typeof(Int32),			typeof(Double),	0,									                                ComUnitType.VOLT,		  256,  0,		0,		     XMLCategory.DEVICEPARAMETERS); // OVERVOLTAGE
		// UNDERVOLTAGE at 257 is a signed VOLT value shown as Double in DEVICEPARAMETERS, with the
		// same types, unit and category as OVERVOLTAGE above it.
		AddComObject( ComObjectType.UNDERVOLTAGE,												typeof(Int32),			typeof(Double),	0,																				    ComUnitType.VOLT,			257, 0,			  0,		     XMLCategory.DEVICEPARAMETERS); // UNDERVOLTAGE
		// The I2T loads of the PFC (297) and the brake chopper (298) are read-only PERCENT values,
		// in the same form as I2TENDSTUFE and I2TMOTOR at 74/75.
		AddComObject( ComObjectType.I2TPFC,					      							typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.PERCENT,		297, 0,			  0,		     XMLCategory.NOCATEGORY);	      // I2TPFC
		AddComObject( ComObjectType.I2TBREMSCHOPPER,			  					typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.PERCENT,		298, 0,			  0,		     XMLCategory.NOCATEGORY);	      // I2TBREMSCHOPPER

		// I/O-Configuration
		AddComObject( ComObjectType.TORQUESELECTIONMATRIX,						typeof(UInt32),			typeof(UInt32),	0,																	                          ComUnitType.NONE,			308, 0,			  0,		   XMLCategory.IOCONFIGURATION); // TORQUESELECTIONMATRIX
		// The torque selectors are registered in index order (B at 310, A at 312, C at 314), not
		// in letter order. All are UInt32 with unit NONE in IOCONFIGURATION.
		AddComObject( ComObjectType.TORQUESELECTORB,							    typeof(UInt32),			typeof(UInt32),	0,																			                      ComUnitType.NONE,			310, 0,			  0,		     XMLCategory.IOCONFIGURATION); // TORQUESELECTORB
		AddComObject( ComObjectType.TORQUESELECTORA,							    typeof(UInt32),			typeof(UInt32),	0,																	                          ComUnitType.NONE,			312, 0,			  0,		     XMLCategory.IOCONFIGURATION); // TORQUESELECTORA
		// REFMUX10 at 313 lies between the torque selectors but is filed under NOCATEGORY, while
		// every neighbour from 308 to 322 is in IOCONFIGURATION.
		AddComObject( ComObjectType.REFMUX10,									      typeof(UInt32),			typeof(UInt32),	0,																	                          ComUnitType.NONE,			313, 0,			  0,		   XMLCategory.NOCATEGORY); // REFMUX10
		AddComObject( ComObjectType.TORQUESELECTORC,							    typeof(UInt32),			typeof(UInt32),	0,																	                          ComUnitType.NONE,			314, 0,			  0,		     XMLCategory.IOCONFIGURATION); // TORQUESELECTORC
		// SPEEDSELECTIONMATRIX (316) and the speed selectors A (317), B (321) and C (322) repeat
		// the torque selection shape: UInt32 on both sides, unit NONE and IOCONFIGURATION.
		AddComObject( ComObjectType.SPEEDSELECTIONMATRIX,							typeof(UInt32),			typeof(UInt32),	0,														                                  ComUnitType.NONE,			316, 0,			  0,		     XMLCategory.IOCONFIGURATION); // SPEEDSELECTIONMATRIX
		AddComObject( ComObjectType.SPEEDSELECTORA,					  				typeof(UInt32),			typeof(UInt32),	0,																			                      ComUnitType.NONE,			317, 0,			  0,		     XMLCategory.IOCONFIGURATION); // SPEEDSELECTORA
		AddComObject( ComObjectType.SPEEDSELECTORB,			  						typeof(UInt32),			typeof(UInt32),	0,												                                	  ComUnitType.NONE,			321, 0,			  0,		     XMLCategory.IOCONFIGURATION); // SPEEDSELECTORB
		AddComObject( ComObjectType.SPEEDSELECTORC,					  				typeof(UInt32),			typeof(UInt32),	0,																			                      ComUnitType.NONE,			322, 0,			  0,		     XMLCategory.IOCONFIGURATION); // SPEEDSELECTORC
		// Each of the three analog inputs has a speed scale (326 to 328, SPEED) and a torque scale
		// (332 to 334, CURRENT). The per-input entries at 960 to 962 and 1032 to 1034 keep the
		// same order of input 0, 1 and 2.
		AddComObject( ComObjectType.SPEEDSCALEAIN0,						  			typeof(Int32),			typeof(Double),	0,																	                          ComUnitType.SPEED,			326, 0,			  0,		     XMLCategory.IOCONFIGURATION); // SPEEDSCALEAIN0
		AddComObject( ComObjectType.SPEEDSCALEAIN1,					    			typeof(Int32),			typeof(Double),	0,																			                      ComUnitType.SPEED,			327, 0,			  0,		     XMLCategory.IOCONFIGURATION); // SPEEDSCALEAIN1
		AddComObject( ComObjectType.SPEEDSCALEAIN2,						   			typeof(Int32),			typeof(Double),	0,																	                          ComUnitType.SPEED,			328, 0,			  0,		     XMLCategory.IOCONFIGURATION); // SPEEDSCALEAIN2
		AddComObject( ComObjectType.TORQUESCALEAIN0,					  			typeof(Int32),			typeof(Double),	0,																		                        ComUnitType.CURRENT,		332, 0,			  0,		     XMLCategory.IOCONFIGURATION); // TORQUESCALEAIN0
		AddComObject( ComObjectType.TORQUESCALEAIN1,			  					typeof(Int32),			typeof(Double),	0,																			                      ComUnitType.CURRENT,		333, 0,			  0,		     XMLCategory.IOCONFIGURATION); // TORQUESCALEAIN1
		AddComObject( ComObjectType.TORQUESCALEAIN2,				  				typeof(Int32),			typeof(Double),	0,																	                          ComUnitType.CURRENT,		334, 0,			  0,		     XMLCategory.IOCONFIGURATION); // TORQUESCALEAIN2

		// Device General Parameters
		AddComObject( ComObjectType.DREHZAHLSOLLWERT,					   		typeof(Int32),			typeof(Double),	0,								                                    ComUnitType.SPEEDRPM,		338, 0,			  0,		     XMLCategory.NOCATEGORY);		// DREHZAHLSOLLWERT
		// DREHMOMENTSOLLWERT at 344 uses the CURRENT unit, as the torque values across the table
		// do. DREHZAHLSOLLWERT at 338 uses SPEEDRPM rather than SPEED.
		AddComObject( ComObjectType.DREHMOMENTSOLLWERT,				   			typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.CURRENT,		344, 0,			  0,		     XMLCategory.NOCATEGORY);		// DREHMOMENTSOLLWERT
		// The ramps at 350 to 357 are eight signed entries in RAMPPARAMETERS. The four speed ramps
		// (accel and decel, positive and negative) use ACCEL. The four torque ramps in the same
		// order use TORQUECHANGE.
		AddComObject( ComObjectType.DREHZAHLACCELPOS,					   		typeof(Int32),			typeof(Double),	0,								                                    ComUnitType.ACCEL,		  350, 0,			  0,		   XMLCategory.RAMPPARAMETERS); // DREHZAHLACCELPOS
		AddComObject( ComObjectType.DREHZAHLDECELPOS,					   		typeof(Int32),			typeof(Double),	0,			                                                ComUnitType.ACCEL,		  351, 0,			  0,	 	   XMLCategory.RAMPPARAMETERS); // DREHZAHLDECELPOS
		AddComObject( ComObjectType.DREHZAHLACCELNEG,							      typeof(Int32),			typeof(Double),	0,			                                                ComUnitType.ACCEL,		  352, 0,			  0,	     XMLCategory.RAMPPARAMETERS); // DREHZAHLACCELNEG
		AddComObject( ComObjectType.DREHZAHLDECELNEG,							      typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.ACCEL,		  353, 0,			  0,	     XMLCategory.RAMPPARAMETERS); // DREHZAHLDECELNEG
		// TORQUECHANGE is used only by the four torque ramps at 354 to 357, so a change to that
		// unit affects these entries alone.
		AddComObject( ComObjectType.TORQUEACCELPOS,						  			typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.TORQUECHANGE,	354, 0,			  0,		   XMLCategory.RAMPPARAMETERS); // TORQUEACCELPOS
		AddComObject( ComObjectType.TORQUEDECELPOS,						  			typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.TORQUECHANGE,	355, 0,			  0,		   XMLCategory.RAMPPARAMETERS); // TORQUEDECELPOS
		AddComObject( ComObjectType.TORQUEACCELNEG,					  				typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.TORQUECHANGE,	356, 0,			  0,		   XMLCategory.RAMPPARAMETERS); // TORQUEACCELNEG
		AddComObject( ComObjectType.TORQUEDECELNEG,					  				typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.TORQUECHANGE,	357, 0,			  0,		   XMLCategory.RAMPPARAMETERS); // TORQUEDECELNEG
		// HWENDSWITCHDECEL (358) and NOTHALTDECEL (359) use the ACCEL unit of the speed ramps but
		// are filed in SAFETYPARAMETERS rather than RAMPPARAMETERS.
		AddComObject( ComObjectType.HWENDSWITCHDECEL,				  			typeof(Int32),			typeof(Double),	0,			                                                ComUnitType.ACCEL,		  358, 0,			  0,		   XMLCategory.SAFETYPARAMETERS);	  // HWENDSWITCHDECEL
		AddComObject( ComObjectType.NOTHALTDECEL,								      typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.ACCEL,		  359, 0,			  0,	     XMLCategory.SAFETYPARAMETERS);	  // NOTHALTDECEL
		// DURCHDREHSCHUTZ at 362 is a signed SPEED value in SAFETYPARAMETERS. SPEEDACTUALFILTER at
		// 364, which follows, is an unsigned TIME value in CONTROLLERPARAMETERS.
		AddComObject( ComObjectType.DURCHDREHSCHUTZ,					  			typeof(Int32),			typeof(Double),	0,	                                                ComUnitType.SPEED,		  362, 0,			  0,		     XMLCategory.SAFETYPARAMETERS);	  // DURCHDREHSCHUTZ
		AddComObject( ComObjectType.SPEEDACTUALFILTER,				  			typeof(UInt32),			typeof(Double),	0,						                                  	  ComUnitType.TIME,			  364, 0,			  0,		     XMLCategory.CONTROLLERPARAMETERS); // SPEEDACTUALFILTER
		// SPEEDACTUAL sits at 377, subindex 0, with the SPEED unit. SPEEDRPM near the end of the
		// list has the same address and flags but the SPEEDRPM unit, so one device value is
		// registered under two object types with two units.
		AddComObject( ComObjectType.SPEEDACTUAL,										typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.SPEED,	377, 0,			  0,		     XMLCategory.NOCATEGORY);		// SPEEDACTUAL
		// DREHZAHLSOLLWERTFILTERED at 378 is read-only and uses SPEEDRPM, matching the unit of
		// DREHZAHLSOLLWERT at 338 rather than SPEED.
		AddComObject( ComObjectType.DREHZAHLSOLLWERTFILTERED,								    typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.SPEEDRPM,		378, 0,			  0,		     XMLCategory.NOCATEGORY);		// DREHZAHLSOLLWERTFILTERED

		// Resolver
		AddComObject( ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION,	typeof(UInt32),			typeof(UInt32),	0,													                                ComUnitType.NONE,			389,  0,		0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_SELECTION_ACTUALPOSITION
		// The resolver selection and synchronisation entries at 389/390 are UInt32 on both sides
		// with unit NONE in DEVICEPARAMETERS. Most of the RESOLVER_ entries that follow share this
		// shape.
		AddComObject( ComObjectType.RESOLVER_SYNCHRONIZATION_SOURCE,	typeof(UInt32),			typeof(UInt32),	0,													                                ComUnitType.NONE,			390,  0,		0,		     XMLCategory.DEVICEPARAMETERS);	// RESOLVER_SYNCHRONIZATION_SOURCE
		// POSITIONSCALEAIN0 at 392 is a POS scale for analog input 0 only. Unlike the speed and
		// torque scales, there are no entries for inputs 1 and 2.
		AddComObject( ComObjectType.POSITIONSCALEAIN0,								  typeof(Int32),			typeof(Double),	0,																	                          ComUnitType.POS,			392,  0,		  0,		     XMLCategory.IOCONFIGURATION); // POSITIONSCALEAIN0
		// TIMECONSTANTSYNCHRONFILTER at 408 is an unsigned TIME value in CONTROLLERPARAMETERS,
		// like the other filter time constants of the controllers.
		AddComObject( ComObjectType.TIMECONSTANTSYNCHRONFILTER,  		    typeof(UInt32),			typeof(Double),	0,	  ComUnitType.TIME,			  408, 0,			  0,		   XMLCategory.CONTROLLERPARAMETERS); // TIMECONSTANTSYNCHRONFILTER
		// OFFSETREFPOS is an H and L pair at 413/414 in the REFERENCE category. REFSUCHBEREICH at
		// 1336/1337 and REFERENZMETHODE at 574 share that category.
		AddComObject( ComObjectType.OFFSETREFPOSH,					  			typeof(Int32),			typeof(Double),	0,		                                              ComUnitType.POSH,			413,  0,		  0,		     XMLCategory.REFERENCE); // OFFSETREFPOSH
		AddComObject( ComObjectType.OFFSETREFPOSL,									    typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,	                    ComUnitType.POSL,			414,  0,		  0,		     XMLCategory.REFERENCE); // OFFSETREFPOSL
		// SYNCHRONOUSPOS is registered three times: as a single POS value at 423 and as H and L
		// halves at 424/425. All three are read-only. The L half is the one L entry that is also
		// READONLY.
		AddComObject( ComObjectType.SYNCHRONOUSPOS,													typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.POS,			423,  0,		  0,		     XMLCategory.NOCATEGORY);		    // SYNCHRONOUSPOS
		AddComObject( ComObjectType.SYNCHRONOUSPOSH,												typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.POSH,			424,  0,		  0,		     XMLCategory.NOCATEGORY);		    // SYNCHRONOUSPOSH
		AddComObject( ComObjectType.SYNCHRONOUSPOSL,												typeof(UInt32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.POSL,	425,  0,		  0,		     XMLCategory.NOCATEGORY);		    // SYNCHRONOUSPOSL
		// LAGESOLLWERT (426) and POSACTUAL (427) are read-only POS values. Only POSACTUAL adds
		// VOLATILE.
		AddComObject( ComObjectType.LAGESOLLWERT,														typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.POS,			426,  0,		  0,		     XMLCategory.NOCATEGORY);		    // LAGESOLLWERT
		AddComObject( ComObjectType.POSACTUAL,															typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.POS,			427,  0,		  0,		     XMLCategory.NOCATEGORY);		    // POSACTUAL
		// HALL_OFFSET at 434 is a signed ROTORANGLE value shown as Double. HALL_PHASEORDER at 435
		// is an unsigned integer with unit NONE. Both are in DEVICEPARAMETERS.
		AddComObject( ComObjectType.HALL_OFFSET,														typeof(Int32),			typeof(Double),	0,																	ComUnitType.ROTORANGLE,	434,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // HALL_OFFSET
		AddComObject( ComObjectType.HALL_PHASEORDER,												typeof(UInt32),		  typeof(UInt32),	0,				                                      ComUnitType.NONE,			435,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // HALL_PHASEORDER
		// POLEPAIRS at 436 and MOTOR_PHASEORDER at 438 use Int32 on both sides. HALL_PHASEORDER
		// uses UInt32 instead.
		AddComObject( ComObjectType.POLEPAIRS,															typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			436,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // POLEPAIRS
		AddComObject( ComObjectType.RESOLVEROFFSET,													typeof(Int32),			typeof(Double),	0,				                                      ComUnitType.ROTORANGLE,	437,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVEROFFSET
		AddComObject( ComObjectType.MOTOR_PHASEORDER,											  typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			438,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // MOTOR_PHASEORDER
		AddComObject( ComObjectType.RESOLVER_ENABLING,											typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			440,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_ENABLING
		AddComObject( ComObjectType.RESOLVER_SELECTION_KOMMUTIER,				typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			441,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_SELECTION_KOMMUTIER
		AddComObject( ComObjectType.RESOLVER_SETUP,											      typeof(UInt32),			typeof(UInt32),	0,					                                  ComUnitType.NONE,			445,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_SETUP
		AddComObject( ComObjectType.RESOLVER_SETUP_X10,									    typeof(UInt32),			typeof(UInt32),	0,					                                  ComUnitType.NONE,			446,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_SETUP_X10
		// The resolver resolution comes as a base entry and an X10 entry (448/449), as the setup
		// does (445/446). Each base and X10 pair sits at consecutive indices with identical types
		// and category.
		AddComObject( ComObjectType.RESOLVER_RESOLUTION,									typeof(UInt32),			typeof(UInt32),	0,						                                ComUnitType.NONE,			448,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_RESOLUTION
		AddComObject( ComObjectType.RESOLVER_RESOLUTION_X10,							typeof(UInt32),			typeof(UInt32),	0,						                                ComUnitType.NONE,			449,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_RESOLUTION_X10
		// RESOLVER_ABSOLUTE_POSITION at 465 is registered before the ratio pairs at 456 to 461, so
		// index order is not kept here. It is read-only with a UInt32 device type and the POS
		// unit.
		AddComObject( ComObjectType.RESOLVER_ABSOLUTE_POSITION,							typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,                   ComUnitType.POS,		465,  0,		  0,		     XMLCategory.NOCATEGORY); // RESOLVER_ABSOLUTE_POSITION
		// The three resolver ratios X2A (456/457), X2B (458/459) and X10 (460/461) each pair an
		// Int32 numerator with a UInt32 denominator. The numerator can therefore hold a negative
		// value while the denominator cannot.
		AddComObject( ComObjectType.RESOLVER_NUMERATOR_X2A,              typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			456,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_NUMERATOR_X2A
		AddComObject( ComObjectType.RESOLVER_DENOMINATOR_X2A,            typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,		  457,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_DENOMINATOR_X2A
		AddComObject( ComObjectType.RESOLVER_NUMERATOR_X2B,              typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			458,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_NUMERATOR_X2B
		AddComObject( ComObjectType.RESOLVER_DENOMINATOR_X2B,            typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,		  459,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_DENOMINATOR_X2B
		AddComObject( ComObjectType.RESOLVER_NUMERATOR_X10,              typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			460,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_NUMERATOR_X10
		AddComObject( ComObjectType.RESOLVER_DENOMINATOR_X10,            typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,		  461,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_DENOMINATOR_X10
		// GEBERWINKELACTUAL at 472 is a read-only ROTORANGLE value with the same types as
		// HALL_OFFSET and RESOLVEROFFSET.
		AddComObject( ComObjectType.GEBERWINKELACTUAL,						typeof(Int32),		  typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.ROTORANGLE,	472,  0,      0,         XMLCategory.NOCATEGORY); // GEBERWINKELACTUAL
		// OFFSETMOTORPOS is an H and L pair at 478/479 in NOCATEGORY, unlike OFFSETREFPOS, whose
		// pair is filed in REFERENCE.
		AddComObject( ComObjectType.OFFSETMOTORPOSH,											typeof(Int32),			typeof(Double),	0,			                                          ComUnitType.POSH,			478,  0,		  0,		     XMLCategory.NOCATEGORY); // OFFSETMOTORPOSH
		AddComObject( ComObjectType.OFFSETMOTORPOSL,											typeof(UInt32),		  typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,                    ComUnitType.POSL,			479,  0,		  0,		     XMLCategory.NOCATEGORY); // OFFSETMOTORPOSL
		// MOTIDWSTATUS at 489 is the second read-only MOTID status; MOTIDISTATUS sits far earlier
		// at 81. Both are Int32 with unit NONE.
		AddComObject( ComObjectType.MOTIDWSTATUS,													typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			489,  0,		  0,		     XMLCategory.NOCATEGORY); // MOTIDWSTATUS
		// ENCODER_SENDCOMMAND is WRITEONLY and NOTSAVEDTOIMS but sets neither NOREAD nor NOWRITE,
		// unlike the write-only control words at 16 to 18.
		AddComObject( ComObjectType.ENCODER_SENDCOMMAND,							  typeof(UInt32),			typeof(UInt32),	ComStatusFlags.WRITEONLY | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,	490,  0,		  0,		     XMLCategory.NOCATEGORY); // ENCODER_SENDCOMMAND
		AddComObject( ComObjectType.RESOLVER_ENCODERSTATUS,				  		typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	491,  0,	0,	XMLCategory.NOCATEGORY); // RESOLVER_ENCODERSTATUS
		// The save mask (492) and load mask (493) are unsigned with flags 0 and NOCATEGORY. The
		// existing trailing comments name them SAVE_MOTOR_PARAMETERS and LOAD_MOTOR_PARAMTERS.
		AddComObject( ComObjectType.MOTOR_PARAMETER_SAVE_MASK,				  typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			492,  0,		  0,		     XMLCategory.NOCATEGORY); // SAVE_MOTOR_PARAMETERS
		AddComObject( ComObjectType.MOTOR_PARAMETER_LOAD_MASK,				  typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			493,  0,		  0,		     XMLCategory.NOCATEGORY); // LOAD_MOTOR_PARAMTERS
		// RESOLVER_MODUS_EMU (496) and RESOLVER_RESOLUTION_EMU (500) are unsigned integers.
		// RESOLVER_OFFSET_EMU at 501 is a signed ROTORANGLE value. All three are in
		// DEVICEPARAMETERS.
		AddComObject( ComObjectType.RESOLVER_MODUS_EMU,									  typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			496,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_MODUS_EMU
		AddComObject( ComObjectType.RESOLVER_RESOLUTION_EMU,						typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			500,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_RESOLUTION_EMU
		AddComObject( ComObjectType.RESOLVER_OFFSET_EMU,									typeof(Int32),	    typeof(Double),	0,                                                  ComUnitType.ROTORANGLE,		501,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // RESOLVER_OFFSET_EMU
		// MOTOR_INFO_1 to MOTOR_INFO_4 occupy 538 to 541 as four unsigned entries with flags 0 and
		// NOCATEGORY.
		AddComObject( ComObjectType.MOTOR_INFO_1,													typeof(UInt32),		  typeof(UInt32),	0,				                                      ComUnitType.NONE,			538,  0,		  0,		     XMLCategory.NOCATEGORY); // MOTOR_INFO_1
		AddComObject( ComObjectType.MOTOR_INFO_2,													typeof(UInt32),		  typeof(UInt32),	0,				                                      ComUnitType.NONE,			539,  0,		  0,		     XMLCategory.NOCATEGORY); // MOTOR_INFO_2
		AddComObject( ComObjectType.MOTOR_INFO_3,													typeof(UInt32),		  typeof(UInt32),	0,				                                      ComUnitType.NONE,			540,  0,		  0,		     XMLCategory.NOCATEGORY); // MOTOR_INFO_3
		AddComObject( ComObjectType.MOTOR_INFO_4,													typeof(UInt32),		  typeof(UInt32),	0,					                                    ComUnitType.NONE,			541,  0,		  0,		     XMLCategory.NOCATEGORY); // MOTOR_INFO_4
		// CONTROLLERLOCKSTATUS combines READONLY, VOLATILE and NOTSAVEDTOIMS. This same mask
		// appears on the live error words, the operating-hours counter and the temperatures.
		AddComObject( ComObjectType.CONTROLLERLOCKSTATUS,									typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			546,  0,		  0,		     XMLCategory.NOCATEGORY); // CONTROLLERLOCKSTATUS
		// CONFIGWORD224 (548) and CONFIGWORD225 (549) are unsigned words saved in
		// DEVICEPARAMETERS. The numbers in their names are not their indices.
		AddComObject( ComObjectType.CONFIGWORD224,												typeof(UInt32),		  typeof(UInt32),	0,				                                      ComUnitType.NONE,			548,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // CONFIGWORD224
		AddComObject( ComObjectType.CONFIGWORD225,												typeof(UInt32),		  typeof(UInt32),	0,				                                      ComUnitType.NONE,			549,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // CONFIGWORD225
		// BETRIEBSART at 564 carries CONTROLLERALLOWED alone: it is neither read-only nor excluded
		// by NOTSAVEDTOIMS, and it is filed under NOCATEGORY.
		AddComObject( ComObjectType.BETRIEBSART,													typeof(UInt32),			typeof(UInt32),	ComStatusFlags.CONTROLLERALLOWED,	                 ComUnitType.NONE,			564,  0,		  0,		     XMLCategory.NOCATEGORY); // BETRIEBSART
		// The three brake times at 570 to 572 are unsigned TIME values in DEVICEPARAMETERS. The
		// existing trailing comments call them OPEN, LOCK and AUTO.
		AddComObject( ComObjectType.BREAKUNLOCKTIME,											typeof(UInt32),	    typeof(Double),	0,				                                      ComUnitType.TIME,			570,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // OPEN_BRAKE_TIME
		AddComObject( ComObjectType.BREAKLOCKTIME,									typeof(UInt32),	    typeof(Double),	0,				                                      ComUnitType.TIME,			571,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // LOCK_BRAKE_TIME
		AddComObject( ComObjectType.BREAKAUTOTIME,									typeof(UInt32),	    typeof(Double),	0,				                                      ComUnitType.TIME,			572,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // AUTO_BRAKE_TIME
		// REFERENZMETHODE at 574 is a signed integer in the REFERENCE category, grouped with the
		// OFFSETREFPOS and REFSUCHBEREICH pairs.
		AddComObject( ComObjectType.REFERENZMETHODE,											typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			574,  0,		  0,		     XMLCategory.REFERENCE); // REFERENZMETHODE
		// CLEARERRORS (594) and CLEARWARNINGS (595) are write-only and allow both OBSERVERALLOWED
		// and CONTROLLERALLOWED. OBSERVERALLOWED appears on just four entries: these two and the
		// pointers ERRORINDEX and ERRORS_SUB_ERROR_INDEX.
		AddComObject( ComObjectType.CLEARERRORS,													typeof(Int32),			typeof(Int32),	ComStatusFlags.WRITEONLY |	ComStatusFlags.OBSERVERALLOWED | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,	594,	0,	0,	XMLCategory.NOCATEGORY);   // CLEARERRORS
		AddComObject( ComObjectType.CLEARWARNINGS,												typeof(Int32),			typeof(Int32),	ComStatusFlags.WRITEONLY |	ComStatusFlags.OBSERVERALLOWED | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,	595,	0,	0,	XMLCategory.NOCATEGORY);   // CLEARWARNINGS
		// The main error words 604 to 606 are three read-only, volatile Int32 entries whose names
		// cover 1 to 32, 33 to 64 and 65 to 96. That is 3 × 32 = 96 in total.
		AddComObject( ComObjectType.ERRORS_MAIN_1_32,											typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	604,	0,	0,	XMLCategory.NOCATEGORY);   // ERRORS_MAIN_1_32
		AddComObject( ComObjectType.ERRORS_MAIN_33_64,											typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	605,	0,	0,	XMLCategory.NOCATEGORY);   // ERRORS_MAIN_33_64
		AddComObject( ComObjectType.ERRORS_MAIN_65_96,											typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	606,	0,	0,	XMLCategory.NOCATEGORY);   // ERRORS_MAIN_65_96
		// ERRORACTIONINDEX at 616 is a pointer filed under ERRORMANAGEMENT, unlike most pointers,
		// which use NOCATEGORY. ERRORACTION at 617 names it and carries only ISARRAY, so that
		// array is writable.
		AddComObject( ComObjectType.ERRORACTIONINDEX,											 typeof(UInt32),		typeof(UInt32),	ComStatusFlags.POINTER |	ComStatusFlags.NOTSAVEDTOIMS,										ComUnitType.NONE,	616,	0,	0,	XMLCategory.ERRORMANAGEMENT);   // ERRORACTIONINDEX
		AddComObject( ComObjectType.ERRORACTION,											typeof(Int32),			typeof(Int32),	ComStatusFlags.ISARRAY,		                                ComUnitType.NONE,	617,	0,	0,	XMLCategory.ERRORMANAGEMENT, ComObjectType.ERRORACTIONINDEX);	   // ERRORACTION
		// ERRORMINACTIONINDEX at 618 is the pointer for ERRORMINACTION at 619. Unlike ERRORACTION,
		// that array is READONLY and NOTSAVEDTOIMS, though it shares the ERRORMANAGEMENT category.
		AddComObject( ComObjectType.ERRORMINACTIONINDEX,									typeof(UInt32),		typeof(UInt32),	ComStatusFlags.POINTER |	ComStatusFlags.NOTSAVEDTOIMS,										ComUnitType.NONE,	618,	0,	0,	XMLCategory.ERRORMANAGEMENT);   // ERRORMINACTIONINDEX
		AddComObject( ComObjectType.ERRORMINACTION,											typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY |	ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS,		   ComUnitType.NONE,	619,	0,	0,	XMLCategory.ERRORMANAGEMENT, ComObjectType.ERRORMINACTIONINDEX);	   // ERRORMINACTION
		// ERRORINDEX at 624 is the pointer shared by four read-only arrays: ERRORBUFFER_NR (625),
		// _INFO (626), _TIME (627) and _INFO2 (630).
		AddComObject( ComObjectType.ERRORINDEX,													typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.POINTER |	ComStatusFlags.OBSERVERALLOWED | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,
																																																																ComUnitType.NONE,	624,	0,	0,	XMLCategory.NOCATEGORY);		 // ERRORINDEX
		// The error buffer arrays are unsigned, READONLY, ISARRAY and NOTSAVEDTOIMS. Each one
		// names ERRORINDEX as its pointer.
		AddComObject( ComObjectType.ERRORBUFFER_NR,											typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.READONLY |	ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS,   ComUnitType.NONE,			625,	0,	0,	XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);				 // ERRORBUFFER_NR
		AddComObject( ComObjectType.ERRORBUFFER_INFO,										typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.READONLY |	ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS,   ComUnitType.NONE,			626,	0,	0,	XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);				 // ERRORBUFFER_INFO
		AddComObject( ComObjectType.ERRORBUFFER_TIME,										typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	627,	0,	0,	XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);				 // ERRORBUFFER_TIME
		// ERRORBUFFER_INFO2 at 630 is registered before ERRORS_SUB_ERROR_INDEX at 628, so the
		// registration sequence does not follow the numeric order of the error indices.
		AddComObject( ComObjectType.ERRORBUFFER_INFO2,									typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.READONLY |	ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS,   ComUnitType.NONE,			630,	0,	0,	XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);				 // ERRORBUFFER_INFO2
		// ERRORS_SUB_ERROR_INDEX at 628 is a pointer with the same flags as ERRORINDEX, including
		// OBSERVERALLOWED. It serves a single array, ERRORS_SUB_ERROR_0_9 at 629.
		AddComObject( ComObjectType.ERRORS_SUB_ERROR_INDEX,							typeof(UInt32),		  typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.OBSERVERALLOWED | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,
																																																																ComUnitType.NONE,	628,	0,	0,	XMLCategory.NOCATEGORY);		 // ERRORS_SUB_ERROR_INDEX
		// ERRORS_SUB_ERROR_0_9 is the only array entry that also carries VOLATILE, alongside
		// READONLY, ISARRAY and NOTSAVEDTOIMS.
		AddComObject( ComObjectType.ERRORS_SUB_ERROR_0_9,										typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY |	ComStatusFlags.VOLATILE | ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,	629,	0,	0,	XMLCategory.NOCATEGORY, ComObjectType.ERRORS_SUB_ERROR_INDEX);	// ERRORS_SUB_ERROR_0_9
		// BETRIEBSDAUER at 704 is an unsigned counter with READONLY, VOLATILE and NOTSAVEDTOIMS.
		AddComObject( ComObjectType.BETRIEBSDAUER,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	704,	0,	0,	XMLCategory.NOCATEGORY);   // BETRIEBSDAUER
		// SETDEFAULT at 706 sets NOREAD and NOWRITE without WRITEONLY. In that it differs from the
		// control words at 16 to 18, which combine all three.
		AddComObject( ComObjectType.SETDEFAULT,													typeof(Int32),			typeof(Int32),	ComStatusFlags.NOREAD | ComStatusFlags.NOWRITE | ComStatusFlags.NOTSAVEDTOIMS,		     	ComUnitType.NONE,	706,	0,	0,	XMLCategory.NOCATEGORY);		 // SETDEFAULT
		// AUTOPARAM at 712 carries only NOREAD with NOTSAVEDTOIMS. Neither NOWRITE nor WRITEONLY
		// is set.
		AddComObject( ComObjectType.AUTOPARAM,													typeof(Int32),			typeof(Int32),	ComStatusFlags.NOREAD | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	712,	0,	0,  XMLCategory.NOCATEGORY);	 // AUTOPARAM
		// TORQUECONSTANT uses the READ flag, which is separate from READONLY. READ also appears on
		// MOTIONTYPE, the VARINDEX, NUMERATOR and DIVISOR entries, and FSMSERIALNR. Its unit,
		// TORQUECONSTANT, is used by this entry alone.
		AddComObject( ComObjectType.TORQUECONSTANT,											typeof(Int32),			typeof(Double),	ComStatusFlags.READ,					                        ComUnitType.TORQUECONSTANT, 716,0,  0,	XMLCategory.DEVICEPARAMETERS);	  // TORQUECONSTANT
		// INBETRIEBNAHMESTATUS at 720 is a writable unsigned entry in APPLICATIONPARAMETERS.
		// INBETRIEBNAHMESTATUSITEM at 1289 has the same shape.
		AddComObject( ComObjectType.INBETRIEBNAHMESTATUS,							typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			720,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// INBETRIEBNAHMESTATUS
		// SERIALNUMBER (728) and CONTROLLERTYPE (729) are read-only and NOTSAVEDTOIMS but still
		// sit in APPLICATIONPARAMETERS, not NOCATEGORY.
		AddComObject( ComObjectType.SERIALNUMBER,											  typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			728,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// SERIALNUMBER
		AddComObject( ComObjectType.CONTROLLERTYPE,												typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			729,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// CONTROLLERTYPE
		// The firmware version, revision and subrevision occupy 732 to 734 as three read-only
		// unsigned entries.
		AddComObject( ComObjectType.FWVERSION,										      typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			732,	0,	0,		     XMLCategory.NOCATEGORY);		// FWVERSION
		AddComObject( ComObjectType.FWREVISION,											    typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			733,	0,	0,		     XMLCategory.NOCATEGORY);		// FWREVISION
		AddComObject( ComObjectType.FWSUBREVISION,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			734,	0,	0,		     XMLCategory.NOCATEGORY);		// FWSUBREVISION
		// Each technology module has a type entry followed by HI, MID and LO serial parts: module
		// 1 at 747 with 748 to 750, and module 2 at 759 with 760 to 762, so the two blocks are 12
		// indices apart. The FSM serial at 1892 to 1894 uses the same three-part split.
		AddComObject( ComObjectType.TYPTECHMODUL1,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	747,	0,	0,		     XMLCategory.NOCATEGORY);		// TYPTECHMODUL1
		AddComObject( ComObjectType.TM1SERIALNRHI,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	748,	0,	0,		     XMLCategory.NOCATEGORY);		// SERIALNUMBERHI
		AddComObject( ComObjectType.TM1SERIALNRMID,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	749,	0,	0,			   XMLCategory.NOCATEGORY);		// SERIALNUMBERMID
		AddComObject( ComObjectType.TM1SERIALNRLO,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	750,	0,	0,			   XMLCategory.NOCATEGORY);		// SERIALNUMBERLO
		AddComObject( ComObjectType.TYPTECHMODUL2,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	759,	0,	0,		     XMLCategory.NOCATEGORY);		// TYPTECHMODUL2
		AddComObject( ComObjectType.TM2SERIALNRHI,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	760,	0,	0,		     XMLCategory.NOCATEGORY);		// SERIALNUMBERHI
		AddComObject( ComObjectType.TM2SERIALNRMID,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	761,	0,	0,		     XMLCategory.NOCATEGORY);		// SERIALNUMBERMID
		AddComObject( ComObjectType.TM2SERIALNRLO,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	762,	0,	0,		     XMLCategory.NOCATEGORY);		// SERIALNUMBERLO
		// CUSTOMERID at 783 is a signed integer placed in MOTORIDENT, the category otherwise used
		// by the IDENT parameters at 2020 and above.
		AddComObject( ComObjectType.CUSTOMERID,													typeof(Int32),    	typeof(Int32),	0,		ComUnitType.NONE,	         783,  0,		  0,		     XMLCategory.MOTORIDENT); // CUSTOMERID
		// REGLERFREIGABESELECTOR at 788 is an unsigned entry in DEVICEPARAMETERS with flags 0,
		// unlike REGLERFREIGABE at 16, which is write-only with NOREAD and NOWRITE.
		AddComObject( ComObjectType.REGLERFREIGABESELECTOR,							typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			788,  0,		  0,		     XMLCategory.DEVICEPARAMETERS); // REGLERFREIGABESELECTOR

		// Init/Config Parameters
		AddComObject( ComObjectType.UDPTIMEOUT,											      typeof(UInt32),			typeof(Double),	0,																				          ComUnitType.TIME,			809,	0,	      0,		     XMLCategory.COMMPARAMETERS); // UDPTIMEOUT
		// UDPIPADDRESS has an Int32 device type, a String display type and the IPADDRESS unit. Its
		// default is a negative Int32 literal, the only non-zero default among the IPADDRESS
		// entries. The subnet, gateway and Profinet addresses all default to 0.
		AddComObject( ComObjectType.UDPIPADDRESS,																typeof(Int32),			typeof(String),	0,													                                ComUnitType.IPADDRESS,	810,	0,-1062731694,XMLCategory.COMMPARAMETERS); // UDPIPADDRESS
		// UDPPORT defaults to 8802 and is a plain Int32 in COMMPARAMETERS, next to the UDP timeout
		// and addresses at 809 to 813.
		AddComObject( ComObjectType.UDPPORT,															typeof(Int32),			typeof(Int32),	0,																	                          ComUnitType.NONE,			811,	0,	8802,	 XMLCategory.COMMPARAMETERS); // UDPPORT
		// UDPSUBNETMASK (812) and UDPGATEWAY (813) follow the address's Int32 to String form with
		// default 0.
		AddComObject( ComObjectType.UDPSUBNETMASK,																typeof(Int32),			typeof(String),	0,													    					                ComUnitType.IPADDRESS,	812,	0,				0,		     XMLCategory.COMMPARAMETERS); // UDPSUBNETMASK
		AddComObject( ComObjectType.UDPGATEWAY,																typeof(Int32),			typeof(String),	0,													    					                ComUnitType.IPADDRESS,	813,	0,				0,		     XMLCategory.COMMPARAMETERS); // UDPGATEWAY
		// MOTIONTYPE at 822 carries the READ flag and sits in APPLICATIONPARAMETERS, directly
		// before the three conversion groups for position, speed and acceleration.
		AddComObject( ComObjectType.MOTIONTYPE,											      typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READ,					                      ComUnitType.NONE,			822,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS); // MOTIONTYPE
		// Position, speed and acceleration each get four entries: VARINDEX, CONVINDEX, NUMERATOR
		// and DIVISOR, at 824 to 827, 829 to 832 and 834 to 837. VARINDEX and CONVINDEX are
		// flagged DATASIZEBYTE and default to 1. VARINDEX is UInt32 with READ, and CONVINDEX is
		// Int32 without it.
		AddComObject( ComObjectType.POSVARINDEX,														typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READ | ComStatusFlags.DATASIZEBYTE,	ComUnitType.NONE,	824,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // POSVARINDEX
		AddComObject( ComObjectType.POSCONVINDEX,														typeof(Int32),			typeof(Int32),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			825,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // POSCONVINDEX
		// POSNUMERATOR defaults to 1 and POSDIVISOR to 100, so the untouched position ratio is
		// 1/100 = 0.01. The numerator is signed and the divisor is unsigned.
		AddComObject( ComObjectType.POSNUMERATOR,														typeof(Int32),			typeof(Int32),	ComStatusFlags.READ,	                     	ComUnitType.NONE,			826,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // POSNUMERATOR
		// POSDIVISOR is the divisor of the position ratio, with a default of 100. The speed and
		// acceleration divisors also default to 100.
		AddComObject( ComObjectType.POSDIVISOR,										      typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READ,	                     	  ComUnitType.NONE,			827,	0,	100,		   XMLCategory.APPLICATIONPARAMETERS); // POSDIVISOR
		AddComObject( ComObjectType.SPEEDVARINDEX,								  typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READ | ComStatusFlags.DATASIZEBYTE,	ComUnitType.NONE,	829,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // SPEEDVARINDEX
		AddComObject( ComObjectType.SPEEDCONVINDEX,											typeof(Int32),			typeof(Int32),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			830,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // SPEEDCONVINDEX
		// SPEEDNUMERATOR defaults to 60 and SPEEDDIVISOR to 100, so the untouched speed ratio is
		// 60/100 = 0.6. The position and acceleration ratios both start at 1/100.
		AddComObject( ComObjectType.SPEEDNUMERATOR,											typeof(Int32),			typeof(Int32),	ComStatusFlags.READ,	                     	ComUnitType.NONE, 		831,	0,	60,		     XMLCategory.APPLICATIONPARAMETERS); // SPEEDNUMERATOR
		AddComObject( ComObjectType.SPEEDDIVISOR,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READ, 	                      	ComUnitType.NONE,			832,	0,	100,		   XMLCategory.APPLICATIONPARAMETERS); // SPEEDDIVISOR
		AddComObject( ComObjectType.ACCELVARINDEX,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READ | ComStatusFlags.DATASIZEBYTE,	ComUnitType.NONE,	834,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // ACCELVARINDEX
		// ACCELCONVINDEX matches POSCONVINDEX and SPEEDCONVINDEX: Int32, DATASIZEBYTE, default 1
		// and no READ flag.
		AddComObject( ComObjectType.ACCELCONVINDEX,												typeof(Int32),			typeof(Int32),	ComStatusFlags.DATASIZEBYTE,	                ComUnitType.NONE,			  835,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // ACCELCONVINDEX
		AddComObject( ComObjectType.ACCELNUMERATOR,												typeof(Int32),			typeof(Int32),	ComStatusFlags.READ,	                      	ComUnitType.NONE,		  836,	0,	1,		     XMLCategory.APPLICATIONPARAMETERS); // ACCELNUMERATOR
		AddComObject( ComObjectType.ACCELDIVISOR,											typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READ,	                      	ComUnitType.NONE,			  837,	0,	100,		   XMLCategory.APPLICATIONPARAMETERS); // ACCELDIVISOR
		// The CANopen settings at 853 to 858 are unsigned entries in DEVICEPARAMETERS.
		// CANOPENNODEID at 857 is the read-only one and is filed under NOCATEGORY.
		AddComObject( ComObjectType.CANOPENCOMM,												typeof(UInt32),			typeof(UInt32),	0,											              	  ComUnitType.NONE,			853,	0,	0,			   XMLCategory.DEVICEPARAMETERS); // CANOPENCOMM
		AddComObject( ComObjectType.CANOPENBAUDRATE,											typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			854,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // CANOPENBAUDRATE
		AddComObject( ComObjectType.CANOPENNODEBASE,											typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			855,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // CANOPENNODEBASE
		AddComObject( ComObjectType.CANOPENNODEID,												typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,								ComUnitType.NONE,	857,	0,	0,	XMLCategory.NOCATEGORY);   // CANOPENNODEID
		AddComObject( ComObjectType.CANOPENOPTIONS,												typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			858,	0,	0,XMLCategory.DEVICEPARAMETERS); // CANOPENOPTIONS
		AddComObject( ComObjectType.PROFICOMM,															typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			885,	0,	65536,		     XMLCategory.DEVICEPARAMETERS); // PROFICOMM
		// PROFIBAUDRATE at 886 is READONLY and NOTSAVEDTOIMS yet filed in DEVICEPARAMETERS.
		// PROFIADDRESS at 889 has the same flags but uses NOCATEGORY.
		AddComObject( ComObjectType.PROFIBAUDRATE,										      typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,    ComUnitType.NONE,			886,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // PROFIBAUDRATE
		AddComObject( ComObjectType.PROFIADDRESSBASE,										typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			887,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // PROFIADDRESSBASE
		AddComObject( ComObjectType.PROFIADDRESS,									  				typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	889,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFIADDRESS

		// Profinet
		AddComObject( ComObjectType.PROFINETRECEIVETELEGRAMPOINTER,			typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	896,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETRECEIVETELEGRAMPOINTER
		// The Profinet telegram pointers at 896/897 are POINTER entries that no array names. The
		// PNU pointers at 904 and 906 each serve a length array at 905 and 907.
		AddComObject( ComObjectType.PROFINETSENDTELEGRAMPOINTER,			typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	897,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETSENDTELEGRAMPOINTER
		AddComObject( ComObjectType.PROFINETRECEIVEPNUPOINTER,				typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	904,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETRECEIVEPNUPOINTER
		// PROFINETRECEIVEPNULENGTH is a read-only array that names PROFINETRECEIVEPNUPOINTER, the
		// entry at the index just below it.
		AddComObject( ComObjectType.PROFINETRECEIVEPNULENGTH,				typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	905,	0,	0,		     XMLCategory.NOCATEGORY, ComObjectType.PROFINETRECEIVEPNUPOINTER);   // PROFINETRECEIVEPNULENGTH
		AddComObject( ComObjectType.PROFINETSENDPNUPOINTER,					typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	906,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETSENDPNUPOINTER
		// PROFINETSENDPNULENGTH mirrors the receive side: a read-only array at 907 that names the
		// send PNU pointer at 906.
		AddComObject( ComObjectType.PROFINETSENDPNULENGTH,					typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	907,	0,	0,		     XMLCategory.NOCATEGORY, ComObjectType.PROFINETSENDPNUPOINTER);   // PROFINETSENDPNULENGTH
		AddComObject( ComObjectType.PROFINETNAMEPOINTER,					typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	936,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETNAMEPOINTER
		AddComObject( ComObjectType.PROFINETNAMEDATA,						typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			937,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETNAMEDATA
		// PROFINETPROTOCOLL (938) is registered before PROFINETPROFIENERGY (924), so the Profinet
		// block is not in index order. Both are Int32 in DEVICEPARAMETERS.
		AddComObject( ComObjectType.PROFINETPROTOCOLL,						typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			938,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // PROFINETPROTOCOLL
		AddComObject( ComObjectType.PROFINETPROFIENERGY,					typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			924,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // PROFINETPROFIENERGY
		// The Profinet IP address, subnet mask and gateway at 932 to 934 use the UDP form: Int32
		// shown as String with the IPADDRESS unit. Their default is 0 and their category is
		// DEVICEPARAMETERS, not COMMPARAMETERS.
		AddComObject( ComObjectType.PROFINETIPADDRESS,						typeof(Int32),			typeof(String),	0,				                                      ComUnitType.IPADDRESS,	932,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // PROFINETIPADDRESS
		AddComObject( ComObjectType.PROFINETSUBNETMASK,						typeof(Int32),			typeof(String),	0,				                                      ComUnitType.IPADDRESS,	933,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // PROFINETSUBNETMASK
		AddComObject( ComObjectType.PROFINETGATEWAY,						typeof(Int32),			typeof(String),	0,				                                      ComUnitType.IPADDRESS,	934,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // PROFINETGATEWAY
		// The Profinet MAC addresses come as H and L pairs at 926 to 931 for the bus, port 1 and
		// port 2. Unlike the position pairs, both halves are Int32 with unit NONE, and both are
		// read-only.
		AddComObject( ComObjectType.PROFINETMACBUSH,						typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	926,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETMACBUSH
		AddComObject( ComObjectType.PROFINETMACBUSL,						typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	927,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETMACBUSL
		AddComObject( ComObjectType.PROFINETMACPORT1H,						typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	928,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETMACPORT1H
		AddComObject( ComObjectType.PROFINETMACPORT1L,						typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	929,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETMACPORT1L
		AddComObject( ComObjectType.PROFINETMACPORT2H,						typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	930,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETMACPORT2H
		AddComObject( ComObjectType.PROFINETMACPORT2L,						typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	931,	0,	0,		     XMLCategory.NOCATEGORY);   // PROFINETMACPORT2L

		// Sercos
		AddComObject( ComObjectType.SERCOSCOMM,											  			typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			917,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // SERCOSCOMM
		// The Sercos settings at 917 to 923 are Int32 entries in DEVICEPARAMETERS. SERCOSADDRESS
		// at 922 is the read-only exception and is filed under NOCATEGORY.
		AddComObject( ComObjectType.SERCOSBAUDRATE,											typeof(Int32),			typeof(Int32),	0,																			              ComUnitType.NONE,			918,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // SERCOSBAUDRATE
		AddComObject( ComObjectType.SERCOSADDRESSBASE,									typeof(Int32),			typeof(Int32),	0,																			              ComUnitType.NONE,			919,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // SERCOSADDRESSBASE
		AddComObject( ComObjectType.SERCOSLIGHTPOWER,									  typeof(Int32),			typeof(Int32),	0,                      					                  ComUnitType.NONE,			920,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // SERCOSLIGHTPOWER
		AddComObject( ComObjectType.SERCOSADDRESS,									  			typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	922,	0,	0,		     XMLCategory.NOCATEGORY);   // SERCOSADDRESS
		AddComObject( ComObjectType.SERCOSOPTIONS,									  			typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			923,	0,	0,		     XMLCategory.DEVICEPARAMETERS); // SERCOSOPTIONS
		// IOHCONTROLBITS (944) and IOHCONTROLBITS2 (946) are unsigned words in DEVICEPARAMETERS.
		// Only the second carries CONTROLLERALLOWED.
		AddComObject( ComObjectType.IOHCONTROLBITS,              						typeof(UInt32),		  typeof(UInt32),	0,									                              ComUnitType.NONE,			944,       0,  0,         XMLCategory.DEVICEPARAMETERS); // IOHCONTROLBITS
		AddComObject( ComObjectType.IOHCONTROLBITS2,                         typeof(UInt32),     typeof(UInt32), ComStatusFlags.CONTROLLERALLOWED,         ComUnitType.NONE,     946,      0,  0,         XMLCategory.DEVICEPARAMETERS); // IOHCONTROLBITS2
		// The analog input readings at 960 to 962 and the DC-link voltage at 963 are read-only
		// VOLT values shown as Double.
		AddComObject( ComObjectType.AIN0ACTUALVALUE,											typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,			960,	0,	0,		     XMLCategory.NOCATEGORY);		// AIN0ACTUALVALUE
		AddComObject( ComObjectType.AIN1ACTUALVALUE,											typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,			961,	0,	0,		     XMLCategory.NOCATEGORY);		// AIN1ACTUALVALUE
		AddComObject( ComObjectType.AIN2ACTUALVALUE,											typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,			962,	0,	0,		     XMLCategory.NOCATEGORY);		// AIN2ACTUALVALUE
		AddComObject( ComObjectType.VOLTZWISCHENKREIS,										typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,			963,	0,	0,		     XMLCategory.NOCATEGORY);		// VOLTZWISCHENKREIS
		// The analog input offsets at 1032 to 1034 are writable VOLT values in IOCONFIGURATION,
		// ordered like the readings at 960 to 962.
		AddComObject( ComObjectType.OFFSETAIN0,															typeof(Int32),			typeof(Double),	0,										                                    ComUnitType.VOLT,			1032,	0,	0,		     XMLCategory.IOCONFIGURATION);			// OFFSETAIN0
		AddComObject( ComObjectType.OFFSETAIN1,															typeof(Int32),			typeof(Double),	0,										                                    ComUnitType.VOLT,			1033,	0,	0,		     XMLCategory.IOCONFIGURATION);			// OFFSETAIN1
		AddComObject( ComObjectType.OFFSETAIN2,															typeof(Int32),			typeof(Double),	0,										                                    ComUnitType.VOLT,			1034,	0,	0,		     XMLCategory.IOCONFIGURATION);			// OFFSETAIN2
		// FILTERTIMEAIN0 (1056) and SAVEZEROAIN0 (1057) exist for analog input 0 only. There are
		// no such entries for inputs 1 and 2.
		AddComObject( ComObjectType.FILTERTIMEAIN0,				              typeof(UInt32),			typeof(Double),	0,													                                ComUnitType.TIME,			1056,	0,	0,		     XMLCategory.IOCONFIGURATION);			// FILTERTIMEAIN0
		AddComObject( ComObjectType.SAVEZEROAIN0,													typeof(Int32),			typeof(Double),	0,										                                    ComUnitType.VOLT,			1057,	0,	0,		     XMLCategory.IOCONFIGURATION);      // SAVEZEROAIN0
		// The simulated inputs at 1060 to 1062 carry CONTROLLERALLOWED without NOTSAVEDTOIMS and
		// sit in IOCONFIGURATION. There is a digital word plus analog inputs 0 and 1, but no
		// simulated input 2.
		AddComObject( ComObjectType.SIMULATEDDIN,													typeof(UInt32),			typeof(UInt32),	ComStatusFlags.CONTROLLERALLOWED,	                ComUnitType.NONE,			1060,	0,	0,		     XMLCategory.IOCONFIGURATION);      // SIMULATEDDIN
		AddComObject( ComObjectType.SIMULATEDAIN0,				  						typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED,	                ComUnitType.VOLT,			1061,	0,	0,		     XMLCategory.IOCONFIGURATION);      // SIMULATEDAIN0
		AddComObject( ComObjectType.SIMULATEDAIN1,				  						typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED,		                ComUnitType.VOLT,			1062,	0,	0,		     XMLCategory.IOCONFIGURATION);      // SIMULATEDAIN1
		// AOUTRANGE (1064) and AOUTRESOLUTION (1065) are read-only VOLT values, while the analog
		// output settings that follow are writable.
		AddComObject( ComObjectType.AOUTRANGE,										  			typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,			1064,	0,	0,		     XMLCategory.NOCATEGORY);		    // AOUTRANGE
		AddComObject( ComObjectType.AOUTRESOLUTION,									  		typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,			1065,	0,	0,		     XMLCategory.NOCATEGORY);		    // AOUTRESOLUTION
		// The analog output settings alternate between outputs 0 and 1 at consecutive indices:
		// function at 1066/1067, scale at 1068/1069, fixed voltage at 1070/1071 and KONR at
		// 1072/1073. Only the fixed voltages are shown as Double in VOLT.
		AddComObject( ComObjectType.FUNCTIONAOUT0,							  			typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1066,	0,	0,		     XMLCategory.IOCONFIGURATION);	// FUNCTIONAOUT0
		AddComObject( ComObjectType.FUNCTIONAOUT1,							  			typeof(UInt32),			typeof(UInt32),	0,			                                        ComUnitType.NONE,			1067,	0,	0,		     XMLCategory.IOCONFIGURATION);	// FUNCTIONAOUT1
		AddComObject( ComObjectType.SCALEAOUT0,									  			typeof(Int32),			typeof(Int32),	0,			                                        ComUnitType.NONE,			1068,	0,	0,		     XMLCategory.IOCONFIGURATION);  // SCALEAOUT0
		AddComObject( ComObjectType.SCALEAOUT1,										  		typeof(Int32),			typeof(Int32),	0,			                                        ComUnitType.NONE,			1069,	0,	0,		     XMLCategory.IOCONFIGURATION);  // SCALEAOUT1
		AddComObject( ComObjectType.FIXEDVOLTAGEAOUT0,						  		typeof(Int32),			typeof(Double),	0,										                                    ComUnitType.VOLT,			1070,	0,	0,		     XMLCategory.IOCONFIGURATION);  // FIXEDVOLTAGEAOUT0
		AddComObject( ComObjectType.FIXEDVOLTAGEAOUT1,										typeof(Int32),			typeof(Double),	0,										                                    ComUnitType.VOLT,			1071,	0,	0,		     XMLCategory.IOCONFIGURATION);  // FIXEDVOLTAGEAOUT1
		AddComObject( ComObjectType.AOUT0KONR,									  			typeof(Int32),			typeof(Int32),	0,											                                    ComUnitType.NONE,			1072,	0,	0,		     XMLCategory.IOCONFIGURATION);  // AOUT0KONR
		AddComObject( ComObjectType.AOUT1KONR,									  			typeof(Int32),			typeof(Int32),	0,											                                    ComUnitType.NONE,			1073,	0,	0,		     XMLCategory.IOCONFIGURATION);  // AOUT1KONR
		// The analog output actual values at 1074/1075 are READONLY and VOLATILE, unlike the
		// writable settings for the same outputs just above.
		AddComObject( ComObjectType.AOUT0ACTUALVALUE,							  		typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,	1074,	0,	0,		     XMLCategory.NOCATEGORY);		// AOUT0ACTUALVALUE
		AddComObject( ComObjectType.AOUT1ACTUALVALUE,							  		typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.VOLT,	1075,	0,	0,		     XMLCategory.NOCATEGORY);		// AOUT1ACTUALVALUE

		// Digital In/Outputs
		AddComObject( ComObjectType.DIGITALOUTPUTS,							  			typeof(UInt32),			typeof(UInt32),	ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			1080, 0,		  0,		     XMLCategory.NOCATEGORY);		    // DIGITALOUTPUTS
		// DIGITALOUTFUNCTIONS to DIGITALOUTFUNCTIONS5 occupy 1092 to 1096 with flags 0 and
		// NOCATEGORY, although the digital input assignments from 1108 onward are in
		// IOCONFIGURATION. DIGITALOUTPUTS above them is VOLATILE but, unlike DIGITALINPUTS, not
		// READONLY.
		AddComObject( ComObjectType.DIGITALOUTFUNCTIONS,									typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1092, 0,		  0,		     XMLCategory.NOCATEGORY);		    // DIGITALOUTFUNCTIONS
		AddComObject( ComObjectType.DIGITALOUTFUNCTIONS2,								typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1093, 0,		  0,		     XMLCategory.NOCATEGORY);		    // DIGITALOUTFUNCTIONS2
		AddComObject( ComObjectType.DIGITALOUTFUNCTIONS3,								typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1094, 0,		  0,		     XMLCategory.NOCATEGORY);		    // DIGITALOUTFUNCTIONS3
		AddComObject( ComObjectType.DIGITALOUTFUNCTIONS4,								typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1095, 0,		  0,		     XMLCategory.NOCATEGORY);		    // DIGITALOUTFUNCTIONS4
		AddComObject( ComObjectType.DIGITALOUTFUNCTIONS5,								typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1096, 0,		  0,		     XMLCategory.NOCATEGORY);		    // DIGITALOUTFUNCTIONS5
		// DIGITALINPUTS at 1100 is read-only and volatile, while DIGITALOUTPUTS at 1080 leaves out
		// READONLY.
		AddComObject( ComObjectType.DIGITALINPUTS,										typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,			1100, 0,		  0,		     XMLCategory.NOCATEGORY);		    // DIGITALINPUTS
		AddComObject( ComObjectType.IOPINSUSED,							  				typeof(Int32),			typeof(Int32),	0,												                                ComUnitType.NONE,			1108, 0,		  0,		     XMLCategory.IOCONFIGURATION); // IOPINSUSED
		// DIGINPOSSEL0 to DIGINPOSSEL7 fill 1110 to 1117, eight Int32 selectors in
		// IOCONFIGURATION.
		AddComObject( ComObjectType.DIGINPOSSEL0,							  				typeof(Int32),			typeof(Int32),	0,												                                ComUnitType.NONE,			1110, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL0
		AddComObject( ComObjectType.DIGINPOSSEL1,							  				typeof(Int32),			typeof(Int32),	0,										                                ComUnitType.NONE,			1111, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL1
		AddComObject( ComObjectType.DIGINPOSSEL2,							  				typeof(Int32),			typeof(Int32),	0,												                                ComUnitType.NONE,			1112, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL2
		AddComObject( ComObjectType.DIGINPOSSEL3,							  				typeof(Int32),			typeof(Int32),	0,			    				                              ComUnitType.NONE,			1113, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL3
		AddComObject( ComObjectType.DIGINPOSSEL4,							  				typeof(Int32),			typeof(Int32),	0,			    				                              ComUnitType.NONE,			1114, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL4
		AddComObject( ComObjectType.DIGINPOSSEL5,							  				typeof(Int32),			typeof(Int32),	0,			    				                              ComUnitType.NONE,			1115, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL5
		AddComObject( ComObjectType.DIGINPOSSEL6,							  				typeof(Int32),			typeof(Int32),	0,			    		                                ComUnitType.NONE,			1116, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL6
		AddComObject( ComObjectType.DIGINPOSSEL7,																typeof(Int32),			typeof(Int32),	0,												                                ComUnitType.NONE,			1117, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINPOSSEL7
		// The digital input assignments run from 1118 to 1136 as Int32 entries in IOCONFIGURATION,
		// with no entries at 1120 to 1124, so DIGINSTARTPOS (1119) is followed directly by
		// DIGINDIGITALHALT (1125).
		AddComObject( ComObjectType.DIGINSAMPLE,												typeof(Int32),			typeof(Int32),	0,					                                  ComUnitType.NONE,			1118, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINSAMPLE
		AddComObject( ComObjectType.DIGINSTARTPOS,							  			typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1119, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINSTARTPOS
		AddComObject( ComObjectType.DIGINDIGITALHALT,							  		typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1125, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINDIGITALHALT
		AddComObject( ComObjectType.DIGINTIPPZURUECK,										typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1126, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINTIPPZURUECK
		AddComObject( ComObjectType.DIGINTIPPVOR,							  			typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1127, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINTIPPVOR
		AddComObject( ComObjectType.DIGINREFSTART,															typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1128, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINREFSTART
		AddComObject( ComObjectType.DIGINHOME,								  			typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1129, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINHOME
		AddComObject( ComObjectType.DIGINNEXT1,								  			typeof(Int32),			typeof(Int32),	0,	 					                                    ComUnitType.NONE,			1130, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINNEXT1
		AddComObject( ComObjectType.DIGINNEXT2,								  			typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1131, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINNEXT2
		AddComObject( ComObjectType.DIGINSTART,								  			typeof(Int32),			typeof(Int32),	0,		                                                ComUnitType.NONE,			1132, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINSTART
		AddComObject( ComObjectType.DIGINSTOP,								  				typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1133, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINSTOP
		AddComObject( ComObjectType.DIGINSTARTSTOP,							  			typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1134, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINSTARTSTOP
		AddComObject( ComObjectType.DIGINREFSWITCH,							  			typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1135, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINREFSWITCH
		AddComObject( ComObjectType.DIGINEINRICHTEN,							  		typeof(Int32),			typeof(Int32),	0,											                                ComUnitType.NONE,			1136, 0,		  0,		     XMLCategory.IOCONFIGURATION); // DIGINEINRICHTEN
		// TEMPWARNSCHWELLE (1139) and TEMPSCHWELLE (1140) are signed TEMP values shown as Double
		// and saved in DEVICEPARAMETERS.
		AddComObject( ComObjectType.TEMPWARNSCHWELLE,						  		typeof(Int32),		  typeof(Double),	0,											                                ComUnitType.TEMP,			1139, 0,		  0,		     XMLCategory.DEVICEPARAMETERS); // TEMPWARNSCHWELLE
		AddComObject( ComObjectType.TEMPSCHWELLE,							  			typeof(Int32),			typeof(Double),	0,												                                ComUnitType.TEMP,			1140, 0,		  0,		     XMLCategory.DEVICEPARAMETERS); // TEMPSCHWELLE
		// The resistance values at 1143, 1144, 1146 and 1147 are unsigned RESISTANCE entries in
		// NOCATEGORY. There is no entry at 1145.
		AddComObject( ComObjectType.TEMPRES25,									  			typeof(UInt32),			typeof(Double),	0,											                                ComUnitType.RESISTANCE,	1143, 0,		  0,		     XMLCategory.NOCATEGORY);		    // TEMPRES25
		AddComObject( ComObjectType.TEMPRES100,							  						typeof(UInt32),			typeof(Double),	0,														                            ComUnitType.RESISTANCE,	1144, 0,		  0,		     XMLCategory.NOCATEGORY);		    // TEMPRES100
		AddComObject( ComObjectType.TEMPRESBREAK,							  				typeof(UInt32),			typeof(Double),	0,											                                ComUnitType.RESISTANCE,	1146, 0,		  0,		     XMLCategory.NOCATEGORY);		    // TEMPRESBREAK
		AddComObject( ComObjectType.TEMPRESSHORT,							  				typeof(UInt32),			typeof(Double),	0,											                                ComUnitType.RESISTANCE,	1147, 0,		  0,		     XMLCategory.NOCATEGORY);		    // TEMPRESSHORT
		// The motor, power stage and capacitor temperatures at 1148 to 1150 are read-only,
		// volatile TEMP values.
		AddComObject( ComObjectType.TEMPMOTOR,											  		typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.TEMP,		  1148, 0,		  0,		     XMLCategory.NOCATEGORY);		    // TEMPMOTOR
		AddComObject( ComObjectType.TEMPLEISTUNG,								  			typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.TEMP,		  1149, 0,		  0,		     XMLCategory.NOCATEGORY);		    // TEMPLEISTUNG
		AddComObject( ComObjectType.TEMPKONDENSATOR,										typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.TEMP,		  1150, 0,		  0,		     XMLCategory.NOCATEGORY);		    // TEMPKONDENSATOR
		// The TRIGFUNC entries at 1184 to 1186 are writable Int32 values in NOCATEGORY.
		// TRIGFUNCSTATUS at 1187 is the read-only member of the group.
		AddComObject( ComObjectType.TRIGFUNCPTR,												typeof(Int32),			typeof(Int32),	0,													    			                        ComUnitType.NONE,			1184, 0,		  0,		     XMLCategory.NOCATEGORY);	      // TRIGFUNCPTR
		AddComObject( ComObjectType.TRIGFUNCSRC,										typeof(Int32),			typeof(Int32),	0,													    			                        ComUnitType.NONE,			1185, 0,		  0,		     XMLCategory.NOCATEGORY);	      // TRIGFUNCSRC
		AddComObject( ComObjectType.TRIGFUNCMASK,										typeof(Int32),			typeof(Int32),	0,													    			                        ComUnitType.NONE,			1186, 0,		  0,		     XMLCategory.NOCATEGORY);	      // TRIGFUNCMASK
		AddComObject( ComObjectType.TRIGFUNCSTATUS,									typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,	1187, 0,		  0,		     XMLCategory.NOCATEGORY);	      // TRIGFUNCSTATUS
		// TEMPCURVEPOINTER at 1188 is the pointer named by two arrays: TEMPCURVEENTRY_R (1189,
		// RESISTANCE) and TEMPCURVEENTRY_T (1190, TEMP). Both curve arrays go through this one
		// pointer entry.
		AddComObject( ComObjectType.TEMPCURVEPOINTER,							  			typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.NOTSAVEDTOIMS,		  							                  ComUnitType.NONE,		  1188,	0,	0,		     XMLCategory.NOCATEGORY);   // PARAM_TEMPCURVEPOINTER
		AddComObject( ComObjectType.TEMPCURVEENTRY_R,								  typeof(Int32),			typeof(Double),	ComStatusFlags.ISARRAY,			                                  ComUnitType.RESISTANCE,	1189, 0,		  0,		     XMLCategory.NOCATEGORY, ComObjectType.TEMPCURVEPOINTER);	// TEMPCURVEENTRY_R
		AddComObject( ComObjectType.TEMPCURVEENTRY_T,							  			typeof(Int32),			typeof(Double),	ComStatusFlags.ISARRAY,				                              ComUnitType.TEMP,			  1190,	0,	0,		     XMLCategory.NOCATEGORY, ComObjectType.TEMPCURVEPOINTER);	// TEMPCURVEENTRY_T
		// The travel distances at 1281 to 1287 are unsigned POS values in APPLICATIONPARAMETERS.
		// Most other POS entries in the table have an Int32 device type.
		AddComObject( ComObjectType.TOTALDISTANCE,							typeof(UInt32),			typeof(Double),	0,						                                              ComUnitType.POS,			  1281,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// TOTALDISTANCE
		AddComObject( ComObjectType.SECURITYDISTANCE,						typeof(UInt32),			typeof(Double),	0,					                                              ComUnitType.POS,			  1282,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// SECURITYDISTANCE
		AddComObject( ComObjectType.HWENDSWITCH0,							  	typeof(UInt32),			typeof(Double),	0,				                                              ComUnitType.POS,			  1284,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// HWENDSWITCH0
		AddComObject( ComObjectType.HWENDSWITCH1,							  	typeof(UInt32),			typeof(Double),	0,				                                              ComUnitType.POS,			  1285,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// HWENDSWITCH1
		AddComObject( ComObjectType.HWREFSWITCH,							  		typeof(UInt32),			typeof(Double),	0,				                                              ComUnitType.POS,			  1286,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// HWREFSWITCH
		AddComObject( ComObjectType.USABLEDISTANCE,							  	typeof(UInt32),			typeof(Double),	0,				                                              ComUnitType.POS,			  1287,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// USABLEDISTANCE
		AddComObject( ComObjectType.INBETRIEBNAHMESTATUSITEM,			typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1289,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// INBETRIEBNAHMESTATUSITEM
		// SYNCMODE at 1315 is an unsigned setting in APPLICATIONPARAMETERS, like
		// INBETRIEBNAHMESTATUSITEM just before it.
		AddComObject( ComObjectType.SYNCMODE,											typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			1315,	0,	0,		     XMLCategory.APPLICATIONPARAMETERS);	// SYNCMODE
		// STARTPOSITIONDATA (1320) and HOMEPOSITIONDATA (1321) are plain Int32 entries in
		// POSITIONING, the category of the position table arrays.
		AddComObject( ComObjectType.STARTPOSITIONDATA,							typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			1320,	0,	0,		     XMLCategory.POSITIONING);  // STARTPOSITIONDATA
		AddComObject( ComObjectType.HOMEPOSITIONDATA,								typeof(Int32),			typeof(Int32),	0,				                                      ComUnitType.NONE,			1321,	0,	0,		     XMLCategory.POSITIONING);  // HOMEPOSITIONDATA
		// The software end switches are H and L pairs for the maximum (1328/1329) and the minimum
		// (1330/1331) in SAFETYPARAMETERS. SWENDSWITCHMINDECEL at 1332 adds a signed ACCEL value
		// to the same category.
		AddComObject( ComObjectType.SWENDSWITCHMAXIMUMH,						typeof(Int32),			typeof(Double),	0,							                                      ComUnitType.POSH,			1328,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	  // SWENDSWITCHMAXIMUMH
		AddComObject( ComObjectType.SWENDSWITCHMAXIMUML,						typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,	                      ComUnitType.POSL,			1329,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	  // SWENDSWITCHMAXIMUML
		AddComObject( ComObjectType.SWENDSWITCHMINIMUMH,						typeof(Int32),			typeof(Double),	0,							                                      ComUnitType.POSH,			1330,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	  // SWENDSWITCHMINIMUMH
		AddComObject( ComObjectType.SWENDSWITCHMINIMUML,						typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,	                      ComUnitType.POSL,			1331,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	  // SWENDSWITCHMINIMUML
		AddComObject( ComObjectType.SWENDSWITCHMINDECEL,										typeof(Int32),	  	typeof(Double),	0				                                              ,ComUnitType.ACCEL,			1332,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	  // SWENDSWITCHMINDECEL
		// REFSUCHBEREICH is an H and L pair at 1336/1337 in REFERENCE, with NOTSAVEDTOIMS on the L
		// half only.
		AddComObject( ComObjectType.REFSUCHBEREICHH,					  				typeof(Int32),			typeof(Double),	0				                                              ,ComUnitType.POSH,			1336,	0,	0,		     XMLCategory.REFERENCE); // REFSUCHBEREICHH
		AddComObject( ComObjectType.REFSUCHBEREICHL,					  				typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS	                ,ComUnitType.POSL,			1337,	0,	0,		     XMLCategory.REFERENCE); // REFSUCHBEREICHL
		// NULLIMPULSDISTANCE (1339, read-only) and NULLIMPULSMINDISTANCE (1340, writable) are the
		// only entries that use the ROTORANGLE1000 unit.
		AddComObject( ComObjectType.NULLIMPULSDISTANCE,								typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.ROTORANGLE1000,	1339,	0,	0,		     XMLCategory.NOCATEGORY); // NULLIMPULSDISTANCE
		AddComObject( ComObjectType.NULLIMPULSMINDISTANCE,						typeof(Int32),			typeof(Double),	0				                                              ,ComUnitType.ROTORANGLE1000,1340,	0,	0,		     XMLCategory.NOCATEGORY); // NULLIMPULSMINDISTANCE
		// OVERRIDE at 1341 is a signed PERCENT value saved in SAFETYPARAMETERS.
		AddComObject( ComObjectType.OVERRIDE,								  					typeof(Int32),			typeof(Double),	0				                                              ,ComUnitType.PERCENT,		1341,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	  // OVERRIDE
		// ACTIVEWAYPOINT combines READONLY, VOLATILE and CONTROLLERALLOWED and is filed in
		// POSITIONING.
		AddComObject( ComObjectType.ACTIVEWAYPOINT,															typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,
																															                                                                                      ComUnitType.NONE,			1344,	0,	0,		     XMLCategory.POSITIONING);	// ACTIVEWAYPOINT
		// REVDISTANCE at 1376 is registered before POSITIONPOINTER at 1365. It is an unsigned POS
		// value in POSITIONING.
		AddComObject( ComObjectType.REVDISTANCE,															typeof(UInt32),			typeof(Double),	0				                                              ,ComUnitType.POS,			1376,	0,	0,		     XMLCategory.POSITIONING);	// REVDISTANCE
		// POSITIONPOINTER at 1365 is the pointer for the position table: twenty arrays from 1424
		// to 1450, from POSITIONSTATUSWORD through POSITIONNAME3. The pointer itself allows
		// CONTROLLERALLOWED and is not saved.
		AddComObject( ComObjectType.POSITIONPOINTER,							  			typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,
																																																																				ComUnitType.NONE,		    1365,	0,	0,		     XMLCategory.POSITIONING);		// POSITIONPOINTER
		// POSITIONSTATUSWORD (1425) is registered before POSITIONCONTROLWORD (1424). It is
		// read-only, not saved and filed in NOCATEGORY, while the other position arrays are in
		// POSITIONING.
		AddComObject( ComObjectType.POSITIONSTATUSWORD,														typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,	1425, 0,	0,		     XMLCategory.NOCATEGORY, ComObjectType.POSITIONPOINTER);	// POSITIONSTATUSWORD
		// POSITIONCONTROLWORD is a writable array with CONTROLLERALLOWED and ISARRAY. This mask is
		// shared by most of the position table arrays that follow.
		AddComObject( ComObjectType.POSITIONCONTROLWORD,														typeof(UInt32),			typeof(UInt32),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.NONE,	1424, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER); // POSITIONCONTROLWORD
		// POSITIONCURRENTGAIN is the only entry that uses the TORQUEFEEDFORWARD unit. It maps an
		// unsigned device value to a Double.
		AddComObject( ComObjectType.POSITIONCURRENTGAIN,														typeof(UInt32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.TORQUEFEEDFORWARD,	1426,0,0,XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONCURRENTGAIN
		AddComObject( ComObjectType.POSITIONSUCCESSOR,															typeof(UInt32),			typeof(UInt32),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.NONE,	1427, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONSUCCESSOR
		// POSITIONENDH (1428) and POSITIONENDL (1429) form the only H and L pair that is also an
		// array. Both name POSITIONPOINTER, and only the L half adds NOTSAVEDTOIMS.
		AddComObject( ComObjectType.POSITIONENDH,																typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.POSH,					1428, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONENDH
		AddComObject( ComObjectType.POSITIONENDL,																typeof(UInt32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY| ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL,					1429, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONENDL
		// POSITIONSPEED (1430) and POSITIONENDSPEED (1431) are signed SPEED arrays, and the accel
		// and decel arrays at 1432/1433 are signed ACCEL arrays.
		AddComObject( ComObjectType.POSITIONSPEED,															typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.SPEED,				1430, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONSPEED
		AddComObject( ComObjectType.POSITIONENDSPEED,														typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.SPEED,				1431, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONENDSPEED
		AddComObject( ComObjectType.POSITIONACCEL,															typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.ACCEL,				1432, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONACCEL
		AddComObject( ComObjectType.POSITIONDECEL,															typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.ACCEL,				1433, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONDECEL
		// The remaining-distance (1434, POS) and remaining-time (1435, TIME) triggers are unsigned
		// arrays over POSITIONPOINTER.
		AddComObject( ComObjectType.POSITIONRESTWEGTRIGGER,													typeof(UInt32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.POS,					1434,	0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONRESTWEGTRIGGER
		AddComObject( ComObjectType.POSITIONRESTZEITTRIGGER,												typeof(UInt32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.TIME,				1435,	0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONRESTZEITTRIGGER
		// POSITIONANFAHRVERZOEGERUNG (1440) and POSITIONRUCKFREI (1442) are unsigned TIME arrays.
		// There are no entries at 1436 to 1439 or at 1441.
		AddComObject( ComObjectType.POSITIONANFAHRVERZOEGERUNG,											typeof(UInt32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.TIME,				1440,	0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONANFAHRVERZOEGERUNG
		AddComObject( ComObjectType.POSITIONRUCKFREI,														typeof(UInt32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.TIME,				1442, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONRUCKFREI
		// POSITIONCONTROLWORD2 at 1443 is a second control-word array; the trailing comment calls
		// it POSITIONCONTROLWORD although its type is POSITIONCONTROLWORD2.
		AddComObject( ComObjectType.POSITIONCONTROLWORD2,												typeof(UInt32),			typeof(UInt32),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.NONE,				1443, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONCONTROLWORD
		// POSITIONDREHMOMENTSCHWELLE (1444) uses the CURRENT unit like the other torque values,
		// and POSITIONTOLERANZZEIT (1445) is an unsigned TIME array.
		AddComObject( ComObjectType.POSITIONDREHMOMENTSCHWELLE,											typeof(Int32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.CURRENT,			1444, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONDREHMOMENTSCHWELLE
		AddComObject( ComObjectType.POSITIONTOLERANZZEIT,														typeof(UInt32),			typeof(Double),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.TIME,				1445, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONTOLERANZZEIT
		// POSITIONNAME1 to POSITIONNAME3 at 1448 to 1450 repeat the ILMUNAME pattern inside the
		// position table. The first part carries no ISPART, and the second and third add ISPART
		// and NOTSAVEDTOIMS. All three show an Int32 device value as String.
		AddComObject( ComObjectType.POSITIONNAME1,															typeof(Int32),			typeof(String),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY, ComUnitType.NONE,				1448, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONNAME1
		AddComObject( ComObjectType.POSITIONNAME2,															typeof(Int32),			typeof(String),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY | ComStatusFlags.ISPART | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,				1449, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONNAME2
		AddComObject( ComObjectType.POSITIONNAME3,															typeof(Int32),			typeof(String),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY | ComStatusFlags.ISPART | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,				1450, 0,	0,		     XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);	// POSITIONNAME3
		// RAMIndex at 1502 is a POINTER with CONTROLLERALLOWED and NOTSAVEDTOIMS. It sits just
		// below the product numbers that begin at 1504.
		AddComObject( ComObjectType.RAMIndex,									  							typeof(UInt32),			typeof(UInt32),	ComStatusFlags.POINTER | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,
																																																																				ComUnitType.NONE,		    1502,	0,	0,		     XMLCategory.NOCATEGORY);	  // RAMIndex
		AddComObject( ComObjectType.RAMRead,											  	typeof(UInt32),			typeof(UInt32),	ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.ISARRAY,
																																																																				ComUnitType.NONE,		    1503,	0,	0,		     XMLCategory.NOCATEGORY, ComObjectType.RAMIndex); // RAMRead
		// SDCARDCOMMAND at 1776 has the same flag mask as RESETCONFIGWORD: WRITEONLY, NOREAD,
		// NOWRITE and NOTSAVEDTOIMS.
		AddComObject( ComObjectType.SDCARDCOMMAND,														typeof(UInt32),			typeof(UInt32),	ComStatusFlags.WRITEONLY |	ComStatusFlags.NOREAD | ComStatusFlags.NOWRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE,	1776,	0,	0,		     XMLCategory.NOCATEGORY);	 // SDCARDCOMMAND
		// ETHCONFIG at 1843 is a plain Int32 in COMMPARAMETERS, together with the UDP entries at
		// 809 to 813.
		AddComObject( ComObjectType.ETHCONFIG,											  		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,		    1843,	0,	0,		     XMLCategory.COMMPARAMETERS); // ETHCONFIG
		// FSMCONTROL (1872) is write-only and FSMSTATUS (1873) is read-only and volatile, giving a
		// command and status pair at consecutive indices.
		AddComObject( ComObjectType.FSMCONTROL,															typeof(UInt32),			typeof(UInt32),	ComStatusFlags.WRITEONLY | ComStatusFlags.NOTSAVEDTOIMS,											ComUnitType.NONE,	1872, 0,	0,		     XMLCategory.NOCATEGORY); // FSMCONTROL
		AddComObject( ComObjectType.FSMSTATUS,															typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	1873, 0,	0,		     XMLCategory.NOCATEGORY); // FSMSTATUS
		// FSMDISKREPANZZEIT at 1874 is an unsigned TIME value saved in SAFETYPARAMETERS.
		AddComObject( ComObjectType.FSMDISKREPANZZEIT,							  			typeof(UInt32),			typeof(Double),	0,						                                              ComUnitType.TIME,		    1874,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	 // FSM_DISKREPANZZEIT
		AddComObject( ComObjectType.FSMINPUTS,															typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,											ComUnitType.NONE,	1886, 0,	0,		     XMLCategory.NOCATEGORY); // FSMINPUTS
		// FSMTYP at 1891 is read-only and not saved, yet it sits in SAFETYPARAMETERS, as
		// FSMHWREVISION does at 1895.
		AddComObject( ComObjectType.FSMTYP,															    typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,	        ComUnitType.NONE,	1891,	0,	0,		     XMLCategory.SAFETYPARAMETERS); // FSMTYP
		// The FSM serial number is split into HI, MID and LO parts at 1892 to 1894. FSMSERIALNR
		// near the end of the table is a separate String entry at index 0.
		AddComObject( ComObjectType.FSMSERIALNRHI,															typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	1892,	0,	0,		     XMLCategory.NOCATEGORY); // FSMSERIALNRHI
		AddComObject( ComObjectType.FSMSERIALNRMID,															typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	1893,	0,	0,		     XMLCategory.NOCATEGORY); // FSMSERIALNRMID
		AddComObject( ComObjectType.FSMSERIALNRLO,															typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	1894,	0,	0,		     XMLCategory.NOCATEGORY); // FSMSERIALNRLO
		// FSMHWREVISION (1895) is filed in SAFETYPARAMETERS while FSMSWREVISION (1896) uses
		// NOCATEGORY. Both have the same types and flags.
		AddComObject( ComObjectType.FSMHWREVISION,										  	typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	1895,	0,	0,		     XMLCategory.SAFETYPARAMETERS);	 // FSM_HW_REVISION
		AddComObject( ComObjectType.FSMSWREVISION,											  	typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	1896,	0,	0,		     XMLCategory.NOCATEGORY); // FSM_SW_REVISION
		// PROFINETDIP at 1906 is a read-only unsigned entry with NOCATEGORY.
		AddComObject( ComObjectType.PROFINETDIP,							                typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS , ComUnitType.NONE,				1906, 0,		  0,		     XMLCategory.NOCATEGORY);		    // PROFINET_DIP
		// ACTIVATEETHERCAT at 2000 is an unsigned entry with flags 0 and NOCATEGORY.
		AddComObject( ComObjectType.ACTIVATEETHERCAT,							          typeof(UInt32),			typeof(UInt32),	0,									                                  ComUnitType.NONE,			2000, 0,		  0,		     XMLCategory.NOCATEGORY);		    // ACTIVATE_ETHERCAT
		// IDENTCONTROL (2016) is write-only with CONTROLLERALLOWED. IDENTSTATUS (2017) and
		// IDENTMOKSTATUS (2018) are the read-only counterparts.
		AddComObject( ComObjectType.IDENTCONTROL,															typeof(Int32),			typeof(Int32),	ComStatusFlags.WRITEONLY | ComStatusFlags.CONTROLLERALLOWED | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.NONE,	2016, 0,	0,		     XMLCategory.NOCATEGORY);   // PARAM_IDENT_CONTROL
		AddComObject( ComObjectType.IDENTSTATUS,																typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	2017, 0,	0,		     XMLCategory.NOCATEGORY);   // PARAM_IDENT_STATUS
		AddComObject( ComObjectType.IDENTMOKSTATUS,															typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.NONE,	2018, 0,	0,		     XMLCategory.NOCATEGORY);   // IDENT_MOKSTATUS
		// The IDENT travel distance is an H and L pair at 2020/2021 in MOTORIDENT. The speed, time
		// and DIRAC entries that follow at 2022 to 2027 share that category.
		AddComObject( ComObjectType.IDENTTRAVELDISTH,						  				typeof(Int32),			typeof(Double),	0,				                                              ComUnitType.POSH,			2020, 0,		  0,		     XMLCategory.MOTORIDENT);	      // PARAM_IDENT_TRAVELDISTH
		AddComObject( ComObjectType.IDENTTRAVELDISTL,						  				typeof(UInt32),			typeof(Double),	ComStatusFlags.NOTSAVEDTOIMS,	              ComUnitType.POSL,			2021,	0,	0,		     XMLCategory.MOTORIDENT);	      // PARAM_IDENT_TRAVELDISTL
		AddComObject( ComObjectType.IDENTTRAVELSPEED,						  				typeof(Int32),			typeof(Double),	0,				                                              ComUnitType.SPEED,			2022, 0,		  0,		     XMLCategory.MOTORIDENT);	      // PARAM_IDENT_TRAVELSPEED
		// IDENTBLOCKDETECTTIME (2023) and IDENTMOVINGTIMEOUT (2024) are unsigned TIME values.
		// There is no entry at 2025.
		AddComObject( ComObjectType.IDENTBLOCKDETECTTIME,						typeof(UInt32),			typeof(Double),	0				                                              ,ComUnitType.TIME,			2023, 0,		  0,		     XMLCategory.MOTORIDENT);	      // PARAM_IDENT_BLOCKDETECTTIME
		AddComObject( ComObjectType.IDENTMOVINGTIMEOUT,							typeof(UInt32),			typeof(Double),	0				                                              ,ComUnitType.TIME,			2024, 0,		  0,		     XMLCategory.MOTORIDENT);	      // PARAM_IDENT_MOVINGTIMEOUT
		// IDENTDIRACNREF (2026) is a signed SPEED value and IDENTDIRACDURATION (2027) an unsigned
		// TIME value.
		AddComObject( ComObjectType.IDENTDIRACNREF,							  		typeof(Int32),			typeof(Double),	0				                                              ,ComUnitType.SPEED,			2026, 0,		  0,		     XMLCategory.MOTORIDENT);	      // PARAM_IDENT_DIRACNREF
		AddComObject( ComObjectType.IDENTDIRACDURATION,							typeof(UInt32),			typeof(Double),	0				                                              ,ComUnitType.TIME,			2027, 0,		  0,		     XMLCategory.MOTORIDENT);	      // PARAM_IDENT_DIRACDURATION
		// IDENTZDETECTMIN (2029) and IDENTZDETECTMAX (2030) are read-only PERCENT values, yet they
		// are filed in MOTORIDENT rather than NOCATEGORY.
		AddComObject( ComObjectType.IDENTZDETECTMIN,						  			typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.PERCENT,			2029, 0,		  0,		     XMLCategory.MOTORIDENT);				  // IDENT_ZDETECTMIN
		AddComObject( ComObjectType.IDENTZDETECTMAX,						  			typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,		ComUnitType.PERCENT,			2030, 0,		  0,		     XMLCategory.MOTORIDENT);				  // IDENT_ZDETECTMAX
		// TORQUEACTUAL uses address 69/0 and the CURRENT unit, both the same as CURRENTACTUAL. It
		// differs by adding VOLATILE.
		AddComObject( ComObjectType.TORQUEACTUAL,										typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.CURRENT,	69, 0, 		0, 	 XMLCategory.NOCATEGORY);		// TORQUEACTUAL
		// SPEEDRPM shares address 377/0 and the flags with SPEEDACTUAL but uses the SPEEDRPM unit
		// instead of SPEED.
		AddComObject( ComObjectType.SPEEDRPM,												typeof(Int32),			typeof(Double),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.NOTSAVEDTOIMS,	ComUnitType.SPEEDRPM,	377,	 0,			 0,		 XMLCategory.NOCATEGORY);		 // SPEEDRPM
		// BLUETOOTHENABLE (2096) and BLUETOOTHPARAM (2100) are unsigned entries with flags 0 and
		// NOCATEGORY.
		AddComObject( ComObjectType.BLUETOOTHENABLE,								typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			2096, 0,		  0,		     XMLCategory.NOCATEGORY);		// BLUETOOTHENABLE
		AddComObject( ComObjectType.BLUETOOTHPARAM,									typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			2100, 0,		  0,		     XMLCategory.NOCATEGORY);		// BLUETOOTHPARAM

		// CANopen
		AddComObject( ComObjectType.CAN_VENDORID,										typeof(UInt32),			typeof(UInt32),	ComStatusFlags.READONLY | ComStatusFlags.NOTSAVEDTOIMS,ComUnitType.NONE,0x1018, 1,		  0,		     XMLCategory.CANOPEN);		// CAN_VENDORID
		// CANPOLARITYFLAGS has a Byte device type and the DATASIZEBYTE flag. Its index 24702 is
		// written in decimal, while CAN_VENDORID above uses the table's only hex literal, 0x1018.
		// In CANopen, subindex 1 of that object holds the vendor ID.
		AddComObject( ComObjectType.CANPOLARITYFLAGS,								typeof(Byte),			  typeof(UInt32),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			24702,0,	  0,		     XMLCategory.CANOPEN);		// CANPOLARITYFLAGS
		// CANPOSDECIMALS uses an SByte device type with an int display type, so its device value
		// ranges from −128 to 127. The speed and acceleration decimals have the same form.
		AddComObject( ComObjectType.CANPOSDECIMALS,									typeof(SByte),			typeof(int),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			24713, 	0,	  0,		     XMLCategory.CANOPEN);		// CANPOSDECIMALS  
		// CANPOSUNITS has a Byte device type, a UInt32 display type and a default of 2.
		// CANSPEEDUNITS and CANACCELUNITS default to 208 and 224, all within the Byte range of 0
		// to 255.
		AddComObject( ComObjectType.CANPOSUNITS,										typeof(Byte),			typeof(UInt32),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			24714,	0,	2,XMLCategory.CANOPEN);		// CANPOSUNITS
		AddComObject( ComObjectType.CANSPEEDDECIMALS,								typeof(SByte),			typeof(int),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			24715, 	0,	  0,		     XMLCategory.CANOPEN);		// CANSPEEDDECIMALS
		AddComObject( ComObjectType.CANSPEEDUNITS,									typeof(Byte),			typeof(UInt32),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			24716,	0,208,XMLCategory.CANOPEN);		// CANSPEEDUNITS
		AddComObject( ComObjectType.CANACCELDECIMALS,								typeof(SByte),			typeof(int),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			24717,	0,	  0,		     XMLCategory.CANOPEN);		// CANACCELDECIMALS
		AddComObject( ComObjectType.CANACCELUNITS,									typeof(Byte),			typeof(UInt32),	ComStatusFlags.DATASIZEBYTE,	                    ComUnitType.NONE,			24718,	0,224,XMLCategory.CANOPEN);		// CANACCELUNITS
		// CANANTRIEB and CANABTRIEB share index 24721 and are told apart by subindex 1 and 2. Both
		// default to 1.
		AddComObject( ComObjectType.CANANTRIEB,											typeof(UInt32),			typeof(UInt32),	0,						                                              ComUnitType.NONE,	24721,	1,	  1,		     XMLCategory.CANOPEN);		// CANANTRIEB
		AddComObject( ComObjectType.CANABTRIEB,											typeof(UInt32),			typeof(UInt32),	0,						                                              ComUnitType.NONE,	24721,	2,	  1,		     XMLCategory.CANOPEN);		// CANABTRIEB
		// The feed constant (24722), position factor (24723), speed factor (24724) and
		// acceleration factor (24727) each put the numerator at subindex 1 and the divisor at
		// subindex 2. Every part defaults to 1, so each untouched ratio is 1/1. There are no
		// entries at 24725 or 24726.
		AddComObject( ComObjectType.CANFEEDCONSTANTNUMERATOR,				typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24722,	1,	  1,		     XMLCategory.CANOPEN);		// CANFEEDCONSTANTNUMERATOR
		AddComObject( ComObjectType.CANFEEDCONSTANTDIVISOR,					typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24722,	2,	  1,		     XMLCategory.CANOPEN);		// CANFEEDCONSTANTDIVISOR
		AddComObject( ComObjectType.CANPOSFACTORNUMERATOR,					typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24723,	1,	  1,		     XMLCategory.CANOPEN);		// CANPOSFACTORNUMERATOR
		AddComObject( ComObjectType.CANPOSFACTORDIVISOR,						typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24723,	2,	  1,		     XMLCategory.CANOPEN);		// CANPOSFACTORDIVISOR
		AddComObject( ComObjectType.CANSPEEDFACTORNUMERATOR,				typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24724,	1,	  1,		     XMLCategory.CANOPEN);		// CANSPEEDFACTORNUMERATOR
		AddComObject( ComObjectType.CANSPEEDFACTORDIVISOR,					typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24724,	2,	  1,		     XMLCategory.CANOPEN);		// CANSPEEDFACTORDIVISOR
		AddComObject( ComObjectType.CANACCELFACTORNUMERATOR,				typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24727,	1,	  1,	     XMLCategory.CANOPEN);		// CANACCELFACTORNUMERATOR
		AddComObject( ComObjectType.CANACCELFACTORDIVISOR,					typeof(UInt32),			typeof(UInt32),	0,				                                      ComUnitType.NONE,			24727,	2,	  1,		     XMLCategory.CANOPEN);		// CANACCELFACTORDIVISOR

		// Profibus Output and Inputdata
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA0,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			17, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA0... - outputdata for profibus AND parameter layer communication interface
		// The Profibus receive data entries at 17 to 26 and the send data entries at 33 to 42 all
		// use subindex 4. Indices 17 and 18 also belong to SETCONFIGWORD and RESETCONFIGWORD at
		// subindex 1, so the subindex is what separates them.
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA1,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			18, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA1... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA2,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			19, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA2... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA3,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			20, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA3... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA4,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			21, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA4... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA5,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			22, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA5... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA6,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			23, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA6... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA7,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			24, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA7... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA8,		typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			25, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA8... - outputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSRECEIVETELEGRAMDATA9,		typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			26, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_RECEIVETELEGRAM_DATA9... - outputdata for profibus AND parameter layer communication interface
		// The send telegram data 0 to 9 occupy 33 to 42 at subindex 4, in the same Int32, flags-0
		// and PROFIBUS-category form as the receive side.
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA0,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			33, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA0..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA1,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			34, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA1..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA2,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			35, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA2..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA3,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			36, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA3..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA4,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			37, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA4..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA5,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			38, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA5..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA6,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			39, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA6..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA7,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			40, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA7..., - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA8,			typeof(Int32),			typeof(Int32),	0,						                                              ComUnitType.NONE,			41, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA8... - inputdata for profibus AND parameter layer communication interface
		AddComObject( ComObjectType.PROFIBUSSENDTELEGRAMDATA9,			typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			42, 4,		  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SENDTELEGRAM_DATA9..., - inputdata for profibus AND parameter layer communication interface
		// PROFIBUSCONTROLWORD (64) and PROFIBUSSTATUSWORD (65) are the only entries flagged
		// DATASIZEWORD. Both are read-only and volatile and use subindex 4 like the rest of the
		// Profibus block.
		AddComObject( ComObjectType.PROFIBUSCONTROLWORD,					typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.DATASIZEWORD | ComStatusFlags.NOTSAVEDTOIMS,
																																																																					ComUnitType.NONE,	64,	4,	  0,		     XMLCategory.NOCATEGORY);			// PROFIBUS_CONTROLWORD
		AddComObject( ComObjectType.PROFIBUSSTATUSWORD,						typeof(Int32),			typeof(Int32),	ComStatusFlags.READONLY | ComStatusFlags.VOLATILE | ComStatusFlags.DATASIZEWORD | ComStatusFlags.NOTSAVEDTOIMS,
																																																																					ComUnitType.NONE,	65,	4,	  0,		     XMLCategory.NOCATEGORY); 		// PROFIBUS_STATUSWORD
		// The gear (85/86) and feed constant (87/88) numerators and divisors default to 1, so each
		// ratio starts at 1/1. The index and convert-index entries at 89 to 96 default to 0.
		AddComObject( ComObjectType.PROFIBUSGEARNUMERATOR,				typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			85,	4,	  1,		     XMLCategory.PROFIBUS);		// PROFIBUS_GEAR_NUMERATOR
		AddComObject( ComObjectType.PROFIBUSGEARDIVISOR,					typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			86,	4,	  1,		     XMLCategory.PROFIBUS);		// PROFIBUS_GEAR_DIVISOR
		AddComObject( ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR,typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			87,	4,	  1,		     XMLCategory.PROFIBUS);		// PROFIBUS_FEED_CONSTANT_NUMERATOR
		AddComObject( ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR,	typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			88,	4,	  1,		     XMLCategory.PROFIBUS);		// PROFIBUS_FEED_CONSTANT_DIVISOR
		AddComObject( ComObjectType.PROFIBUSFEEDCONSTANTINDEX,		typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			89,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_FEED_CONSTANT_INDEX
		AddComObject( ComObjectType.PROFIBUSFEEDCONSTANTCONVERTINDEX, typeof(Int32),	typeof(Int32),	0,					                                                  ComUnitType.NONE,			90,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_FEED_CONSTANT_CONVERT_INDEX
		AddComObject( ComObjectType.PROFIBUSPOSITIONINDEX,				typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			91,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_POSITION_INDEX
		AddComObject( ComObjectType.PROFIBUSPOSITIONCONVERTINDEX,	typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			92,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_POSITION_CONVERT_INDEX
		AddComObject( ComObjectType.PROFIBUSSPEEDINDEX,				typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			93,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SPEED_INDEX
		AddComObject( ComObjectType.PROFIBUSSPEEDCONVERTINDEX,		typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			94,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_SPEED_CONVERT_INDEX
		AddComObject( ComObjectType.PROFIBUSACCELINDEX,						typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			95,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_ACCEL_INDEX
		// PROFIBUSACCELCONVERTINDEX is at 96 with subindex 4, while SPEEDCONTROLBITS uses 96 with
		// subindex 0, so again only the subindex separates the two.
		AddComObject( ComObjectType.PROFIBUSACCELCONVERTINDEX,		typeof(Int32),			typeof(Int32),	0,					                                                  ComUnitType.NONE,			96,	4,	  0,		     XMLCategory.PROFIBUS);		// PROFIBUS_ACCEL_CONVERT_INDEX
		// The closing group, DREHZAHL through PROFINETDEVICENAME, all use index 0 and subindex 0.
		// Their address fields are the same, so the object type is the argument that sets each
		// apart.
		AddComObject( ComObjectType.DREHZAHL,										typeof(Int32),			typeof(Double),	0,					                                            ComUnitType.SPEEDRPM,	0,	0, 		     0,		   XMLCategory.NOCATEGORY);	// DREHZAHLIST
		// REFSPEED defaults to 100000, the only non-zero default in the index-0 group. Its unit is
		// NONE, although its display type is Double.
		AddComObject( ComObjectType.REFSPEED,										typeof(Int32),			typeof(Double),	0,					                                            ComUnitType.NONE,		0,		0, 	 100000,   XMLCategory.NOCATEGORY);	// REFSPEED
		AddComObject( ComObjectType.DREHMOMENT,									typeof(Int32),			typeof(Double),	0,		                                                ComUnitType.CURRENT, 0, 0, 		0, 	 XMLCategory.NOCATEGORY);		// DREHMOMENT
		AddComObject( ComObjectType.DREHZAHLGRENZE,							  	typeof(Int32),			typeof(Double),	0,														                      ComUnitType.SPEEDRPM,0, 0, 	0,	 XMLCategory.NOCATEGORY);		// DREHZAHLGRENZE
		AddComObject( ComObjectType.DREHZAHLACCEL,					  			typeof(Int32),			typeof(Double),	0,							                                      ComUnitType.ACCEL,		0,0,		0,		 XMLCategory.NOCATEGORY);		// DREHZAHLACCEL
		AddComObject( ComObjectType.DREHMOMENTBEGRENZUNG,				typeof(Int32),			typeof(Double),	0,				                                              ComUnitType.CURRENT,0,0,		0,		 XMLCategory.NOCATEGORY);		// DREHMOMENTBEGRENZUNG
		AddComObject( ComObjectType.ANFAHRMOMENT,								  	typeof(Int32),			typeof(Double),	0,				                                              ComUnitType.CURRENT,0,0,		0,		 XMLCategory.NOCATEGORY);		// ANFAHRMOMENT
		// The four selectors TORQUESELECTOR, SPEEDLIMITSELECTOR, SPEEDSELECTOR and
		// TORQUELIMITSELECTOR are plain Int32 entries at index 0, unlike the UInt32 selectors at
		// 310 to 322.
		AddComObject( ComObjectType.TORQUESELECTOR,								  	typeof(Int32),			typeof(Int32),	0,				                                              ComUnitType.NONE,	0,0,		0,		 XMLCategory.NOCATEGORY);		// TORQUE_SELECTOR
		AddComObject( ComObjectType.SPEEDLIMITSELECTOR,					  		typeof(Int32),			typeof(Int32),	0,				                                              ComUnitType.NONE,	0, 0, 0, 	 XMLCategory.NOCATEGORY);		// SPEED_LIMIT_SELECTOR
		AddComObject( ComObjectType.SPEEDSELECTOR,									typeof(Int32),			typeof(Int32),	0,														                      ComUnitType.NONE,	0,0,		0,		 XMLCategory.NOCATEGORY);		// SPEED_SELECTOR
		AddComObject( ComObjectType.TORQUELIMITSELECTOR,				typeof(Int32),			typeof(Int32),	0,				                                              ComUnitType.NONE,	0,0,	0,		 XMLCategory.NOCATEGORY);		// TORQUE_LIMIT_SELECTOR
		AddComObject( ComObjectType.AOUTMONITOR,										typeof(Int32),			typeof(Int32),	0,														                      ComUnitType.NONE,	0,0,			0,		 XMLCategory.NOCATEGORY);		// AOUT_MONITOR
		AddComObject( ComObjectType.DREHZAHLGRENZEACTIVE,				typeof(Int32),			typeof(Int32),	0,				                                              ComUnitType.NONE,	0,0,	0,		 XMLCategory.NOCATEGORY);		// STATUS_SPEEDLIMIT
		// FSMSERIALNR has the READ flag, a String display type and the STRING unit, at index 0.
		// The numeric FSM serial parts are registered separately at 1892 to 1894.
		AddComObject( ComObjectType.FSMSERIALNR,										typeof(Int32),			typeof(String),ComStatusFlags.READ,				                              ComUnitType.STRING,	0,0,			0,		 XMLCategory.NOCATEGORY);		// SAFETYSERIALNR
		AddComObject( ComObjectType.VARIABLE,														typeof(Int32),			typeof(Int32),	0,				                                              ComUnitType.NONE,	0,0,					0,		 XMLCategory.NOCATEGORY);		// VARIABLE
		AddComObject( ComObjectType.REFERENZFLAGS,											typeof(Int32),			typeof(Int32),	0,				                                              ComUnitType.NONE,	0,0,		0,		 XMLCategory.NOCATEGORY);		// REF_FLAG
		// PROFINETDEVICENAME is the only entry of the index-0 group that is filed in a real
		// category (DEVICEPARAMETERS). The other index-0 entries all use NOCATEGORY.
		AddComObject( ComObjectType.PROFINETDEVICENAME,								  typeof(Int32),			typeof(String),	0,				                                            ComUnitType.STRING,	0,0,		0,		 XMLCategory.DEVICEPARAMETERS); // NPROFINETDeviceName
	}
	#endregion
}
}
