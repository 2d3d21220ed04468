/*
 * Keeps the controller's communication objects in step with the PC side and derives drive settings
 * from product catalogue data. Bulk transfers walk the ComObjects dictionary and filter each entry
 * by index, category and status flags. Names and serial numbers span several 32-bit registers and
 * are packed or unpacked with the first character in the most significant byte. Product numbers
 * read from the controller select motor, gearbox and linear-unit records, whose data becomes speed
 * and current limits stored in the objects and mirrored into CurrentMotor. The Set and Calculate
 * methods apply values through Set, while their Write counterparts send each value with
 * WriteComObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using item.Shared.Logger;
using item.EvsaLin;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Collections.Concurrent;
using item.Products;
using System.IO.Ports;
using SimpleTcp;

namespace item.EvsaLin
{
    /// <summary>
    /// enables programs to open/close a connection to a controller and to clearly exchange communication objects via the "transfer" methods 
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        /// <summary>
        /// Reads every object with no flag filter, and optionally each of the MAXPOSITIONS
        /// positions. CheckObjects then replaces invalid ratios and a zero torque constant before
        /// change events are raised, so listeners see the corrected values. Returns OK unless an
        /// exception occurred.
        /// </summary>
        private LogErrorCodes LoadAllComObjectsFromController(bool includePositions = false)
        {
            // Updating is paused during the bulk read so that polling does not compete with it. It
            // is resumed even when the read throws; the exception is logged and returned as
            // NoRead_UnknownError.
            LogErrorCodes ret = LogErrorCodes.OK;
            PauseUpdating();
            try
            {
                // default(ComStatusFlags) means "no filter" in ReadAllComObjectsFromController, so
                // every readable object is fetched.
                ReadAllComObjectsFromController(default(ComStatusFlags));
                if (includePositions)
                    for (int i = 0; i < ControllerCore.MAXPOSITIONS; i++)
                        ReadPosition(i);

                CheckObjects();
                // Raised after CheckObjects so that any defaults it stored are part of the
                // announced values.
                RaiseEventForAllComObjects();
            }
            catch (Exception ex)
            {
                LogEvent("Loading all objects from the controller failed", (int)LogErrorCodes.NoRead_UnknownError, LogType.Exception, ex);
                ret = LogErrorCodes.NoRead_UnknownError;
            }
            ResumeUpdating();

            return ret;
        }


        /// <summary>
        /// Puts back the backed-up value of each object flagged RESTORE and sends it to the
        /// controller; objects without the flag are left alone.
        /// </summary>
        private void RestoreObjects()
        {
            foreach (var obj in ComObjects.Values)
            {
                if (obj.HasFlag(ComStatusFlags.RESTORE))
                {
                    obj.RestoreBackup();
                    SendComObjectToController_Internal(obj);
                }
            }
        }

        /// <summary>
        /// First writes a trigger value to the PROFICOMM command object, then writes the writable
        /// parameter objects to the controller, all of them or only those carrying Flags. Returns
        /// OK only if every send succeeded; otherwise it returns the code of the most recent
        /// failing send.
        /// </summary>
        private LogErrorCodes WriteAllComObjectsToController(ComStatusFlags Flags)
        {
            LogErrorCodes retval = LogErrorCodes.OK;
            //speichere Command
            ComObject cmdobj = ComObjects[ComObjectType.PROFICOMM];
            // The command value is captured before the trigger write so that the local copy can be
            // set back to it once 65536 has been written.
            var oldcmd = cmdobj.GetValue<int>();
            retval = WriteComObject(cmdobj, 65536);
            cmdobj.SetValue(oldcmd, false);             // trigger should have been received at this point, may run possibly into a racing condition


            // Entries with index 0 or category 0, and objects flagged NOWRITE, VOLATILE or
            // READONLY, never take the normal send path. With default Flags every other object is
            // sent; otherwise only those that carry Flags.
            foreach (var obj in ComObjects.Values)
            {
                // check if its "normal" (not cmd) communication obj ... 
                if (obj.Index != 0 && obj.Category != 0 && !obj.HasFlag(ComStatusFlags.NOWRITE) && !obj.HasFlag(ComStatusFlags.VOLATILE) && !obj.HasFlag(ComStatusFlags.READONLY))
                {
                    // check flags ...
                    if (obj.HasFlag(Flags) || Flags == default(ComStatusFlags))
                    {
                        // DataLocker is held across the dead-range check, the adjustment and the
                        // send, so all three happen under one lock.
                        lock (obj.DataLocker)
                        {
                            // When POSCONTROLDEADRANGENEGH and the object that follows it by ID
                            // are both 0, both become -1 before sending. Only this object is sent
                            // here; the neighbour goes out only through its own loop entry, if it
                            // passes the filter.
                            if (obj.ID == ComObjectType.POSCONTROLDEADRANGENEGH && (obj.GetValue<int>() == 0) && (ComObjects[obj.ID + 1].GetValue<int>() == 0))
                            {
                                obj.SetValue(-1, false);
                                ComObjects[obj.ID + 1].SetValue(-1, false);


                            }
                            // A failure does not stop the loop; retval keeps the most recent
                            // non-OK code.
                            LogErrorCodes lec = SendComObjectToController_Internal(obj);
                            if (lec != LogErrorCodes.OK)
                                retval = lec;
                        }
                        // An object sent here has a non-zero index, so it can never match the
                        // string branch below.
                        continue;
                    }

                }
                // Index-0 string objects fail the index test above and are written through
                // WriteComObject whatever Flags says.
                if (obj.Index == 0 && obj.OutUnitType == ComUnitType.STRING)
                {
                    LogErrorCodes lec = WriteComObject(obj);
                    if (lec != LogErrorCodes.OK)
                        retval = lec;
                }
            }
            return retval;
        }

        /// <summary>
        /// Fetches objects from the controller: all of them for default Flags, otherwise only those
        /// carrying Flags. The loop skips IDs 1424 to 1445 inclusive and INBETRIEBNAHMESTATUSITEM.
        /// </summary>
        private void ReadAllComObjectsFromController(ComStatusFlags Flags)
        {

            foreach (var obj in ComObjects.Values)
            {
                if (obj.ID != ComObjectType.INBETRIEBNAHMESTATUSITEM &&
                    ((int)obj.ID < 1424 || (int)obj.ID > 1445) &&
                    (obj.HasFlag(Flags) || Flags == default(ComStatusFlags)))
                {
                    // Indexed objects are read directly unless they are WRITEONLY or NOREAD; the
                    // branches below run only for objects that fail this test.
                    if (obj.Index != 0 && !obj.HasFlag(ComStatusFlags.WRITEONLY) && !obj.HasFlag(ComStatusFlags.NOREAD))
                        ReadComObjectFromController_Internal(obj.ID);
                    else if (obj.ID == ComObjectType.FSMSERIALNR)
                    {
                        // Serial number objects are not read themselves. ReadASCIIObject assembles
                        // their text from the three objects starting at the HI entry, and the
                        // result is null if any of those reads returns null.
                        obj.SetValue(ReadASCIIObject(ComObjectType.FSMSERIALNRHI));
                        RaiseComObjectChangedEvent(obj);
                    }
                    else if (obj.ID == ComObjectType.TM1SERIALNR)
                    {
                        obj.SetValue(ReadASCIIObject(ComObjectType.TM1SERIALNRHI));
                        RaiseComObjectChangedEvent(obj);
                    }
                    else if (obj.ID == ComObjectType.TM2SERIALNR)
                    {
                        obj.SetValue(ReadASCIIObject(ComObjectType.TM2SERIALNRHI));
                        RaiseComObjectChangedEvent(obj);
                    }
                    else if (obj.ID == ComObjectType.PROFINETDEVICENAME)
                    {
                        // VALID is cleared before the re-read, so the value held before this read
                        // no longer counts as valid.
                        obj.ClearFlag(ComStatusFlags.VALID);
                        ReadComObjectFromController_Internal(obj.ID);
                        RaiseComObjectChangedEvent(obj);
                    }

                }
            }
            // Read after the loop and regardless of Flags; because the loop excludes it, it is
            // read exactly once.
            ReadComObjectFromController_Internal(ComObjectType.INBETRIEBNAHMESTATUSITEM);           // must be read at the end!
        }

        /// <summary>
        /// Replaces zero ratios and a zero torque constant with defaults. When connected, the
        /// replacements are written to the controller; otherwise they are only stored locally. When
        /// connected, the analog output scale objects also take their unit type from the matching
        /// function objects.
        /// </summary>
        private void CheckObjects()
        {
            // Defaults as numerator/divisor: position 1/100, speed and acceleration 60/100.
            EnsureValidRatio(ComObjectType.POSNUMERATOR, ComObjectType.POSDIVISOR, 1, 100);
            EnsureValidRatio(ComObjectType.SPEEDNUMERATOR, ComObjectType.SPEEDDIVISOR, 60, 100);
            EnsureValidRatio(ComObjectType.ACCELNUMERATOR, ComObjectType.ACCELDIVISOR, 60, 100);

            // A torque constant of exactly 0.0 becomes 1.0.
            if (ComObjects[ComObjectType.TORQUECONSTANT].GetValue<double>() == 0.0)
            {
                if (IsConnected)
                    WriteComObject(ComObjectType.TORQUECONSTANT, 1.0);
                else
                    ComObjects[ComObjectType.TORQUECONSTANT].SetValue(1.0, false);
            }

            if (IsConnected)
            {
                ComObject scale0 = ReadComObjectFromController_Internal(ComObjectType.SCALEAOUT0);
                // The value read from FUNCTIONAOUT0 sets the unit type of SCALEAOUT0; output 1
                // follows the same pairing.
                scale0.SetAnalogUnitType(ReadComObjectFromController_Internal(ComObjectType.FUNCTIONAOUT0).GetValue<UInt32>());
                ComObject scale1 = ReadComObjectFromController_Internal(ComObjectType.SCALEAOUT1);
                scale1.SetAnalogUnitType(ReadComObjectFromController_Internal(ComObjectType.FUNCTIONAOUT1).GetValue<UInt32>());
                CheckPositionTriggerMap();
            }
        }

        /// <summary>
        /// A ratio counts as invalid when either part is zero, and then both parts are replaced,
        /// not just the zero one. Example: a speed numerator of 0 with divisor 4000 becomes 60/100.
        /// </summary>
        private void EnsureValidRatio(ComObjectType numeratorId, ComObjectType divisorId, int defaultNumerator, int defaultDivisor)
        {
            bool invalid = ComObjects[divisorId].GetValue<UInt32>() == 0 || ComObjects[numeratorId].GetValue<int>() == 0;
            if (!invalid)
                return;

            if (IsConnected)
            {
                WriteComObject(numeratorId, defaultNumerator);
                WriteComObject(divisorId, defaultDivisor);
            }
            else
            {
                ComObjects[numeratorId].SetValue(defaultNumerator, false);
                ComObjects[divisorId].SetValue(defaultDivisor, false);
            }
        }

        /// <summary>
        /// Reads the three name registers and rebuilds up to 12 ASCII characters, four per register
        /// with the most significant byte first, then strips the NUL padding. Example: registers
        /// 0x41584953, 0x31000000 and 0 give "AXIS1". The text is stored in all three objects and
        /// in _Name. If any read returns null, nothing changes.
        /// </summary>
        private void ReadILMUIdentification()
        {
            ComObject name1 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME1);
            ComObject name2 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME2);
            ComObject name3 = ReadComObjectFromController_Internal(ComObjectType.ILMUNAME3);
            if (name1 == null || name2 == null || name3 == null)
                return;

            ComObject[] parts = { name1, name2, name3 };
            byte[] bytes = new byte[12];
            for (int part = 0; part < parts.Length; part++)
            {
                int value = parts[part].GetValue<int>();
                int offset = part * 4;
                bytes[offset] = (byte)(value >> 24);
                bytes[offset + 1] = (byte)(value >> 16);
                bytes[offset + 2] = (byte)(value >> 8);
                bytes[offset + 3] = (byte)value;
            }

            string ilmuName = new ASCIIEncoding().GetString(bytes).Replace("\0", "");
            foreach (ComObject part in parts)
                part.SetValue(ilmuName, false);
            _Name = ilmuName;
        }

        /// <summary>
        /// Writes up to 12 characters into the three name registers, four ASCII characters each.
        /// Longer names are cut to 12, and registers left without characters get 0. Example:
        /// "Axis1" packs into two words, so ILMUNAME3 is written as 0. Null or whitespace names are
        /// ignored.
        /// </summary>
        private void WriteILMUIdentification(string Name)
        {
            if (string.IsNullOrWhiteSpace(Name))
                return;

            int[] intArray;
            if (Name.Length > 12)
                intArray = ConvertToIntegerArray(Name.Substring(0, 12));
            else
                intArray = ConvertToIntegerArray(Name);
            if (intArray.Length > 0)
                WriteComObject(ComObjects[ComObjectType.ILMUNAME1], intArray[0]);
            else
                WriteComObject(ComObjects[ComObjectType.ILMUNAME1], 0);

            if (intArray.Length > 1)
                WriteComObject(ComObjects[ComObjectType.ILMUNAME2], intArray[1]);
            else
                WriteComObject(ComObjects[ComObjectType.ILMUNAME2], 0);

            if (intArray.Length > 2)
                WriteComObject(ComObjects[ComObjectType.ILMUNAME3], intArray[2]);
            else
                WriteComObject(ComObjects[ComObjectType.ILMUNAME3], 0);

           
            // The local objects then hold the full Name, including any characters beyond the 12
            // sent. Only one change event is raised, for ILMUNAME1.
            Get(ComObjectType.ILMUNAME1).SetValue(Name, false);
            Get(ComObjectType.ILMUNAME2).SetValue(Name, false);
            Get(ComObjectType.ILMUNAME3).SetValue(Name, false);
            RaiseComObjectChangedEvent(ComObjectType.ILMUNAME1);
        }

        /// <summary>
        /// Packs ASCII text into 32-bit words, zero-padded to a multiple of four bytes. Each group
        /// of four is reversed before the block copy so that, on a little-endian machine, the first
        /// character lands in the most significant byte. Example: "AB" gives bytes 41 42 00 00,
        /// reversed to 00 00 42 41, which is the int 0x41420000. Empty text gives an empty array.
        /// </summary>
        private int[] ConvertToIntegerArray(string value)
        {
            byte[] stringBuffer = System.Text.Encoding.ASCII.GetBytes(value);
            var expectedBufferSize = (int)(Math.Ceiling(((double)stringBuffer.Length) / 4.0) * 4);       // buffer may only be a multiple of 4
            Array.Resize<byte>(ref stringBuffer, expectedBufferSize);

            ReverseByteOrder(stringBuffer);

            int[] intArray = new int[stringBuffer.Length / 4];
            Buffer.BlockCopy(stringBuffer, 0, intArray, 0, stringBuffer.Length);

            return intArray;
        }

        /// <summary>
        /// Reverses each four-byte group in place. The length must be a multiple of four, which
        /// both callers guarantee.
        /// </summary>
        private void ReverseByteOrder(byte[] bytes)
        {
            for (int index = 0; index < bytes.Length; index += 4)
                Array.Reverse(bytes, index, 4);
        }

        /// <summary>
        /// Builds a string from three consecutive objects starting at ObjectHigh. The first two
        /// contribute four bytes each, most significant first, and the third only its low two
        /// bytes, giving ten characters of data. Returns null if any of the three reads returns
        /// null.
        /// </summary>
        private string ReadASCIIObject(ComObjectType ObjectHigh)
        {
            ComObject obj0 = ReadComObjectFromController_Internal(ObjectHigh);
            ComObject obj1 = ReadComObjectFromController_Internal(ObjectHigh + 1);
            ComObject obj2 = ReadComObjectFromController_Internal(ObjectHigh + 2);
            if (obj0 != null && obj1 != null && obj2 != null)
            {
                byte[] bytes = new byte[MaxReadErrors];

                UInt32 value0 = obj0.GetValue<UInt32>();
                bytes[0] = (byte)(value0 >> 24);
                bytes[1] = (byte)(value0 >> 16);
                bytes[2] = (byte)(value0 >> 8);
                bytes[3] = (byte)(value0);

                UInt32 value1 = obj1.GetValue<UInt32>();
                bytes[4] = (byte)(value1 >> 24);
                bytes[5] = (byte)(value1 >> 16);
                bytes[6] = (byte)(value1 >> 8);
                bytes[7] = (byte)(value1);

                UInt32 value2 = obj2.GetValue<UInt32>();
                bytes[8] = (byte)(value2 >> 8);
                bytes[9] = (byte)(value2);

                return new ASCIIEncoding().GetString(bytes);
            }

            return null;
        }

        /// <summary>
        /// Inverse of ConvertToIntegerArray: the words are laid out as bytes, each group of four is
        /// reversed, and decoding stops at the first zero byte. Example: 0x41420000 yields "AB".
        /// </summary>
        private string ConvertToString(int[] data)
        {
            var byteCount = Buffer.ByteLength(data);
            byte[] bytes = new byte[byteCount];
            Buffer.BlockCopy(data, 0, bytes, 0, byteCount);

            ReverseByteOrder(bytes);

            byte[] bytes2 = bytes.TakeWhile(x => x != 0).ToArray();
            return System.Text.Encoding.ASCII.GetString(bytes2);
        }

        /// <summary>
        /// Writes the name element by element through the pointer/data object pair. The element
        /// count is the pointer object's MaxValue capped at 60, so words beyond that count are
        /// dropped. The loop stops right after the first 0 word is written; a name that fills every
        /// element gets no 0 word. Example: "dev-1" packs into two words, so with room for three or
        /// more elements the writes are two data words and one 0.
        /// </summary>
        private void WriteProfinetDevicename(ComObjectType pointerId, ComObjectType dataId, string value)
        {
            int arraySize = Math.Min((int)ReadComObjectFromController_Internal(pointerId).MaxValue, 60);        // max. profinet_device name length is 60 'needless' chars are cut away
            int[] intArray = ConvertToIntegerArray(value);
            for (int i = 0; i < arraySize; i++)
            {
                int dataValue = i < intArray.Count() ? intArray[i] : 0;
                WriteComObject(pointerId, i, dataId, dataValue);
                if (dataValue == 0)
                    break;      // terminating string 0 found in value
            }
            Get(ComObjectType.PROFINETDEVICENAME).SetValue(value, false);
            RaiseComObjectChangedEvent(ComObjectType.PROFINETDEVICENAME);
            RaiseComObjectChangedEvent(dataId);
        }

        /// <summary>
        /// Reads elements until the first 0 word or the capped element count. Unread elements stay
        /// 0, which ConvertToString treats as the end of the text.
        /// </summary>
        private string ReadProfinetDevicename(ComObjectType pointerId, ComObjectType dataId)
        {
            int[] data = new int[Math.Min((uint)ReadComObjectFromController_Internal(pointerId).iMaxValue, 60)]; // max. profinet_device name length is 60
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.GetComObjectValue<int>(pointerId, i, dataId);
                if (data[i] == 0)
                    break;
            }
            return ConvertToString(data);
        }
        /// <summary>
        /// Cancels common factors of Num and Div in place: first shared factors of 2, then odd
        /// divisors from 3 while the divider stays below a third of the running limit. Example:
        /// 300/1000 halves to 75/250; 5 then divides twice to give 3/10, the limit falls to 3, and
        /// the loop ends.
        /// </summary>
        private static void Reduce(ref int Num, ref UInt32 Div)
        {
            while (((Num & 0x01) == 0) && ((Div & 0x01) == 0))
            {
                Num = Num >> 1;
                Div = Div >> 1;
            };
            int divider;
            int limit = (int)(Math.Min(Num, Div));
            for (divider = 3; divider < (limit / 3.0); divider += 2)
            {
                while (((Num % divider) == 0) && ((Div % divider) == 0))
                {
                    Num /= divider;
                    Div /= (uint)divider;
                    limit /= divider;
                }
            };
        }

        /// <summary>
        /// Multiplies CANAbtrieb and Decimals by a factor chosen by PositionUnits: 65536 for 192, 1
        /// for 193, 360 for 65, and FeedConstant for 1 and 2, where the result is truncated to int.
        /// Any other code returns 1. Example: 192 with CANAbtrieb 1 and Decimals 1000 gives
        /// 65536000.
        /// </summary>
        private static UInt32 GetCANDivisor(int PositionUnits, UInt32 CANAbtrieb, int Decimals, double FeedConstant)
        {
            Int64 Table = 1;

            switch (PositionUnits)
            {
                case 192: // UINT: U
                    Table = Table * 65536 * CANAbtrieb * Decimals;
                    break;
                case 193: // UINT: Komma
                    Table = Table * CANAbtrieb * Decimals;
                    break;
                case 65: // UINT: Grad
                    Table = Table * 360 * CANAbtrieb * Decimals;
                    break;
                case 1: // mm
                    Table = (int)(Table * FeedConstant * CANAbtrieb * Decimals); break;
                case 2: // Zoll
                    Table = (int)(Table * FeedConstant * CANAbtrieb * Decimals); break;
            }
            return (UInt32)Table;
        }
        /// <summary>
        /// Returns two factors whose ratio is 10^-decimalPlaces, with the divisor never below 1000.
        /// Example: decimalPlaces 1 gives numFactor 100 and divFactor 1000; decimalPlaces 4 gives 1
        /// and 10000.
        /// </summary>
        private static void GetCANFactors(int decimalPlaces, out int numFactor, out int divFactor)
        {
            numFactor = 1;
            divFactor = (int)System.Math.Pow(10, decimalPlaces);
            int times = 3 - decimalPlaces;
            if (times > 0)
            {
                numFactor = (int)System.Math.Pow(10, times);

                divFactor = divFactor * numFactor;
            }
        }
        /// <summary>
        /// Turns FeedConstant into a fraction by multiplying by ten until it has no fractional part
        /// or the divisor reaches 100000000, then reduces the result. Example: 0.75 becomes 75/100,
        /// which Reduce makes 3/4.
        /// </summary>
        private static void GetNumDivfromFeedConstant(double FeedConstant, ref int Num, ref UInt32 Div)
        {
            UInt32 Divs = 1;
            while (((int)FeedConstant != FeedConstant) && (Divs < 100000000))
            {
                Divs *= 10;
                FeedConstant *= 10;
            };
            int numc = (int)FeedConstant;
            Reduce(ref numc, ref Divs);
            Num = numc;
            Div = Divs;
        }
        /// <summary>
        /// Applies Min/Max limits from an embedded XML resource to the matching objects; IDs not in
        /// ComObjects are ignored. Any exception is logged with code 12 and not rethrown, so limits
        /// applied before the failure stay in place.
        /// </summary>
        private void LoadDefaultMinMaxValue()
        {
            Assembly resource = this.GetType().Assembly;
            try
            {
                using (Stream stream = resource.GetManifestResourceStream("lanlaNia.DefaultMinMax.xml"))
                {
                    ComObjectMinMax minMaxcomobj = ComObjectMinMax.DeserializeFromXML(stream);
                    foreach (ComObjectMinMax.MinMaxInfo minMaxInfoItem in minMaxcomobj.ComObjects)
                    {
                        if (ComObjects.ContainsKey(minMaxInfoItem.ID))
                        {
                            ComObject comobject = ComObjects[minMaxInfoItem.ID];
                            if (comobject != null)
                            {
                                comobject.SetMinMax(minMaxInfoItem.Min, minMaxInfoItem.Max);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogEvent("Loading default Min/Max file failed", 12, item.Shared.Logger.LogType.Exception, ex);
            }
        }

        /// <summary>
        /// Replaces itemProducts with the embedded default product list. On any exception the error
        /// is logged with code 13 and itemProducts keeps its previous value.
        /// </summary>
        private void ReadDefaultProductDataFile()
        {
            Assembly resource = this.GetType().Assembly;
            try
            {
                using (Stream stream = resource.GetManifestResourceStream("lanlaNia.itemProductList.xml"))
                {
                    itemProducts = itemProductData.DeserializeFromXML(stream);
                }
            }
            catch (System.Exception ex)
            {
                LogEvent("Loading default ProductData file failed", 13, item.Shared.Logger.LogType.Exception, ex);
            }
        }

        /// <summary>
        /// Replaces the product lists with whatever itemProductsLoader.Load returns.
        /// </summary>
        private void LoadProductDataFile()
        {
            itemProducts = itemProductsLoader.Load();
        }

        /// <summary>
        /// Appends entries from five optional custom XML files to the matching product lists; a
        /// file that yields null is skipped. Entries are added, not merged, so a second call lists
        /// them twice. itemProducts must already be set.
        /// </summary>
        private void ReadCustomHardwareFiles()
        {
            itemProductData customfiles = itemProductData.DeserializeFromXML("CustomLinearUnit.xml");
            if (customfiles != null)
            {
                itemProducts.LinearUnitList.AddRange(customfiles.LinearUnitList);
            }

            customfiles = itemProductData.DeserializeFromXML("CustomMotor.xml");
            if (customfiles != null)
            {
                itemProducts.MotorList.AddRange(customfiles.MotorList);
            }

            customfiles = itemProductData.DeserializeFromXML("CustomGearbox.xml");
            if (customfiles != null)
            {
                itemProducts.GearboxUnitList.AddRange(customfiles.GearboxUnitList);
            }

            customfiles = itemProductData.DeserializeFromXML("CustomTempSensor.xml");
            if (customfiles != null)
            {
                itemProducts.SensorList.AddRange(customfiles.SensorList);
            }

            customfiles = itemProductData.DeserializeFromXML("CustomLimitSwitch.xml");
            if (customfiles != null)
            {
                itemProducts.LimitSwitchList.AddRange(customfiles.LimitSwitchList);
            }


        }
        /// <summary>
        /// Reads the name, serial number and product numbers first, lets the product records set
        /// the dependent objects, and only then derives the feed and torque constants from the
        /// objects. Each quotient takes the first value read, at least 1, over the second, with 0
        /// replaced by 1. Example: POSDIVISOR 100 with POSNUMERATOR 1 gives TotalFeedConstant 100,
        /// and so does POSNUMERATOR 0.
        /// </summary>
        private void InitializeComObjectsFromControllersProductNumbers()
        {
            ReadILMUIdentification();
            ReadComObjectFromController_Internal(ComObjectType.SERIALNUMBER);
            int prodno_lmu = this.GetComObjectValue<int>(ComObjectType.PRODNOLINEARUNIT);

            int prodno_motor = this.GetComObjectValue<int>(ComObjectType.PRODNOMOTOR);
            int prodno_gearbox = this.GetComObjectValue<int>(ComObjectType.PRODNOGEARBOX);
            int prodno_tempsensor = this.GetComObjectValue<int>(ComObjectType.PRODNOTEMPSENSOR);
            int prodno_limitswitch = this.GetComObjectValue<int>(ComObjectType.PRODNOLIMITSWITCH);
            InitializeComObjectsFromCurrentProductNumbers(prodno_lmu, prodno_motor, prodno_gearbox, prodno_tempsensor, prodno_limitswitch);

            UInt32 div = this.GetComObjectValue<UInt32>(ComObjectType.POSDIVISOR);
            int num = this.GetComObjectValue<int>(ComObjectType.POSNUMERATOR);
            TotalFeedConstant = Math.Max(1, div) / (num == 0 ? 1 : (double)num);

            // Here CANFEEDCONSTANTNUMERATOR supplies the dividend and CANFEEDCONSTANTDIVISOR the
            // divisor, the reverse of the position pair above.
            UInt32 canDiv = this.GetComObjectValue<UInt32>(ComObjectType.CANFEEDCONSTANTNUMERATOR);
            UInt32 canNum = this.GetComObjectValue<UInt32>(ComObjectType.CANFEEDCONSTANTDIVISOR);
            CANFeedConstant = Math.Max(1, canDiv) / (canNum == 0 ? 1 : (double)canNum);

            int PNum = this.GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR);
            int PDiv = this.GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR);
            ProfibusFeedConstant = Math.Max(1, PNum) / (PDiv == 0 ? 1 : (double)PDiv);

            TorqueConstant = this.GetComObjectValue<double>(ComObjectType.TORQUECONSTANT);
        }

        /// <summary>
        /// Gearbox and linear unit load before the motor, so the speed and current limits
        /// recomputed in LoadMotorData already see the gearbox and linear-unit state left by the
        /// first two loads.
        /// </summary>
        private void InitializeComObjectsFromCurrentProductNumbers(int prodno_lmu, int prodno_motor, int prodno_gearbox, int prodno_tempsensor, int prodno_limitswitch)
        {
            LoadGearboxData(prodno_gearbox);
            LoadLinearMotionUnitData(prodno_lmu);
            LoadMotorData(prodno_motor);
            LoadTempSensorData(prodno_tempsensor);
            LoadLimitSwitchData(prodno_limitswitch);
        }
        /// <summary>
        /// Takes the motor's MaximumSpeed times TotalFeedConstant over 60, truncated to an integer,
        /// and the linear unit's MaximumSpeed. With both products known the smaller wins; with one
        /// known that one is used; with neither the result is 100. Example: 3000 × 10 / 60 = 500
        /// against a unit limit of 400 gives 400.
        /// </summary>
        private double CalculateDrehzahlgrenze()
        {
            var motorSpeedLimit = (int)(CurrentMotor.MaximumSpeed * TotalFeedConstant / 60);
            var ILMUSpeedLimit = CurrentILMU.MaximumSpeed;
            double limit = 100;
            if (CurrentMotor.ProductNumbers.Count != 0 && CurrentILMU.ProductNumbers.Count != 0)
                limit = Math.Min(motorSpeedLimit, ILMUSpeedLimit);
            else if (CurrentILMU.ProductNumbers.Count != 0)
                limit = ILMUSpeedLimit;
            else if (CurrentMotor.ProductNumbers.Count != 0)
                limit = motorSpeedLimit;
            return limit;
        }
        /// <summary>
        /// Caps the motor current so its torque stays within the linear unit's maximum torque
        /// divided by the gear reduction. Example: 20 / 5 = 4; a 10 A motor with torque constant
        /// 0.5 would give 5, so the cap is 4 / 0.5 = 8 A. A torque limit of 0 or less leaves
        /// MaximumCurrent_A unchanged.
        /// </summary>
        private double CalculateMotorMaxCurrent()
        {
            double torqueLimit = CurrentILMU.MaximumTorque/CurrentGearbox.GearReduction;
            double motorMaxCurrent = CurrentMotor.MaximumCurrent_A;
            if (torqueLimit > 0 && (motorMaxCurrent * CurrentMotor.TorqueConstant) > torqueLimit)
            {
                motorMaxCurrent = torqueLimit/CurrentMotor.TorqueConstant;
            }
            return motorMaxCurrent;
        }
        /// <summary>
        /// With CanGoUp false, a limit is replaced only when the new value is tighter than the one
        /// in CurrentMotor: lower for the positive limit, higher for the negative one.
        /// DURCHDREHSCHUTZ is always set to 1.1 times the limit, for example 440 for 400. All three
        /// events are raised even when a limit was not set.
        /// </summary>
        private void SetDrehzahlGrenze(bool CanGoUp = true)
        {
            var drehzahl = CalculateDrehzahlgrenze();
            if (CanGoUp || CurrentMotor.DrehzahlgrenzePositiv > drehzahl)
                Set(ComObjectType.DREHZAHLGRENZEPOSITIV, drehzahl);
            if (CanGoUp || CurrentMotor.DrehzahlgrenzeNegativ < -drehzahl)
                Set(ComObjectType.DREHZAHLGRENZENEGATIV, -drehzahl);
            Set(ComObjectType.DURCHDREHSCHUTZ, drehzahl * 1.1);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZEPOSITIV);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZENEGATIV);
            RaiseComObjectChangedEvent(ComObjectType.DURCHDREHSCHUTZ);

        }
        /// <summary>
        /// Keeps the nominal current at least 0.1 below the maximum: with a maximum of 8, any
        /// nominal value above 7.9 becomes 7.9.
        /// </summary>
        private void SetMotorMaxCurrent()
        {
            var motorMaxCurrent = CalculateMotorMaxCurrent();
            Set(ComObjectType.MOTORMAXCURRENT, motorMaxCurrent);
           if (Get(ComObjectType.MOTORNOMINALCURRENT).GetValue<double>() > (motorMaxCurrent - 0.1))
                   Set(ComObjectType.MOTORNOMINALCURRENT, motorMaxCurrent - 0.1);

            RaiseComObjectChangedEvent(ComObjectType.MOTORMAXCURRENT);
            RaiseComObjectChangedEvent(ComObjectType.MOTORNOMINALCURRENT);
        }


        /// <summary>
        /// Same rules as SetDrehzahlGrenze, but each value is sent with WriteComObject.
        /// </summary>
        private void WriteDrehzahlGrenze(bool CanGoUp = true)
        {
            var drehzahl = CalculateDrehzahlgrenze();
            if(CanGoUp || CurrentMotor.DrehzahlgrenzePositiv > drehzahl)
                WriteComObject(ComObjectType.DREHZAHLGRENZEPOSITIV, drehzahl);
            if(CanGoUp || CurrentMotor.DrehzahlgrenzeNegativ < -drehzahl)
                WriteComObject(ComObjectType.DREHZAHLGRENZENEGATIV, -drehzahl);
            WriteComObject(ComObjectType.DURCHDREHSCHUTZ, drehzahl * 1.1);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZEPOSITIV);
            RaiseComObjectChangedEvent(ComObjectType.DREHZAHLGRENZENEGATIV);
            RaiseComObjectChangedEvent(ComObjectType.DURCHDREHSCHUTZ);

        }
        /// <summary>
        /// Same rules as SetMotorMaxCurrent, but values are sent with WriteComObject and the
        /// nominal current is read with GetComObjectValue.
        /// </summary>
        private void WriteMotorMaxCurrent()
        {
            var motorMaxCurrent = CalculateMotorMaxCurrent();
            WriteComObject(ComObjectType.MOTORMAXCURRENT, motorMaxCurrent);
            if (this.GetComObjectValue<double>(ComObjectType.MOTORNOMINALCURRENT) > (motorMaxCurrent - 0.1))
                WriteComObject(ComObjectType.MOTORNOMINALCURRENT, motorMaxCurrent - 0.1);
            RaiseComObjectChangedEvent(ComObjectType.MOTORMAXCURRENT);
            RaiseComObjectChangedEvent(ComObjectType.MOTORNOMINALCURRENT);
        }
        /// <summary>
        /// For a known product number, the motor data is applied, the limits are recomputed and
        /// they are copied back into CurrentMotor. For an unknown one, only MotorChanged is raised,
        /// with null. CalculateMotorData raises MotorChanged itself, before the limits are
        /// recomputed.
        /// </summary>
        private void LoadMotorData(int MotorProductNumber)
        {
            MotorData data = GetMotorData(MotorProductNumber);
            if (data != null)
            {
                CalculateMotorData(data);
                SetDrehzahlGrenze();
                SetMotorMaxCurrent();

                UpdateCurrentMotorObject();
            }
            else
                MotorChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Copies the computed limits and currents from the objects into CurrentMotor;
        /// SetDrehzahlGrenze and WriteDrehzahlGrenze compare against these when CanGoUp is false.
        /// </summary>
        private void UpdateCurrentMotorObject()
        {
            CurrentMotor.DrehzahlgrenzePositiv  = Get(ComObjectType.DREHZAHLGRENZEPOSITIV).GetValue<double>();
            CurrentMotor.DrehzahlgrenzeNegativ = Get(ComObjectType.DREHZAHLGRENZENEGATIV).GetValue<double>();
            CurrentMotor.Durchdrehschutz = Get(ComObjectType.DURCHDREHSCHUTZ).GetValue<double>();
            CurrentMotor.CalculatedMaximumCurrent_A = Get(ComObjectType.MOTORMAXCURRENT).GetValue<double>();
            CurrentMotor.CalculatedNominalCurrent_A = Get(ComObjectType.MOTORNOMINALCURRENT).GetValue<double>();
        }
        /// <summary>
        /// Sends a motor record's parameters, encoder setup and temperature bits to the controller.
        /// Returns true when the actual-position encoder selection differs from the value read
        /// before any encoder write. "X2A" and unknown encoders select 1, "X2B" selects 2 and "X10"
        /// selects 3. MotorChanged receives a clone of CurrentMotor after it is refreshed.
        /// </summary>
        private bool WriteMotorData(MotorData data)
        {

            CurrentMotor = data.Clone();            // save data for later reference ...
            // A record with no product numbers makes FirstOrDefault yield 0, so 0 is written.
            WriteComObject(ComObjectType.PRODNOMOTOR, data.ProductNumbers.FirstOrDefault());
            WriteComObject(ComObjectType.POLEPAIRS, data.PolePairs);
            WriteComObject(ComObjectType.MOTORMAXCURRENT, data.MaximumCurrent_A);
            WriteComObject(ComObjectType.MOTORNOMINALCURRENT, data.NominalCurrent_A);
            WriteComObject(ComObjectType.TORQUECONSTANT, data.TorqueConstant);
            WriteComObject(ComObjectType.RESOLVEROFFSET, data.AngleEncoderOffset);
            WriteComObject(ComObjectType.TEMPSCHWELLE, data.AnalogTemperatureLimit);
            WriteComObject(ComObjectType.TEMPWARNSCHWELLE, data.MotorTemperatureWarning);
            WriteComObject(ComObjectType.CURRENTGAIN, data.CurrentGain);
            WriteComObject(ComObjectType.CURRENTTIME, data.CurrentTime);
            WriteComObject(ComObjectType.SPEEDACTUALFILTER, data.SpeedFilter);
            WriteComObject(ComObjectType.MOTOR_PHASEORDER, data.Direction ? 1 : 0);

                uint oldEncoder = this.GetComObjectValue<UInt32>(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION);
                uint newEncoder;
            // The comparisons are exact and case-sensitive, so for example "x2a" falls through to
            // the last branch.
            if (data.AngleEncoder == "X2A")
            {
                newEncoder = 1;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 5);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 1);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 1);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2A, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2A, 1);
            }
            else if (data.AngleEncoder == "X2B")
            {
                newEncoder = 2;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 6);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 2);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 2);
                WriteComObject(ComObjectType.RESOLVER_RESOLUTION, 16);
                WriteComObject(ComObjectType.HALL_OFFSET, 0.0);
                WriteComObject(ComObjectType.HALL_PHASEORDER, data.Direction ? 1 : 0);
                WriteComObject(ComObjectType.RESOLVER_SETUP, 0x01000091);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X2B, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X2B, 1);
                UInt32 oldconfigword225 = this.GetComObjectValue<UInt32>(ComObjectType.CONFIGWORD225);
                // Clears only bit 0x0100 of CONFIGWORD225 and keeps the other bits as read.
                UInt32 newconfigword225 = oldconfigword225 & ~(UInt32)0x0100;
                WriteComObject(ComObjectType.CONFIGWORD225, newconfigword225);

            }
            else if (data.AngleEncoder == "X10")
            {
                newEncoder = 3;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 6);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 3);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 4);
                WriteComObject(ComObjectType.RESOLVER_NUMERATOR_X10, 1);
                WriteComObject(ComObjectType.RESOLVER_DENOMINATOR_X10, 1);
            }
            else
            {
                newEncoder = 1;
                WriteComObject(ComObjectType.RESOLVER_ENABLING, 5);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, 1);
                WriteComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, 1);
            }


            TorqueConstant = data.TorqueConstant;

            UInt32 iohValue = this.GetComObjectValue<UInt32>(ComObjectType.IOHCONTROLBITS);
            // The mask clears bits 0x10, 0x40 and 0x80 and keeps all others. Each bit is then set
            // again from the record: 0x10 when DigitalTemperatureType is false, 0x40 for
            // AnalogTemperature, 0x80 for DigitalTemperature.
            iohValue = iohValue & 0xffffff2f;

            if (!data.DigitalTemperatureType)
                iohValue = iohValue | 0x10;
            if (data.AnalogTemperature == true)
                iohValue = iohValue | 0x40;
            if (data.DigitalTemperature == true)
                iohValue = iohValue | 0x80;
            WriteComObject(ComObjectType.IOHCONTROLBITS, iohValue);

            UpdateCurrentMotorObject();

            MotorChanged?.Invoke(this, CurrentMotor.Clone());

            return newEncoder != oldEncoder;
        }

        /// <summary>
        /// Applies a subset of WriteMotorData's parameters and the same temperature bits through
        /// Set. It skips the product number, currents, gain, time, filter and encoder setup, and
        /// raises MotorChanged with a clone.
        /// </summary>
        private void CalculateMotorData(MotorData data)
        {
            CurrentMotor = data.Clone();            // save data for later reference ...
            Set(ComObjectType.POLEPAIRS, data.PolePairs);
            Set(ComObjectType.TORQUECONSTANT, data.TorqueConstant);
            Set(ComObjectType.RESOLVEROFFSET, data.AngleEncoderOffset);
            Set(ComObjectType.TEMPSCHWELLE, data.AnalogTemperatureLimit);
            Set(ComObjectType.TEMPWARNSCHWELLE, data.MotorTemperatureWarning);
            Set(ComObjectType.MOTOR_PHASEORDER, data.Direction ? 1 : 0);

            TorqueConstant = data.TorqueConstant;

            UInt32 iohValue = this.GetComObjectValue<UInt32>(ComObjectType.IOHCONTROLBITS);
            iohValue = iohValue & 0xffffff2f;
            if (!data.DigitalTemperatureType)
                iohValue = iohValue | 0x10;
            if (data.AnalogTemperature == true)
                iohValue = iohValue | 0x40;
            if (data.DigitalTemperature == true)
                iohValue = iohValue | 0x80;
            Set(ComObjectType.IOHCONTROLBITS, iohValue);
            MotorChanged?.Invoke(this, CurrentMotor.Clone());
        }

        /// <summary>
        /// For a known product number, the gearbox data is applied, the limits are recomputed and
        /// CurrentMotor's limit fields are refreshed, since the current cap depends on the gear
        /// reduction. An unknown one only raises GearboxChanged, with null.
        /// </summary>
        private void LoadGearboxData(int GearboxProductNumber)
        {
            GearboxUnitData data = GetGearboxUnitData(GearboxProductNumber);
            if (data != null)
            {
                CalculateGearboxUnitData(data);
                SetDrehzahlGrenze();
                SetMotorMaxCurrent();
                UpdateCurrentMotorObject();
            }
            else
                GearboxChanged?.Invoke(this, null);
        }
        private void UpdateCurrentGearboxObject()
        {

        }

        /// <summary>
        /// Stores the gearbox before recalculating and writing the feed constant, then updates the
        /// motion objects and passes a clone of CurrentGearbox to GearboxChanged.
        /// </summary>
        private void WriteGearboxUnit(GearboxUnitData data)
        {
            CurrentGearbox = data.Clone();
            WriteComObject(ComObjectType.PRODNOGEARBOX, data.ProductNumbers.FirstOrDefault());
            CalculateTotalFeedConstant();
            WriteTotalFeedConstant();

            UpdateMotionObjects();
            GearboxChanged?.Invoke(this, CurrentGearbox.Clone());
        }
    }
}
