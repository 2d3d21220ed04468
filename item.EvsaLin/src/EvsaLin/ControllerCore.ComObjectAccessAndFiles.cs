

using item.Shared.Logger;
using item.Shared.OS;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

namespace item.EvsaLin
{
	/// <summary>
	/// Alle Controller-Funktionen
	/// </summary>
	public sealed partial class ControllerCore : IControllerCore, IDisposable
	{
		#region ComObject Access

		/// <summary>
		/// Returns a copy of the cached position while its full read is younger than
		/// CacheValidIntervalInMins, and null for a cached position marked invalid; otherwise it
		/// reads from the controller.
		/// </summary>
		public PositionInfo ReadPositionIfValid(int PositionIndex)
		{
			var pos = GetCachedPosition(PositionIndex);
			// Freshness here is judged by LastReadCompletely, not by LastReadEndpos, so an earlier
			// endpos-only read does not count as a cached full position.
			if ((DateTime.UtcNow - pos.LastReadCompletely).TotalMinutes < CacheValidIntervalInMins)
			{
				if (pos.IsInvalid) return null;
				return pos.Clone();
			}

			// POSITIONPOINTER selects which position the following POSITION* objects refer to, so
			// the pointer write and every dependent read must stay inside this lock or another
			// thread could repoint between them.
			lock (PointerAccessLocker)
			{
				if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK) return null;

				var endposObj = ReadComObjectFromController_Internal(ComObjectType.POSITIONENDH);
				if (endposObj == null) return null;
				pos.Endpos = endposObj.GetValue<double>();
				// The endpos timestamp is refreshed even when the value turns out to be 0, so
				// IsPositionValid can answer from cache for the next interval.
				pos.LastReadEndpos = DateTime.UtcNow;

				// a valid position always has an endpos. if there is no endpos, the position may not exist at all.
				if (pos.Endpos == 0) return null;

				// Called while still holding the lock, so the pointer set above still applies to
				// the full read.
				return GetPositionFromController(PositionIndex);
			}
		}

		/// <summary>
		/// Überprüft, ob die übergebene PositionIndex auf dem Gerät in einem gültigen Zustand ist, d.h. beim Erreichen durchfahren werden kann.
		/// </summary>
		public async Task<bool> IsPositionValidAsync(int PositionIndex)
		{
			return await TaskConverter.ToTaskAsync<bool>(() => { return IsPositionValid(PositionIndex); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Answers from cache when the endpos was read within CacheValidIntervalInMins; only an
		/// expired cache costs a controller round trip.
		/// </summary>
		public bool IsPositionValid(int PositionIndex)
		{
			var pos = GetCachedPosition(PositionIndex);

			// check cache validity
			if ((DateTime.UtcNow - pos.LastReadEndpos).TotalMinutes < CacheValidIntervalInMins)
			{
				// cache valid
				return !pos.IsInvalid;
			}
			else
			{
				// read required
				return GetIsPositionValidFromController(PositionIndex);
			}
		}

		/// <summary>
		/// Ermittelt alle Positionen, die auf die angegebene Position verweisen.
		/// Invalid positions are only counted if IncludeInvalidPositions is set.
		/// </summary>
		/// <param name="PositionIndex"></param>
		/// <returns></returns>
		public async Task<List<int>> GetReferencingPositionsAsync(int PositionIndex, bool IncludeInvalidPositions = false)
		{
			return await TaskConverter.ToTaskAsync<List<int>>(() => { return GetReferencingPositions(PositionIndex, IncludeInvalidPositions); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Scans every index from 0 to MAXPOSITIONS - 1; each index with a stale cache triggers a
		/// controller read, so this can take one read per position.
		/// </summary>
		public List<int> GetReferencingPositions(int PositionIndex, bool IncludeInvalidPositions = false)
		{
			var refPos = new List<int>();
			for (int i = 0; i < MAXPOSITIONS; i++)
			{
				var successors = GetPositionSuccessors(i);
				// A position counts as referencing when either successor slot points at
				// PositionIndex; a position listing it in both slots is still added only once.
				if (successors.Item1 == PositionIndex || successors.Item2 == PositionIndex)
				{
					// With IncludeInvalidPositions false the validity check runs only for matching
					// positions, which avoids extra reads for the rest.
					if (IncludeInvalidPositions || IsPositionValid(i)) refPos.Add(i);
				}
			}

			return refPos;
		}

		/// <summary>
		/// Ermittelt die Folgepositionen der angegebenen Position.
		/// </summary>
		/// <param name="PositionIndex"></param>
		/// <returns></returns>
		public async Task<Tuple<uint, uint>> GetPositionSuccessorsAsync(int PositionIndex)
		{
			return await TaskConverter.ToTaskAsync<Tuple<uint, uint>>(() => { return GetPositionSuccessors(PositionIndex); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Successors come from cache while LastReadSuccessor is younger than
		/// CacheValidIntervalInMins.
		/// </summary>
		public Tuple<uint, uint> GetPositionSuccessors(int PositionIndex)
		{
			var pos = GetCachedPosition(PositionIndex);

			// check cache validity
			if ((DateTime.UtcNow - pos.LastReadSuccessor).TotalMinutes < CacheValidIntervalInMins)
			{
				// cache valid
				return new Tuple<uint, uint>(pos.Successor1, pos.Successor2);
			}
			else
			{
				// read required
				return GetPositionSuccessorsFromController(PositionIndex);
			}
		}

		public async Task<LogErrorCodes> OffsetPositionPositionAsync(int PositionIndex, double Offset)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return OffsetPositionPosition(PositionIndex, Offset); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Shifts only the end position by Offset; a position whose endpos reads as 0 is treated as
		/// nonexistent and left unchanged, with OK returned.
		/// </summary>
		public LogErrorCodes OffsetPositionPosition(int PositionIndex, double Offset)
		{
			PositionInfo pos = null;

			var ret = LogErrorCodes.OK;
			lock (PointerAccessLocker)
			{
				pos = GetCachedPosition(PositionIndex);

				// change index
				if (WriteComObject(ComObjectType.POSITIONPOINTER, PositionIndex) != LogErrorCodes.OK)
					return LogErrorCodes.NoWrite_ErrorReturned;

				// This read happens after the pointer write and under the same lock, so it refers
				// to PositionIndex.
				double oldposendh = GetComObjectValue<double>(ComObjectType.POSITIONENDH);

				// only valid positions are shifted
				if (oldposendh != 0)
				{
					// offset
					oldposendh += Offset;

					// write to controller and caches
					ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.POSITIONENDH, oldposendh));
					// The cache is updated with the shifted value whether or not the write
					// reported an error; the error is carried in ret.
					pos.Endpos = oldposendh;
					pos.LastReadEndpos = DateTime.UtcNow;
				}
			}

			// notify subscribers
			PositionChanged?.Invoke(this, pos.Clone());

			// The PositionChanged event above is raised after the lock is released, also when no
			// shift happened.
			return ret;
		}

		/// <summary>
		/// Lädt den aktuellen Wert des angegebenen ComObjects vom Controller und gibt ihn aus
		/// </summary>
		/// <typeparam name="T">Datentyp</typeparam>
		/// <param name="ObjectType"></param>
		/// <returns></returns>
		public async Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectType)
		{
			return await TaskConverter.ToTaskAsync<T>(() => { return GetComObjectValue<T>(ObjectType); }).ConfigureAwait(false);
		}
		public T GetComObjectValue<T>(ComObjectType ObjectType)
		{
			var obj = ReadComObjectFromController_Internal(ObjectType);
			if (obj == null) return default(T);
			return obj.GetValue<T>();
		}

		/// <summary>
		/// Lädt den aktuellen Wert des angegebenen ComObjects vom Controller und gibt ihn aus
		/// non-generic - returns object
		/// </summary>
		/// <param name="ObjectType"></param>
		/// <returns></returns>
		public async Task<object> GetComObjectValueAsync(ComObjectType ObjectType)
		{
			return await TaskConverter.ToTaskAsync<object>(() => { return GetComObjectValue(ObjectType); }).ConfigureAwait(false);
		}
		public object GetComObjectValue(ComObjectType ObjectType)
		{
			var obj = ReadComObjectFromController_Internal(ObjectType);
			if (obj == null) return null;
			return obj.GetValue();
		}

		/// <summary>
		/// Lädt den aktuellen Wert des angegebenen ComObjects vom Controller und konvertiert ihn in die nötige Einheit
		/// </summary>
		/// <typeparam name="T">Datentyp</typeparam>
		/// <param name="ObjectType"></param>
		/// <param name="Type"></param>
		/// <returns></returns>
		public async Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectType, ComUnitType Type)
		{
			return await TaskConverter.ToTaskAsync<T>(() => { return GetComObjectValue<T>(ObjectType, Type); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Reads the value in the requested unit without changing the object's own output unit.
		/// </summary>
		public T GetComObjectValue<T>(ComObjectType ObjectType, ComUnitType Type)
		{
			var obj = ReadComObjectFromController_Internal(ObjectType);
			if (obj == null) return default(T);

			if (Type != obj.OutUnitType)
			{
				// The previous unit is restored right after reading so other readers of this
				// shared object keep seeing their configured unit.
				var oldOU = obj.OutUnitType;
				obj.SetUnitType(Type);
				var val = obj.GetValue<T>();
				obj.SetUnitType(oldOU);
				return val;
			}
			else
			{
				return obj.GetValue<T>();
			}
		}

		/// <summary>
		/// Lädt den aktuellen Wert des angegebenen ComObjects vom Controller in der eingestellten Einheit und gibt ihn als Text aus
		/// </summary>
		/// <param name="ObjectType"></param>
		/// <returns></returns>
		public async Task<string> GetComObjectTextAsync(ComObjectType ObjectType)
		{
			return await TaskConverter.ToTaskAsync<string>(() => { return GetComObjectText(ObjectType); }).ConfigureAwait(false);
		}
		public string GetComObjectText(ComObjectType ObjectType)
		{
			var obj = ReadComObjectFromController_Internal(ObjectType);
			if (obj == null) return "";
			return obj.ToString();
		}

		/// <summary>
		/// Liest das ComObject nach dem Index-Pointer-Write
		/// non-generic - returns object
		/// </summary>
		/// <param name="ObjectIndex"></param>
		/// <param name="index"></param>
		/// <param name="ObjectType"></param>		
		/// <returns></returns>
		public async Task<object> GetComObjectValueAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
		{
			return await TaskConverter.ToTaskAsync<object>(() => { return GetComObjectValue(ObjectIndex, index, ObjectType); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Writes index into the pointer object named by ObjectIndex, then reads ObjectNr under the
		/// same lock so the read refers to that index.
		/// </summary>
		public object GetComObjectValue(ComObjectType ObjectIndex, int index, ComObjectType ObjectNr)
		{
			lock (PointerAccessLocker)
			{
				// When ObjectIndex is not a known ComObject, no pointer write happens and the read
				// uses whatever index the pointer currently holds.
				if (ComObjects.ContainsKey(ObjectIndex))
					if (WriteComObject(ComObjects[ObjectIndex], index) != LogErrorCodes.OK)
						return null;

				var obj = ReadComObjectFromController_Internal(ObjectNr);
				if (obj == null) return null;
				return obj.GetValue();
			}
		}

		public async Task<T> GetComObjectValueAsync<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
		{
			return await TaskConverter.ToTaskAsync<T>(() => { return GetComObjectValue<T>(ObjectIndex, index, ObjectType); }).ConfigureAwait(false);
		}
		public T GetComObjectValue<T>(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
		{
			lock (PointerAccessLocker)
			{
				if (ComObjects.ContainsKey(ObjectIndex))
					if (WriteComObject(ComObjects[ObjectIndex], index) != LogErrorCodes.OK)
						return default(T);

				var obj = ReadComObjectFromController_Internal(ObjectType);
				if (obj == null) return default(T);
				return obj.GetValue<T>();
			}
		}

		public async Task<string> GetComObjectTextAsync(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
		{
			return await TaskConverter.ToTaskAsync<string>(() => { return GetComObjectText(ObjectIndex, index, ObjectType); }).ConfigureAwait(false);
		}
		public string GetComObjectText(ComObjectType ObjectIndex, int index, ComObjectType ObjectType)
		{
			lock (PointerAccessLocker)
			{
				if (ComObjects.ContainsKey(ObjectIndex))
					if (WriteComObject(ComObjects[ObjectIndex], index) != LogErrorCodes.OK)
						return "";

				var obj = ReadComObjectFromController_Internal(ObjectType);
				if (obj == null) return "";
				return obj.ToString();
			}
		}

		/// <summary>
		/// Direkter Zugriff auf REGISTERN
		/// Funktion gibt bei Erfolg den Parameterwert aus, bei Fehler 0
		/// </summary>
		public async Task<int> GetComObjectValueAsync(int Index, int SubIndex)
		{
			return await TaskConverter.ToTaskAsync<int>(() => { return GetComObjectValue(Index, SubIndex); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Raw register read. 0 is returned both for failure and for a stored value of 0, so
		/// callers cannot tell them apart by the result alone.
		/// </summary>
		public int GetComObjectValue(int Index, int SubIndex)
		{
			RegisterType RegType = RegisterType.Controller;
			// Indices from 0x1000 upward are addressed as CAN registers, everything below as
			// controller registers.
			if (Index >= 0x1000) RegType = RegisterType.CAN;

			int data = 0;
			int iret = Connection.ReadComObjectFromController(RegType, 'R', Index, SubIndex, ref data);

			// Result codes from the connection: 1 success, 0 connection failure, 2
			// controller-reported error, 3 unknown error with an error value; anything else is
			// logged as unknown.
			if (iret == 1)
			{
				LogEvent("Read: 0x" + Index.ToString("X4") + ":" + SubIndex.ToString() + " = " + data.ToString("0.#"), (int)LogErrorCodes.OK, LogType.DEBUG);
				return data;
			}
			else if (iret == 0)
			{
				// A connection failure is only logged while connected, so reads after a disconnect
				// do not flood the log.
				if (IsConnected) LogEvent("ComObject: 0x" + Index.ToString("X4") + ":" + SubIndex + " - Unable to read - Connection failed", (int)LogErrorCodes.NoRead_ConnectionFailed, LogType.ERROR);
			}
			else if (iret == 2)
			{
				var err = (ComError)GetConnectionErrorValue();
				LogEvent("ComObject: 0x" + Index.ToString("X4") + ":" + SubIndex + " - Unable to read - Error: " + err.ToString(), (int)LogErrorCodes.NoRead_ErrorReturned, LogType.ERROR);
			}
			else if (iret == 3)
			{
				var err = (ComError)GetConnectionErrorValue();
				LogEvent("ComObject: 0x" + Index.ToString("X4") + ":" + SubIndex + " - Unable to read - Unknown error: " + err.ToString(), (int)LogErrorCodes.NoRead_UnknownError, LogType.ERROR);
			}
			else
			{
				LogEvent("ComObject: 0x" + Index.ToString("X4") + ":" + SubIndex + " - Unable to read - Unknown error.", (int)LogErrorCodes.NoRead_UnknownError, LogType.ERROR);
			}
			return 0;
		}

		/// <summary>
		/// Gibt die aktuelle Einheit des übergebenen ComObjects zurück. 
		/// </summary>
		/// <param name="ObjectNr"></param>
		/// <returns></returns>
		public string GetComObjectUnit(ComObjectType ObjectNr)
		{
			var obj = Get(ObjectNr);
			if (obj != null)
			{
				return ComObject.GetUnit(obj.OutUnitType, true);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Gibt eine Kopie des gewünschten ComObject zurück.
		/// Kopie enthält keine Accessroutine oder sonstigen internen Variablen
		/// </summary>
		/// <param name="ObjectType"></param>
		/// <returns></returns>
		public async Task<ComObjectValue> GetComObjectAsync(ComObjectType ObjectType)
		{
			return await TaskConverter.ToTaskAsync<ComObjectValue>(() => { return GetComObject(ObjectType); }).ConfigureAwait(false);
		}
		public ComObjectValue GetComObject(ComObjectType ObjectType)
		{
			return ReadComObjectFromController_Internal(ObjectType)?.Clone();
		}

		#region Subscriptions

		/// <summary>
		/// Subscribes each request in list order; a later request for the same object replaces the
		/// earlier one.
		/// </summary>
		public void Subscribe(List<SubscriptionRequest> RequestedSubscriptions)
		{
			foreach (var item in RequestedSubscriptions)
				Subscribe(item);
		}
		public void Unsubscribe(List<ComObjectType> ComObjectList)
		{
			foreach (var item in ComObjectList)
				Unsubscribe(item);
		}
		/// <summary>
		/// Adds a request with the given ComObject to the list of subscribed ComObjects
		/// (Everytime this ComObject is read from the Controller, the Event OnComObjectChanged is raised).
		/// If the request is for POSH (position high word) or POSL (position low word), the corresponding ComObject PositionActual is subscribed and OutType is set for POSH or POSL
		/// </summary>		
		public void Subscribe(SubscriptionRequest RequestedSubscription)
		{
			lock (SubscriptionLocker)
			{
				RequestedSubscription.ComObjectPtr = Get(RequestedSubscription.ComObject);
				// special handling for high word or low word in position requests (POSH, POSL)
				if (RequestedSubscription.ComObjectPtr?.OutUnitType == ComUnitType.POSL)
				{
					// This relies on the POSH entry directly preceding POSL in ComObjectType, so
					// both words share one subscription to the position object.
					RequestedSubscription.ComObject = RequestedSubscription.ComObject - 1;// Get position (this is POSH then, minus 1 to not add extra entries for POSH and POSL)
					RequestedSubscription.ComObjectPtr = Get(RequestedSubscription.ComObject);
				}

				if (RequestedSubscription.ComObjectPtr != null)
				{
					// Keyed by ComObject, so subscribing again replaces the request instead of
					// adding a duplicate; the queue gets each object at most once.
					SubscribedComObjects[RequestedSubscription.ComObject] = RequestedSubscription;
					if (!SubscribedComObjectQueue.Contains(RequestedSubscription.ComObject))
						SubscribedComObjectQueue.Add(RequestedSubscription.ComObject);
				}
			}
		}
		/// <summary>
		/// Removes an entry from the subscription list.
		/// </summary>
		public void Unsubscribe(ComObjectType ComObject)
		{
			lock (SubscriptionLocker)
			{
				SubscribedComObjects.Remove(ComObject);
				SubscribedComObjectQueue.Remove(ComObject);

				// The round-robin cursor is reset because the queue just shrank and the old cursor
				// could point past its end.
				NextUpdatedSubscribedComObject = 0;
			}
		}

		public bool IsSubscribed(ComObjectType ComObject)
		{
			lock (SubscriptionLocker)
			{
				return SubscribedComObjects.ContainsKey(ComObject);
			}
		}
		/// <summary>
		/// Registriert die Benachrichtigung für OnDataTelegramReady
		/// </summary>
		public void SubscribeToTelegram()
		{
			// Only sets a flag; telegram delivery is driven elsewhere by checking it.
			SubscribedToTelegram = true;
		}

		/// <summary>
		/// De-Registriert das OnDataTelegramReady
		/// </summary>
		public void UnsubscribeFromTelegram()
		{
			SubscribedToTelegram = false;
		}

		#endregion

		#endregion

		#region iMS/iMD-File Functions

		/// <summary>
		/// Deserializes the given file and restores all contained data settings via USB
		/// </summary>
		/// <param name="Filename"></param>
		public async Task<LogErrorCodes> LoadiMSiMDFileAsync(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return LoadiMSiMDFile(Filename, ProductInfo, ControllerSettings, Positions); }).ConfigureAwait(false);
		}
		public LogErrorCodes LoadiMSiMDFile(string Filename, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
		{
			// -1 means the version could not be determined.
			double DocVersion = IdentifyIMDVersion(Filename);

			if (DocVersion == -1)
			{
				LogEvent("LoadConfigurationFile failed - Version not detected. Defaulting to newest supported version and trying to import.", (int)LogErrorCodes.IMD_IMS_Read_VersionNotDetected, LogType.WARN);
				// An unknown version is mapped to a large number so it falls through to the newest
				// (V2) importer below.
				DocVersion = 9999999;
			}

			LogErrorCodes ret;
			// The cast truncates, so for example a FileVersion of 1.5 is also handled by the V1
			// importer.
			if ((int)DocVersion == 1)
			{
				ret = IMDFile_V1.DeserializeFromXML(this, Filename, out var Doc);
				if (ret == LogErrorCodes.OK && Doc != null)
				{
					BeforeConfigurationLoad?.Invoke(this, Doc);

					ret = ProcessIMDv1Data(Doc, ProductInfo, ControllerSettings, Positions);
				}
			}
			else// (int)DocVersion == 2 or any later
			{
				ret = IMDFile_V2.DeserializeFromXML(this, Filename, out var Doc);

				if (Doc != null)
				{
					// Project name and comment are taken from the file even if deserialization
					// reported an error, as long as a document was produced.
					ProjectName = Doc.Project.name;
					ProjectComment = Doc.Project.comment;

					if (ret == LogErrorCodes.OK && Doc != null)
					{
						BeforeConfigurationLoad?.Invoke(this, Doc);

						ret = ProcessIMDv2Data(Doc, ProductInfo, ControllerSettings, Positions);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns 1 for files with a /item_C_Series/Version element, the FileVersion attribute of
		/// /iMDFile for newer files, and -1 when neither is found or the attribute is missing or
		/// not a number.
		/// </summary>
		private double IdentifyIMDVersion(string Filename)
		{
			int version = -1;
			using (FileStream fsSource = File.OpenRead(Filename))
			{
				XDocument doc = XDocument.Load(fsSource);

				// when Version element exists, we deal with an old document (version 1 or none)
				var versionElement = doc.XPathSelectElement("/item_C_Series/Version");
				if (versionElement != null)
				{
					// with version 1 document, there was no versioning, so return version 1
					return 1;
				}
				else
				{
					// we are checking for new documents with a file version attribute
					versionElement = doc.XPathSelectElement("/iMDFile");
					if (versionElement != null)
					{
						// get version attribute from root node and decide what to do based on it
						try
						{
							var versionAttribute = versionElement.Attribute("FileVersion").Value;
							// Parsed with the invariant culture so "2.0" reads the same on
							// machines using a decimal comma.
							return double.Parse(versionAttribute, CultureInfo.InvariantCulture);
						}
						catch (Exception)
						{
							// in case of parsing error, return -1
						}
					}
				}
			}

			return version;
		}

		/// <summary>
		/// Creates a file containing all necessary information about product and current controller configuration
		/// </summary>
		/// <param name="Version">Version of file to be written. Defaults to latest version</param>
		public async Task<LogErrorCodes> SaveiMSiMDFileAsync(string Filename, int Version = 2)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SaveiMSiMDFile(Filename, Version); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Any Version other than 1 is written in V2 format.
		/// </summary>
		public LogErrorCodes SaveiMSiMDFile(string Filename, int Version = 2)
		{
			// Attention: Loads ALL ComObjects!!! not all ComObjects are loaded already
			LogErrorCodes ret = LoadAllComObjectsFromController(true);
			if (ret != LogErrorCodes.OK) return ret;

			switch (Version)
			{
				case 1: //Auslaufmodell - schon fast nicht mehr unterstützt von der FenriVo
					ret = IMDFile_V1.SerializeCurrentStateToXML(this, Filename);
					break;
				case 2:
				default:
					if (Version != 2) LogEvent("SaveConfigurationFile failed - Version not supported. Defaulting to newest supported version and saving.", (int)LogErrorCodes.IMD_IMS_Write_UnsupportedVersion, LogType.WARN);

					ret = IMDFile_V2.SerializeCurrentStateToXML(this, Filename);
					// The file is written, but callers asking for an unsupported version still get
					// IMD_IMS_Write_UnsupportedVersion instead of OK.
					if (Version != 2 && ret == LogErrorCodes.OK) return LogErrorCodes.IMD_IMS_Write_UnsupportedVersion;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Writes Controller Settings from SD Card
		/// Attention: Also Product Data and Project Name, if existing
		/// </summary>
		public async Task<LogErrorCodes> ReadFromSDCardAsync()
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return ReadFromSDCard(); }).ConfigureAwait(false);
		}
		public LogErrorCodes ReadFromSDCard()
		{
			// write SD Cmd to Device
			return SendDeviceCommandToController(IlmuCmd.ReadFromSD);
		}

		/// <summary>
		/// Writes Controller Settings to SD Card
		/// Attention: Also Product Data and Project Name
		/// </summary>
		public async Task<LogErrorCodes> SaveToSDCardAsync()
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SaveToSDCard(); }).ConfigureAwait(false);
		}
		public LogErrorCodes SaveToSDCard()
		{
			// write SD Cmd to Device
			return SendDeviceCommandToController(IlmuCmd.SaveToSD);
		}

		#endregion

		#region Firmware Download

		/// <summary>
		/// Control 0 polls progress (lines sent, -1 while waiting for reboot), a negative value
		/// requests cancellation, positive values do nothing; all but polling return 0.
		/// </summary>
		public int FirmwareDownloadControl(int Control)
		{
			if (Control == 0)
			{
				return DownloadLineCnt;
			}
			else if (Control < 0)
			{
				DownloadCancelled = true;
			}
			return 0;
		}

		/// <summary>
		/// Lädt neue Firmware vom PC in den Slave/Controller
		/// </summary>
		/// <param name="Filename"></param>
		/// <returns>Fehlercode, 0: Erfolg</returns>
		public int FirmwareDownload(string Filename)
		{
			// Periodic updates are paused so they do not interleave with the record stream;
			// ResumeUpdating runs on every path because exceptions are caught below.
			PauseUpdating();
			int iret = 0;
			try
			{
				DownloadLineCnt = 0;
				DownloadCancelled = false;

				bool rs232_tried_lowspeed_before = false;

				using (var sr = new StreamReader(Filename))
				{
					if (ConnectInfo.ConnectMethod == ComDeviceType.UDP) Connection.SetUDPForwardMessageMode(true);

					string Line;
					while (!DownloadCancelled && (Line = sr.ReadLine()) != null)
					{
						// The first line goes out as the S0 header record; all later lines as
						// regular S-records.
						if (DownloadLineCnt == 0)
						{
							// first try might need to be repeated due to detection time, so clear and try again, but only for RS232. USB and UDP should work right away
							while (true)
							{
								Connection.ClearConnection();
								iret = Connection.SendForwardCancel();
								// Only RS232 gets a retry, and only once: on -1 the device is
								// pushed into boot baud via 9600 and the link returns to 115200
								// before sending the cancel again.
								if (!(iret == -1 && !rs232_tried_lowspeed_before && ConnectInfo.ConnectMethod == ComDeviceType.RS232))
								{
									break;
								}

								Connection.SetBaudrate(9600);
								Connection.SetBootBaudrate();
								Connection.SetBaudrate(115200);

								rs232_tried_lowspeed_before = true;
							}

							iret = Connection.SendS0Record(Line);
							if (iret != 0) break;
						}
						else
						{
							iret = Connection.SendSRecord(Line);
							if (iret != 0) break;
						}

						DownloadLineCnt++;
					}

					if (DownloadCancelled)
						iret = Connection.SendForwardCancel();
					else
					{
						if (iret == 0 && DownloadLineCnt > 0)
						{
							iret = Connection.SendForwardEnd();
							// After the final record the RS232 link drops back to 9600 for the
							// restart phase.
							if (ConnectInfo.ConnectMethod == ComDeviceType.RS232) Connection.SetBaudrate(9600);

							int triesToBoot = 0;
							// -1 tells pollers of FirmwareDownloadControl that the device is
							// restarting.
							DownloadLineCnt = -1;// DownloadLineCnt = -1 means: reboot, soon

							// The pre-increment gives at most 29 reconnect attempts about one
							// second apart, stopped early by cancellation or bootloader detection.
							while (!DownloadCancelled && ++triesToBoot < 30)
							{
								Thread.Sleep(1000);

								// cycle Power
								Connection.Connect(ComDeviceType.NONE);
								Connection.ClearConnection();
								// check if we detected the bootloader
								if (Connection.GetBoot())
								{
									break;//if we detect bootloader, we are now in update mode
								}
							}

							DownloadLineCnt = 0;
						}
					}
				}
			}
			catch (Exception)
			{
				// Any exception, including a missing file, is reported as -2.
				iret = -2;
			}

			// at the end of the operation, do a version read, so the connected device data is updated
			try
			{
				// we are forced to go back to normal message type, SendForwardEnd uses weird message format (flagged as SPECIAL in lib)
				if (ConnectInfo.ConnectMethod == ComDeviceType.UDP) Connection.SetUDPForwardMessageMode(false);
				// Reading the firmware version afterwards refreshes the connected device data;
				// failures here are ignored so the download result is not overwritten.
				ReadComObjectFromController_Internal(ComObjectType.FWVERSION);
				ReadComObjectFromController_Internal(ComObjectType.FWREVISION);
				ReadComObjectFromController_Internal(ComObjectType.FWSUBREVISION);
			}
			catch (Exception)
			{

			}

			ResumeUpdating();

			return iret;
		}

		#endregion

		#region Other Commands

		/// <summary>
		/// Schreibt die nötigen Umrechnungsparameter ins Modul, um das übergebene Umrechnungsverhältnis FeedConstant einzustellen
		/// </summary>
		/// <param name="FeedConstant">mm/u</param>
		public async Task<LogErrorCodes> SetCANFeedConstantAsync(double FeedConstant)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SetCANFeedConstant(FeedConstant); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Computes numerator and divisor pairs that convert position, speed and acceleration units
		/// into drive units for the given feed constant, writes them, and then reads back the feed
		/// constant the controller accepted.
		/// </summary>
		public LogErrorCodes SetCANFeedConstant(double FeedConstant)
		{
			byte ComPosUnits = (byte)Get(ComObjectType.CANPOSUNITS).GetValue<uint>();
			int numPosFact, numSpeedFact, numAccelFact, encoderTicks;
			uint divPosFact, divSpeedFact, divAccelFact;
			byte CANSpeedUnits = (byte)Get(ComObjectType.CANSPEEDUNITS).GetValue<uint>();//"SPEEDU"
			byte CANAccelUnits = (byte)Get(ComObjectType.CANACCELUNITS).GetValue<uint>();//"ACCELU"
			uint encoderTicksParameter = ComObjects[ComObjectType.CANABTRIEB].GetValue<uint>();//"ABTRIEB" (resolution)
			// The stored decimals are negated into signed exponents before being turned into
			// factors.
			sbyte Decimal_CANPOS = (sbyte)-ComObjects[ComObjectType.CANPOSDECIMALS].GetValue<int>();
			sbyte Decimal_CANSPEED = (sbyte)-ComObjects[ComObjectType.CANSPEEDDECIMALS].GetValue<int>();
			sbyte Decimal_CANACCEL = (sbyte)-ComObjects[ComObjectType.CANACCELDECIMALS].GetValue<int>();
			int GearRatio = (int)CurrentGearbox.GearReduction;//"ANTRIEB"

			//CANPOS
			GetCANFactors(Decimal_CANPOS, out int Factor1, out int Factor2);
			// Position scale uses 65536 per gear step; for example GearRatio 5 and Factor1 1 give
			// 327680 before reduction.
			numPosFact = GearRatio * 65536 * Factor1;

			divPosFact = GetCANDivisor(ComPosUnits, encoderTicksParameter, Factor2, FeedConstant);

			Reduce(ref numPosFact, ref divPosFact);

			//CANSPEED
			GetCANFactors(Decimal_CANSPEED, out Factor1, out Factor2);
			// Speed uses 4096 and acceleration 256 per gear step, so the three numerators differ
			// by factors of 16.
			numSpeedFact = GearRatio * 4096 * Factor1;
			divSpeedFact = GetCANDivisor(ComPosUnits, encoderTicksParameter, Factor2, FeedConstant);
			// For mm/min speed units the numerator is scaled by 60 before reduction.
			if (CANSpeedUnits == (int)AppCanSpeedUnit.DIVRPM) numSpeedFact = numSpeedFact * 60;
			Reduce(ref numSpeedFact, ref divSpeedFact);
			//CANACCEL
			GetCANFactors(Decimal_CANACCEL, out Factor1, out Factor2);
			numAccelFact = GearRatio * 256 * Factor1;
			divAccelFact = GetCANDivisor(ComPosUnits, encoderTicksParameter, Factor2, FeedConstant);
			if (CANAccelUnits == (int)AppCanAccUnit.DIVRPMS) numAccelFact = numAccelFact * 60;
			// Acceleration in mm/s² multiplies the numerator by 60, mm/min² multiplies the divisor
			// by 60.
			if (CANAccelUnits == (int)AppCanAccUnit.DIVRPMMIN) divAccelFact = divAccelFact * 60;
			Reduce(ref numAccelFact, ref divAccelFact);

			// Errors from all factor writes are merged into ret, so one failure does not stop the
			// later writes.
			LogErrorCodes ret = WriteComObject(ComObjectType.CANANTRIEB, GearRatio);
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANPOSFACTORNUMERATOR, numPosFact));
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANPOSFACTORDIVISOR, divPosFact));
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANSPEEDFACTORNUMERATOR, numSpeedFact));
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANSPEEDFACTORDIVISOR, divSpeedFact));
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANACCELFACTORNUMERATOR, numAccelFact));
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANACCELFACTORDIVISOR, divAccelFact));


			int FeedConstantNum = 1;
			uint FeedConstantDenom = 1;

			GetNumDivfromFeedConstant(FeedConstant, ref FeedConstantNum, ref FeedConstantDenom);
			// This first write pair does not contribute to ret; only the repeated pair below is
			// merged.
			WriteComObject(ComObjectType.CANFEEDCONSTANTNUMERATOR, (uint)FeedConstantNum);
			WriteComObject(ComObjectType.CANFEEDCONSTANTDIVISOR, FeedConstantDenom);

			// return changed Feed Constant
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANFEEDCONSTANTNUMERATOR, (uint)FeedConstantNum));
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.CANFEEDCONSTANTDIVISOR, FeedConstantDenom));

			uint FeedConstantFromControllerNum = GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTNUMERATOR);
			uint FeedConstantFromControllerDenom = GetComObjectValue<uint>(ComObjectType.CANFEEDCONSTANTDIVISOR);
			// The stored value comes from the controller readback, not from FeedConstant; the
			// numerator is floored at 1 and a 0 divisor becomes 1, so a readback of 0/0 yields 1.
			CANFeedConstant = Math.Max(1, (double)FeedConstantFromControllerNum) / (double)(FeedConstantFromControllerDenom == 0 ? 1 : FeedConstantFromControllerDenom);

			return ret;
		}

		/// <summary>
		/// Schreibt die nötigen Umrechnungsparameter ins Modul, um das übergebene Umrechnungsverhältnis FeedConstant einzustellen
		/// </summary>
		/// <param name="FeedConstant">mm/u</param>
		public async Task<LogErrorCodes> SetProfibusFeedConstantAsync(double FeedConstant)
		{
			return await TaskConverter.ToTaskAsync<LogErrorCodes>(() => { return SetProfibusFeedConstant(FeedConstant); }).ConfigureAwait(false);
		}
		/// <summary>
		/// Same readback pattern as the CAN variant, using the signed Profibus objects.
		/// </summary>
		public LogErrorCodes SetProfibusFeedConstant(double FeedConstant)
		{
			int FeedConstantNum = 1;
			uint FeedConstantDenom = 1;

			GetNumDivfromFeedConstant(FeedConstant, ref FeedConstantNum, ref FeedConstantDenom);
			LogErrorCodes ret = LogErrorCodes.OK;
			WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR, FeedConstantNum);
			WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR, (int)FeedConstantDenom);

			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR, FeedConstantNum));
			ExecuteAndMergeError(ref ret, WriteComObject(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR, (int)FeedConstantDenom));

			int FeedConstantFromControllerNum = GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR);
			int FeedConstantFromControllerDenom = GetComObjectValue<int>(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR);
			// A readback of 3/0 yields 3, and 0/4 yields 0.25 because the numerator is floored at
			// 1.
			ProfibusFeedConstant = Math.Max(1, (double)FeedConstantFromControllerNum) / (double)(FeedConstantFromControllerDenom == 0 ? 1 : FeedConstantFromControllerDenom);

			return ret;
		}

		/// <summary>
		/// Returns whether IP settings and Controller IP are fetched via DHCP.
		/// </summary>
		/// <returns></returns>
		public async Task<IPConfig> GetIPConfigAsync()
		{
			return await TaskConverter.ToTaskAsync<IPConfig>(() => { return GetIPConfig(); }).ConfigureAwait(false);
		}
		public IPConfig GetIPConfig()
		{
			return new IPConfig
			{
				Address = GetDhcpAddress(ComObjectType.UDPIPADDRESS),
				SubnetMask = GetDhcpAddress(ComObjectType.UDPSUBNETMASK),
				Gateway = GetDhcpAddress(ComObjectType.UDPGATEWAY)
			};
		}

		/// <summary>
		/// Uses the 'I' command because these objects answer it directly without a pointer write,
		/// so PointerAccessLocker is not taken.
		/// </summary>
		private string GetDhcpAddress(ComObjectType comObjectType)
		{
			var comObject = ComObjects[comObjectType];

			// This message returns a value, because it is one of the intended messages. Other Com objects can only be read via 'R' command.
			// Thus, lock is not necessary, because we are not reading a pointed Com object like the index communications.
			int value = 0;
			int retval = Connection.ReadComObjectFromController(comObject.RegisterType, 'I', comObject.Index, comObject.SubIndex, ref value);

			return (retval == 1 ? $"{(value >> 24) & 255}.{(value >> 16) & 255}.{(value >> 8) & 255}.{(value >> 0) & 255}" : null);
		}

		#endregion

		/// <summary>
		/// Import order matters: factory reset first, then product data, then parameters, then
		/// positions, then consistency check and save; updates stay paused throughout.
		/// </summary>
		private LogErrorCodes ProcessIMDv1Data(IMDFile_V1 Data, bool ProductInfo = true, bool ControllerSettings = true, bool Positions = true)
		{
			LogErrorCodes ret = LogErrorCodes.OK;
			PauseUpdating();

			try
			{
				// send device to factory values
				if (ProductInfo) SendDeviceCommandToController(IlmuCmd.DeviceSetFactoryValuesAndReset);

				// restore project name
				if (!string.IsNullOrWhiteSpace(Data.iMD.Project.name))
					ProjectName = Data.iMD.Project.name;
				else
					ProjectName = "FenriVo Project";

				if (!string.IsNullOrWhiteSpace(Data.iMD.Project.comment))
					ProjectComment = Data.iMD.Project.comment;
				else
					ProjectComment = "";

				// generic applications parameters. do this before writing controller settings because feed constant and torque constant are required for unit conversion
				if (ProductInfo)
				{
					// Feed constant and product setup are applied before parameters because the
					// unit conversions of the parameters and positions depend on them.
					TotalFeedConstant = ComObject.ConvertControllerINTToDoubleValue(ComUnitType.FEEDCONSTANT, (int)Data.iMS.ApplicationParameters.TotalFeedConstant);
					Get(ComObjectType.PRODNOGEARBOX).SetValue(Data.iMS.ApplicationParameters.ProductNumber_Gearbox, false);
					Get(ComObjectType.PRODNOLINEARUNIT).SetValue(Data.iMS.ApplicationParameters.ProductNumber_LinearUnit, false);
					Get(ComObjectType.PRODNOMOTOR).SetValue(Data.iMS.ApplicationParameters.ProductNumber_Motor, false);

					SetBasicComponentSetup(Data.iMS.ApplicationParameters.ProductNumber_Gearbox, Data.iMS.ApplicationParameters.ProductNumber_LinearUnit, Data.iMS.ApplicationParameters.ProductNumber_Motor, 0, 0);
				}

				// iterate and restore all controller parameters (page n)
				if (ControllerSettings)
				{
					foreach (var comObj in Data.iMS.ComObjects.Values)
					{
						try
						{
							// Each parameter is set and written on its own; a value that fails to
							// parse or write is skipped and the rest continue.
							Get((ComObjectType)comObj.ID).SetValueFromController(int.Parse(comObj.Value), false);
							WriteComObject((ComObjectType)comObj.ID);
						}
						catch (Exception) { }
					}
				}

				// restore positions
				if (Positions)
				{
					// Held across all position writes so the position pointer is not moved by
					// other threads during the import.
					lock (PointerAccessLocker)
					{
						foreach (var pos in Data.iMS.Positions)
						{
							var pi = PositionInfo.CreateFromControllerPosition(pos.Index, pos, TotalFeedConstant, TorqueConstant);
							// The cache is replaced first, so it reflects the file even if the
							// controller write fails.
							PositionData[pos.Index] = pi;

							// ignore invalid positions while importing them
							WritePositionData(pi.Index, pi, false);
						}
					}
				}

				// check values for consistency
				if (ProductInfo | ControllerSettings) CheckObjects();
				// Warnings raised by the import itself are cleared before the data is saved on the
				// device.
				ClearWarningsAndErrors();
				SendDeviceCommandToController(IlmuCmd.SaveData);
				// A reset only follows when product info was restored, matching the factory reset
				// at the start.
				if (ProductInfo) SendDeviceCommandToController(IlmuCmd.DeviceReset);
			}
			catch (Exception Ex)
			{
				LogEvent("Exception while loading project file; remaining steps were skipped", 9, LogType.FATAL_ERROR, Ex);
				ret = LogErrorCodes.IMD_IMS_Read_BadFormat;
			}

			// Reached even after an exception, since the catch above takes all errors.
			ResumeUpdating();
			return ret;
		}
	}
}
