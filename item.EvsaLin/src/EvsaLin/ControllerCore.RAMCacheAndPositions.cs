using System;
using System.Collections.Concurrent;

using item.Products;
using item.Shared.Science;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;
using item.Shared.OS;

namespace item.EvsaLin
{
    /// <summary>
    /// This class bundles all functionality related to the i.L.M.U.
    /// </summary>
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        /// <summary>
        /// Writes a com-object value using a index-combination
        /// </summary>
        /// <param name="ObjectIndex">ComObject where to write index to</param>
        /// <param name="index">Index to be written</param>
        /// <param name="ObjectType">ComObject which holds information about how to write the actual value</param>
        /// <param name="value">Value to write</param>
        /// <returns>OK if object has been set successfully, NoWrite_UnknownError if ObjectType was unknown, the write error otherwise.</returns>
        public LogErrorCodes WriteComObject(ComObjectType ObjectIndex, int index, ComObjectType ObjectType, object value)
        {

            // The index write and the value write must stay under one lock, because another thread
            // moving the pointer between them would make the value land on the wrong entry.
            lock (PointerAccessLocker)
            {

                // check if object index and get pointer type and value to write
                if (ComObjects.ContainsKey(ObjectIndex))
                {
                    // A failed index write aborts before the value is written, so a value never
                    // goes to a stale pointer target.
                    LogErrorCodes Error = WriteComObject(ComObjects[ObjectIndex], index);
                    if (Error != LogErrorCodes.OK)
                        return Error;
                }

                // write to com object
                if (ComObjects.ContainsKey(ObjectType))
                {
                    // Enums are boxed as object, so they are unboxed to int here; other values go
                    // through the object overload.
                    if (value is Enum)
                    {
                        return WriteComObject(ComObjects[ObjectType], (int)value);
                    }
                    else
                    {
                        return WriteComObject(ComObjects[ObjectType], value);
                    }
                }
            }
            // Reached when ObjectType has no registered com object, even if the index write
            // already succeeded.
            return LogErrorCodes.NoWrite_UnknownError;
        }


        //============================================= RAMCACHE ===============================================================

        /// <summary>
        /// Reads a single value from RAMCACHE asynchronously.
        /// </summary>
        /// <param name="Index">Cache index to read.</param>
        /// <returns></returns>
        public async Task<uint?> ReadRAMCacheAsync(int Index)
        {
            return await TaskConverter.ToTaskAsync<uint?>(() => ReadRAMCache(Index)).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads a single value from RAMCACHE, requesting it from controller if it is not cached yet.
        /// </summary>
        /// <param name="Index">Cache index to read.</param>
        /// <returns>Value at index, null if index is out of range or controller has no RAMCACHE.</returns>
        public uint? ReadRAMCache(int Index)
        {
            // Only the BL series has a RAMCACHE. A negative Index is not rejected here and would
            // fail on the array access.
            if ((Index >= MAXRAMCACHE) || (CurrentController.Series != "BL"))
                return null;

            // serve from local cache
            if (LastCachedRAMIndex >= Index)
                return RAMArea[Index];

            // request from controller
            RAMArea[Index] = this.GetComObjectValue<uint>(ComObjectType.RAMIndex, Index, ComObjectType.RAMRead);
            // Values fetched one at a time are stored but do not advance LastCachedRAMIndex, so
            // they are requested again on every read above that index.
            return RAMArea[Index];
        }

        /// <summary>
        /// Reads a contigous series of values from the local RAMCACHE.
        /// </summary>
        /// <param name="Index">First cache index to read.</param>
        /// <param name="Count">Amount of values to read.</param>
        /// <returns>Values read, null if not all of them are cached.</returns>
        public uint[] ReadRAMCache(int Index, int Count)
        {
            // All requested entries must lie at or below LastCachedRAMIndex. A Count of 0 passes
            // whenever Index - 1 is cached and returns an empty array.
            if ((LastCachedRAMIndex < Index + Count - 1) || (Index + Count > MAXRAMCACHE) || (CurrentController.Series != "BL"))
                return null;

            uint[] values = new uint[Count];
            Array.Copy(RAMArea, Index, values, 0, Count);
            return values;
        }

        /// <summary>
        /// Returns the complete local RAMCACHE.
        /// </summary>
        /// <returns>Whole cache, null if it is not cached completely.</returns>
        public uint[] ReadRAMCache()
        {
            if ((LastCachedRAMIndex < MAXRAMCACHE - 1) || (CurrentController.Series != "BL"))
                return null;

            // The live array is returned, not a copy, so callers writing into it change the local
            // cache.
            return RAMArea;
        }

        /// <summary>
        /// Writes a contigous series of values to RAMCACHE asynchronously.
        /// </summary>
        /// <param name="SrcBuffer">Which data to write to controller.</param>
        /// <param name="TgtIndex">At which cache index to write.</param>
        /// <param name="Count">Amount of values to write.</param>
        /// <param name="SrcIndex">Start index on source buffer.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> WriteRAMCacheAsync(uint[] SrcBuffer, int TgtIndex, int Count, int SrcIndex = 0)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WriteRAMCache(SrcBuffer, TgtIndex, Count, SrcIndex)).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes a contigous series of values to RAMCACHE at given positions without changing RAMCACHE Index Pointer.
        /// </summary>
        /// <param name="SrcBuffer">Which data to write to controller.</param>
        /// <param name="TgtIndex">At which cache index to write.</param>
        /// <param name="Count">Amount of values to write.</param>
        /// <param name="SrcIndex">Start index on source buffer.</param>
        /// <returns></returns>
        public LogErrorCodes WriteRAMCache(uint[] SrcBuffer, int TgtIndex, int Count, int SrcIndex = 0)
        {
            if (CurrentController.Series != "BL")
                return LogErrorCodes.NoWrite_ObjectNotFound;

            LogErrorCodes Error = LogErrorCodes.OK;
            for (int offset = 0; offset < Count; offset++)
            {
                int cacheIndex = TgtIndex + offset;
                // Stops at the first index past the cache end; entries before it have already been
                // written and the partial result is lost in this return code.
                if (cacheIndex >= MAXRAMCACHE)
                    return LogErrorCodes.NoWrite_ObjectNotFound;

                uint value = SrcBuffer[SrcIndex + offset];
                LogErrorCodes writeResult = WriteComObject(ComObjectType.RAMIndex, cacheIndex, ComObjectType.RAMRead, value);
                // Errors are merged so one failing entry does not stop the rest; only entries
                // written successfully update the local copy.
                ExecuteAndMergeError(ref Error, writeResult);

                // keep local cache in sync
                if (writeResult == LogErrorCodes.OK)
                    RAMArea[cacheIndex] = value;
            }
            return Error;
        }

        /// <summary>
        /// Deletes the RAMCACHE.
        /// </summary>
        /// <returns></returns>
        public LogErrorCodes DeleteRAMCache()
        {
            // Only the local copy is dropped; nothing is sent to the controller.
            LastCachedRAMIndex = -1;
            RAMArea = new uint[MAXRAMCACHE];
            return LogErrorCodes.OK;
        }

        //============================================= POSITIONS ==============================================================

        /// <summary>
        /// Commits positioning data to positioning area at given index asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Index where position should be written to.</param>
        /// <param name="PositionData">Position data to write.</param>
        /// <param name="sic">Skips missing endpos check for formulae.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> WritePositionDataAsync(int PositionIndex, PositionInfo PositionData, bool sic = false)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WritePositionData(PositionIndex, PositionData, sic)).ConfigureAwait(false);
        }

        /// <summary>
        /// Commits positioning data to positioning area at given index.
        /// </summary>
        /// <param name="PositionIndex">Index where position should be written to.</param>
        /// <param name="data">Position data to write.</param>
        /// <param name="sic">Skips missing endpos check for formulae.</param>
        /// <returns></returns>
        public LogErrorCodes WritePositionData(int PositionIndex, PositionInfo data, bool sic = false)
        {
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                // The local cache is updated before any controller write, so it keeps the new data
                // even if later writes fail; the endpos substitution below also lands in the
                // cached object because it is the same reference.
                PositionData[PositionIndex] = data;

                // avoid missing endpos
                if (!sic && data.Endpos == 0)
                    data.Endpos = 0.001;

                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD, data.Controlword));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCURRENTGAIN, data.CurrentGain));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSUCCESSOR, data.Successor));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDH, data.Endpos));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSPEED, data.Speed));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDSPEED, data.Endspeed));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONACCEL, data.Accel));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONDECEL, data.Decel));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONRESTWEGTRIGGER, data.TriggerRemainingDistance));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONRESTZEITTRIGGER, data.TriggerRemainingTime));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONANFAHRVERZOEGERUNG, data.StartDelay));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONRUCKFREI, data.JerkFree));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD2, data.Controlword2));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONDREHMOMENTSCHWELLE, data.TorqueThreshold));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONTOLERANZZEIT, data.ToleranceTime));
                ExecuteAndMergeError(ref Error, WritePositionNameToController(data.Name));

                // mark as read, with randomized cache lifetime
                data.Index = PositionIndex;
                // The cache expiry is set into the future by a random number of minutes below half
                // of CacheValidIntervalInMins, or below the full interval for an invalid position,
                // so positions written together do not all expire at once. With an interval of 10,
                // a valid position gets 0 to 4 extra minutes, an invalid one 0 to 9.
                data.LastReadCompletely = DateTime.UtcNow + TimeSpan.FromMinutes(rand.Next((int)(0.5 * CacheValidIntervalInMins * (data.IsInvalid ? 2 : 1))));
                data.LastReadSuccessor = DateTime.UtcNow;
                data.LastReadEndpos = DateTime.UtcNow;
            }
            // The event gets a clone, and is raised outside the lock so handlers cannot block
            // other pointer users or touch the cached instance.
            PositionChanged?.Invoke(this, data.Clone());
            return Error;
        }

        /// <summary>
        /// Deletes a position asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Positioning to delete.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> DeletePositionAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => DeletePosition(PositionIndex)).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes a position by setting its controlword to 0.
        /// </summary>
        /// <param name="PositionIndex">Positioning to delete.</param>
        /// <returns></returns>
        public LogErrorCodes DeletePosition(int PositionIndex)
        {
            PositionInfo position = null;
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                // The position is replaced by defaults locally and marked as freshly read before
                // the controller is touched, so a failed pointer write still leaves the cache
                // showing a deleted position.
                PositionData[PositionIndex] = PositionInfo.CreateDefault(PositionIndex, CurrentILMU);
                position = PositionData[PositionIndex];
                position.LastReadCompletely = DateTime.UtcNow + TimeSpan.FromMinutes(rand.Next((int)(0.5 * CacheValidIntervalInMins * (position.IsInvalid ? 2 : 1))));
                position.LastReadSuccessor = DateTime.UtcNow;
                position.LastReadEndpos = DateTime.UtcNow;

                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD, position.Controlword));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSUCCESSOR, position.Successor));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDH, position.Endpos));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSPEED, position.Speed));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDSPEED, position.Endspeed));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONACCEL, position.Accel));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONDECEL, position.Decel));
                ExecuteAndMergeError(ref Error, WritePositionNameToController(position.Name));
            }
            PositionChanged?.Invoke(this, position.Clone());
            return Error;
        }

        /// <summary>
        /// Refreshes all positions by increasing/decreasing their endlage value by given offset asynchronously.
        /// </summary>
        /// <param name="Offset">Value to in-/decrease by.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> OffsetAllPositionsAsync(double Offset)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => OffsetAllPositions(Offset)).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes all positions by increasing/decreasing their endlage value by given offset.
        /// </summary>
        /// <param name="Offset">Value to in-/decrease by.</param>
        /// <returns></returns>
        public LogErrorCodes OffsetAllPositions(double Offset)
        {
            LogErrorCodes Error = LogErrorCodes.OK;
            PositionCachePercentage = 0;
            // Positions are counted up to MAXRAMCACHE, the same bound as the RAM cache. The lock
            // is taken per position so other callers can get the pointer between steps.
            for (int positionIndex = 0; positionIndex < MAXRAMCACHE; positionIndex++)
            {
                lock (PointerAccessLocker)
                {
                    ExecuteAndMergeError(ref Error, OffsetPositionPosition(positionIndex, Offset));
                }
                // Progress as a whole percent clamped to 0..100; with 256 entries, index 127 gives
                // 50.
                PositionCachePercentage = Math.Min(100, Math.Max(0, (int)((positionIndex + 1) / (double)MAXRAMCACHE * 100)));
            }

            // persist on controller
            ExecuteAndMergeError(ref Error, SendDeviceCommandToController(IlmuCmd.SaveData));
            return Error;
        }

        /// <summary>
        /// Deletes all positionings asynchronously.
        /// </summary>
        /// <returns></returns>
        public async Task<LogErrorCodes> DeleteAllPositionsAsync()
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => DeleteAllPositions()).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes all positionings by setting controlword, successor and Endlage to 0.
        /// The first position is reset to its defaults instead.
        /// </summary>
        /// <returns></returns>
        public LogErrorCodes DeleteAllPositions()
        {
            LogErrorCodes Error = LogErrorCodes.OK;
            PositionCachePercentage = 0;
            for (int positionIndex = 0; positionIndex < MAXRAMCACHE; positionIndex++)
            {
                PositionInfo position = null;
                lock (PointerAccessLocker)
                {
                    // select position
                    if (WriteComObject(ComObjectType.POSITIONPOINTER, positionIndex) != LogErrorCodes.OK)
                        continue;

                    ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD, 0));
                    ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSUCCESSOR, 0));

                    if (positionIndex == 0)
                    {
                        // Position 0 is reset to defaults instead of cleared; ResetPosition takes
                        // the same lock again, which works because Monitor locks are reentrant,
                        // and raises its own change event.
                        ResetPosition(0);
                    }
                    else
                    {
                        position = GetCachedPosition(positionIndex);
                        position.Controlword = 0;
                        position.Successor = 0;
                        position.Endpos = 0;
                        ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDH, 0d));
                    }
                }

                // Stays null for position 0 and for skipped positions, so no second event is
                // raised for them.
                if (position != null)
                    PositionChanged?.Invoke(this, position.Clone());

                // Same 0..100 progress formula as in OffsetAllPositions.
                PositionCachePercentage = Math.Min(100, Math.Max(0, (int)((positionIndex + 1) / (double)MAXRAMCACHE * 100)));
            }
            return Error;
        }

        /// <summary>
        /// Resets all positions locally.
        /// </summary>
        private void ClearPositionData()
        {
            lock (PointerAccessLocker)
            {
                // Resetting LastCachedPositionIndex to -1 makes all positions count as not cached.
                PositionData.Clear();
                CacheReads = 0;
                LastCachedPositionIndex = -1;
            }
        }


        /// <summary>
        /// Resets a single position on controller asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Position to reset.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> ResetPositionAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => ResetPosition(PositionIndex)).ConfigureAwait(false);
        }

        /// <summary>
        /// Resets a single position on controller.
        /// </summary>
        /// <param name="PositionIndex">Position to reset.</param>
        /// <returns></returns>
        public LogErrorCodes ResetPosition(int PositionIndex)
        {
            PositionInfo position = null;
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                PositionData[PositionIndex] = PositionInfo.CreateDefault(PositionIndex, CurrentILMU);
                position = PositionData[PositionIndex];
                position.LastReadCompletely = DateTime.UtcNow + TimeSpan.FromMinutes(rand.Next((int)(0.5 * CacheValidIntervalInMins * (position.IsInvalid ? 2 : 1))));
                position.LastReadSuccessor = DateTime.UtcNow;
                position.LastReadEndpos = DateTime.UtcNow;

                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                // keep successor and the lower controlword bits
                position.Successor = this.GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR);
                // Successor and controlword are read back from the controller so a reset keeps
                // them, except that only the lowest six controlword bits (mask 0x3F, bits 0 to 5)
                // survive.
                position.Controlword = (PositionControlword)this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
                position.ControlwordInt32 &= 0x3F;
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD, position.ControlwordInt32));

                // Endpos is forced to 0.001 instead of 0, matching the missing-endpos guard used
                // when writing positions.
                position.Endpos = 0.001;
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCURRENTGAIN, position.CurrentGain));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDH, position.Endpos));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSPEED, position.Speed));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDSPEED, position.Endspeed));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONACCEL, position.Accel));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONDECEL, position.Decel));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONRESTWEGTRIGGER, position.TriggerRemainingDistance));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONRESTZEITTRIGGER, position.TriggerRemainingTime));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONANFAHRVERZOEGERUNG, position.StartDelay));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONRUCKFREI, position.JerkFree));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD2, position.Controlword2));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONDREHMOMENTSCHWELLE, position.TorqueThreshold));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONTOLERANZZEIT, position.ToleranceTime));
                ExecuteAndMergeError(ref Error, WritePositionNameToController(position.Name));
            }
            PositionChanged?.Invoke(this, position.Clone());
            return Error;
        }

        /// <summary>
        /// Sets a position on controller to given values asynchronously.
        /// </summary>
        /// <returns></returns>
        public async Task<LogErrorCodes> SetPositionAsync(int PositionIndex, PositioningMode Modus, double Ziel, double Speed, double Accel, double Ruck = 5, int Successor1 = -1, int Successor2 = -1, double EndSpeed = 0)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetPosition(PositionIndex, Modus, Ziel, Speed, Accel, Ruck, Successor1, Successor2, EndSpeed)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets a position on controller to given values.
        /// Controlword is set accordingly.
        /// </summary>
        /// <param name="PositionIndex">Position to use.</param>
        /// <param name="Modus"></param>
        /// <param name="Ziel"></param>
        /// <param name="Speed"></param>
        /// <param name="Accel"></param>
        /// <param name="Ruck"></param>
        /// <param name="Successor1"></param>
        /// <param name="Successor2"></param>
        /// <param name="EndSpeed"></param>
        /// <returns></returns>
        public LogErrorCodes SetPosition(int PositionIndex, PositioningMode Modus, double Ziel, double Speed, double Accel, double Ruck = 5, int Successor1 = -1, int Successor2 = -1, double EndSpeed = 0)
        {
            PositionInfo position = null;
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                position = GetCachedPosition(PositionIndex);

                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                // derive successor behaviour from given successors
                PositionInfo controlwordHelper = new PositionInfo { Controlword = (PositionControlword)this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD) };
                // Both successors given means dynamic mode, one means static, none clears
                // successor mode; the mode bits are set on a helper built from the controlword
                // read back from the controller.
                if (Successor1 >= 0 && Successor2 >= 0)
                    controlwordHelper.SuccessorMode = SuccessorMode.Dynamic;
                else if (Successor1 >= 0 || Successor2 >= 0)
                    controlwordHelper.SuccessorMode = SuccessorMode.Static;
                else
                    controlwordHelper.SuccessorMode = SuccessorMode.None;
                uint controlword = controlwordHelper.ControlwordInt32;

                // apply positioning mode bits
                switch (Modus)
                {
                    case PositioningMode.WPAppendAfterSet:
                        controlword = Bit.Set(controlword, 2);
                        controlword = Bit.Set(controlword, 3);
                        controlword = Bit.Set(controlword, 4);
                        break;
                    case PositioningMode.WPAppendAfterWP:
                        controlword = Bit.Unset(controlword, 2);
                        controlword = Bit.Set(controlword, 3);
                        controlword = Bit.Set(controlword, 4);
                        break;
                    case PositioningMode.WPEndAfterSet:
                        controlword = Bit.Unset(controlword, 2);
                        controlword = Bit.Unset(controlword, 3);
                        controlword = Bit.Unset(controlword, 4);
                        break;
                    case PositioningMode.WPIgnore:
                        controlword = Bit.Unset(controlword, 2);
                        controlword = Bit.Unset(controlword, 3);
                        controlword = Bit.Set(controlword, 4);
                        break;
                    case PositioningMode.WPReplace:
                        controlword = Bit.Set(controlword, 2);
                        controlword = Bit.Unset(controlword, 3);
                        controlword = Bit.Set(controlword, 4);
                        break;
                    case PositioningMode.PosIgnore:
                        controlword = Bit.Unset(controlword, 0);
                        controlword = Bit.Unset(controlword, 1);
                        break;
                    case PositioningMode.PosReplace:
                        controlword = Bit.Set(controlword, 0);
                        controlword = Bit.Unset(controlword, 1);
                        break;
                    case PositioningMode.PosAppend:
                        controlword = Bit.Unset(controlword, 0);
                        controlword = Bit.Set(controlword, 1);
                        break;
                }
                // Assigned, not merged, because this is the first write after the pointer was
                // selected.
                Error = WriteComObject(ComObjectType.POSITIONCONTROLWORD, controlword);
                position.ControlwordInt32 = controlword;

                // avoid missing endpos
                if (Ziel == 0)
                    Ziel = 0.001;

                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDH, Ziel));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSPEED, Speed));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONACCEL, Accel));
                // The acceleration is written as deceleration too, so the ramp is symmetric.
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONDECEL, Accel));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONRUCKFREI, Ruck));
                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONENDSPEED, EndSpeed));
                position.Endpos = Ziel;
                position.Speed = Speed;
                position.Accel = Accel;
                position.Decel = Accel;
                position.JerkFree = Ruck;
                position.Endspeed = EndSpeed;
                position.LastReadEndpos = DateTime.UtcNow;

                // write successors
                if (Successor1 >= 0 || Successor2 >= 0)
                {
                    uint successor;
                    if (Successor1 >= 0 && Successor2 >= 0)
                    {
                        // Successor2 goes into the upper 16 bits and Successor1 into the lower.
                        // Successors 3 and 7 give 0x00070003; values of 65536 or more overlap the
                        // other half.
                        successor = (uint)((Successor2 << 16) + Successor1);
                    }
                    else
                    {
                        // With only one successor given, the current value is read back so the
                        // other half stays unchanged.
                        PositionInfo successorHelper = new PositionInfo { Successor = this.GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR) };
                        if (Successor1 >= 0)
                            successorHelper.Successor1 = (uint)Successor1;
                        else
                            successorHelper.Successor2 = (uint)Successor2;
                        successor = successorHelper.Successor;
                    }
                    ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSUCCESSOR, successor));
                    position.Successor = successor;
                    position.LastReadSuccessor = DateTime.UtcNow;
                }
            }
            PositionChanged?.Invoke(this, position.Clone());
            return Error;
        }

        /// <summary>
        /// Updates the successor of one position on controller and locally asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Position to write to.</param>
        /// <param name="Successor1">Default static successor.</param>
        /// <param name="Successor2">Dynamic successor if stuff occurs.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SetPositionSuccessorsAsync(int PositionIndex, int Successor1 = -1, int Successor2 = -1)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetPositionSuccessors(PositionIndex, Successor1, Successor2)).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the successor of one position on controller and locally.
        /// </summary>
        /// <param name="PositionIndex">Position to write to.</param>
        /// <param name="Successor1">Default static successor.</param>
        /// <param name="Successor2">Dynamic successor if stuff occurs.</param>
        /// <returns></returns>
        public LogErrorCodes SetPositionSuccessors(int PositionIndex, int Successor1 = -1, int Successor2 = -1)
        {
            PositionInfo position = null;
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                position = GetCachedPosition(PositionIndex);

                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                if (Successor1 >= 0 || Successor2 >= 0)
                {
                    uint successor;
                    if (Successor1 >= 0 && Successor2 >= 0)
                    {
                        // Same packing as in SetPosition: Successor2 in the upper 16 bits,
                        // Successor1 in the lower.
                        successor = (uint)((Successor2 << 16) + Successor1);
                    }
                    else
                    {
                        // keep the successor not given
                        PositionInfo successorHelper = new PositionInfo { Successor = this.GetComObjectValue<uint>(ComObjectType.POSITIONSUCCESSOR) };
                        if (Successor1 >= 0)
                            successorHelper.Successor1 = (uint)Successor1;
                        else
                            successorHelper.Successor2 = (uint)Successor2;
                        successor = successorHelper.Successor;
                    }
                    ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONSUCCESSOR, successor));
                    position.Successor = successor;
                    position.LastReadSuccessor = DateTime.UtcNow;
                }
            }
            // The event is raised even when no successor was given and nothing was written.
            PositionChanged?.Invoke(this, position.Clone());
            return Error;
        }

        /// <summary>
        /// Sets one bit for a positioning with given controlword asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Position to update.</param>
        /// <param name="bit">Controlwordbit to toggle.</param>
        /// <param name="IsSet">True if toggle to on, false otherwise.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SetPositionControlwordBitAsync(int PositionIndex, PositionControlword bit, bool IsSet)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetPositionControlwordBit(PositionIndex, bit, IsSet)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets one bit for a positioning with given controlword.
        /// </summary>
        /// <param name="PositionIndex">Position to update.</param>
        /// <param name="bit">Controlwordbit to toggle.</param>
        /// <param name="IsSet">True if toggle to on, false otherwise.</param>
        /// <returns></returns>
        public LogErrorCodes SetPositionControlwordBit(int PositionIndex, PositionControlword bit, bool IsSet)
        {
            PositionInfo position = null;
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                position = GetCachedPosition(PositionIndex);

                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                // Read-modify-write on the controller value, not the cached one, so bits changed
                // on the device stay as they are. A flag value with more than one bit changes all
                // of them together.
                uint controlword = this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
                if (IsSet)
                    controlword |= (uint)bit;
                else
                    controlword &= ~(uint)bit;

                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD, controlword));
                position.ControlwordInt32 = controlword;
            }
            PositionChanged?.Invoke(this, position.Clone());
            return Error;
        }

        /// <summary>
        /// Sets one bit for a positioning with given controlword2 asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Position to update.</param>
        /// <param name="bit">Controlword2bit to toggle.</param>
        /// <param name="IsSet">True if toggle to on, false otherwise.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SetPositionControlword2BitAsync(int PositionIndex, PositionControlword2 bit, bool IsSet)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetPositionControlword2Bit(PositionIndex, bit, IsSet)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets one bit for a positioning with given controlword2.
        /// </summary>
        /// <param name="PositionIndex">Position to update.</param>
        /// <param name="bit">Controlword2bit to toggle.</param>
        /// <param name="IsSet">True if toggle to on, false otherwise.</param>
        /// <returns></returns>
        public LogErrorCodes SetPositionControlword2Bit(int PositionIndex, PositionControlword2 bit, bool IsSet)
        {
            PositionInfo position = null;
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                position = GetCachedPosition(PositionIndex);

                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                // Same read-modify-write as for controlword, applied to controlword2.
                uint controlword2 = this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD2);
                if (IsSet)
                    controlword2 |= (uint)bit;
                else
                    controlword2 &= ~(uint)bit;

                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD2, controlword2));
                position.Controlword2Int32 = controlword2;
            }
            PositionChanged?.Invoke(this, position.Clone());
            return Error;
        }

        /// <summary>
        /// Updates the successor behaviour of one position on controller and locally asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Position to write to.</param>
        /// <param name="mode">Successor behaviour to set.</param>
        /// <returns></returns>
        public async Task<LogErrorCodes> SetPositionSuccessorModeAsync(int PositionIndex, SuccessorMode mode)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => SetPositionSuccessorMode(PositionIndex, mode)).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the successor behaviour of one position on controller and locally.
        /// </summary>
        /// <param name="PositionIndex">Position to write to.</param>
        /// <param name="mode">Successor behaviour to set.</param>
        /// <returns></returns>
        public LogErrorCodes SetPositionSuccessorMode(int PositionIndex, SuccessorMode mode)
        {
            PositionInfo position = null;
            LogErrorCodes Error = LogErrorCodes.OK;
            lock (PointerAccessLocker)
            {
                position = GetCachedPosition(PositionIndex);

                // select position
                if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
                    return LogErrorCodes.NoWrite_ErrorReturned;

                uint controlword = this.GetComObjectValue<uint>(ComObjectType.POSITIONCONTROLWORD);
                // A helper object re-encodes the mode into the controlword read from the
                // controller, leaving the other bits unchanged.
                controlword = new PositionInfo { Controlword = (PositionControlword)controlword, SuccessorMode = mode }.ControlwordInt32;

                ExecuteAndMergeError(ref Error, WriteComObject(ComObjectType.POSITIONCONTROLWORD, controlword));
                position.ControlwordInt32 = controlword;
            }
            PositionChanged?.Invoke(this, position.Clone());
            return Error;
        }

        /// <summary>
        /// Returns position data from local cache or requests it from controller if not available asynchronously.
        /// </summary>
        /// <param name="PositionIndex">Which position to return.</param>
        /// <returns>Returns positioning data. (Default if not existent).</returns>
        public async Task<PositionInfo> ReadPositionAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<PositionInfo>(() => ReadPosition(PositionIndex));
        }

        /// <summary>
        /// Returns position data from local cache or requests it from controller if not available.
        /// </summary>
        /// <param name="PositionIndex">Which position to return.</param>
        /// <returns>Returns positioning data. (Default if not existent).</returns>
        public PositionInfo ReadPosition(int PositionIndex)
        {
            PositionInfo positionData = GetCachedPosition(PositionIndex);
            // Entries written here carry a LastReadCompletely in the future, so their age is
            // negative and they stay valid longer than the interval.
            if ((DateTime.UtcNow - positionData.LastReadCompletely).TotalMinutes < CacheValidIntervalInMins)
            {
                return positionData.Clone();
            }

            return GetPositionFromController(PositionIndex);
        }

        /// <summary>
        /// Reads position and returns information if position actually exists on the controller.
        /// </summary>
        /// <param name="PositionIndex"></param>
        /// <returns></returns>
        public async Task<PositionInfo> ReadPositionIfValidAsync(int PositionIndex)
        {
            return await TaskConverter.ToTaskAsync<PositionInfo>(() => ReadPositionIfValid(PositionIndex));
        }


        /// <summary>
        /// General Write Method using index columns, executed asynchronously.
        /// </summary>
        public async Task<LogErrorCodes> WriteComObjectAsync(int Index, int SubIndex, int DataSize, int Value)
        {
            return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => WriteComObject(Index, SubIndex, DataSize, Value)).ConfigureAwait(false);
        }

        /// <summary>
        /// General Write Method, which bundles necessary Controller Actions for writing using index columns.
        /// </summary>
        /// <param name="Index">Address, Overall Index for both Pointername and ComObject.</param>
        /// <param name="SubIndex">Ignored if Type = 'CPM'</param>
        /// <param name="DataSize">Ignored if Type = 'CPM'</param>
        /// <param name="Value">Value zu erwarteten Typen casten</param>
        /// <returns></returns>
        public LogErrorCodes WriteComObject(int Index, int SubIndex, int DataSize, int Value)
        {
            // select Operation Type depending specified index
            RegisterType Type = RegisterType.Controller;
            // Indices from 0x1000 upward are sent as CAN objects, lower ones as controller
            // registers.
            if (Index >= 0x1000)
                Type = RegisterType.CAN;

            // write value to controller
            int returnCode = Connection.WriteComObjectToController(Type, Index, SubIndex, Value, (byte)DataSize);

            // sucessfully written
            if (returnCode == 1)
            {
                // protocol and exit
                LogEvent(string.Format("Write: {0}|{1} = {2:0.#}", Index.ToString(), SubIndex.ToString(), Value.ToString()),
                   46, Shared.Logger.LogType.INFO);
                return LogErrorCodes.OK;
            }

            // connection failed - try to restore connection once
            else if (returnCode == 0)
            {
                // The status is switched to TRYCONNECTION and logged only while connected, so
                // repeated failures while disconnected stay silent.
                if (IsConnected)
                {
                    ComStatus = ComStatus.TRYCONNECTION;
                    LogEvent(String.Format($"ComObject: 0x{Index.ToString("X4")}:{SubIndex} = {Value} - Unable to write - Connection failed"),
                        (int)LogErrorCodes.NoWrite_ConnectionFailed, Shared.Logger.LogType.ERROR);
                }
                return LogErrorCodes.NoWrite_ConnectionFailed;
            }

            // error while executing request
            else if (returnCode == 2)
            {
                // Return code 2 means the controller answered with an error; its code is fetched
                // for the log.
                ComError ErrorCode = (ComError)GetConnectionErrorValue();
                LogEvent(string.Format($"ComObject: 0x{Index.ToString("X4")}:{SubIndex} = {Value} - Unable to write - Error: {ErrorCode.ToString()}"),
                    (int)LogErrorCodes.NoWrite_ErrorReturned, Shared.Logger.LogType.ERROR);
                return LogErrorCodes.NoWrite_ErrorReturned;
            }

            // unknown response
            else if (returnCode == 3)
            {
                ComError ErrorCode = (ComError)GetConnectionErrorValue();
                LogEvent(string.Format($"ComObject: 0x{Index.ToString("X4")}:{SubIndex} = {Value} - Unable to write - Unknown error: {ErrorCode.ToString()}"),
                    (int)LogErrorCodes.NoWrite_UnknownError, Shared.Logger.LogType.ERROR);
                return LogErrorCodes.NoWrite_UnknownError;
            }

            // this should not happen
            else
            {
                LogEvent(string.Format($"ComObject: 0x{Index.ToString("X4")}:{SubIndex} = {Value} - Unable to write - Unknown error."),
                    (int)LogErrorCodes.NoWrite_UnknownError, Shared.Logger.LogType.ERROR);
                return LogErrorCodes.NoWrite_UnknownError;
            }
        }
    }
}
