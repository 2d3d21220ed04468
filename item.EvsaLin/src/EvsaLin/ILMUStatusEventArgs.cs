/*
 * Holds one snapshot of drive status values behind a single shared lock object: the status word,
 * the BetriebsArt and IdentMOK codes, the movement state, the positions and an error count. The
 * four bool accessors each test one StatusWord flag. Clone copies every field into a new,
 * independent instance. Serialize and Deserialize move the same values, except the error count,
 * through a fixed binary layout whose order both methods must keep identical.
 */
using System;
using System.IO;

namespace item.EvsaLin
{
    public class ILMUStatusEventArgs:ICloneable
    {
        /// <summary>
        /// One lock guards all fields. Clone, Serialize and Deserialize hold it while also calling
        /// the locking property accessors; this works because Monitor locks in C# are reentrant for
        /// the thread that already holds them.
        /// </summary>
        private object DataLocker = new object();

        #region Accessors

        //  Safe accessors

        public bool IlmuPowerEnabled
        {
            get
            {
                // Bitwise test of a single flag, so other bits set in StatusWord do not change the
                // result; the StatusWord read re-enters the same lock.
                lock (DataLocker)
                    return ((StatusWord & StatusWord.Betriebsbereit) != 0);
            }
        }
        
        public bool IlmuControllerEnabled
        {
            get
            {
                lock (DataLocker)
                    return ((StatusWord & StatusWord.Reglerfreigabe) != 0);
            }
        }

        public bool IlmuReferenced
        {
            get
            {
                lock (DataLocker)
                    return ((StatusWord & StatusWord.ReferenceIsValid) != 0);
            }
        }

        public bool IlmuInPosition
        {
            get
            {
                lock (DataLocker)
                    return ((StatusWord & StatusWord.IstPositionErreicht) != 0);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Clone copies the error count, but Serialize does not write it and Deserialize does not
        /// read it, so after Deserialize the instance keeps whatever count it had.
        /// </summary>
        private int _ErrorCount;
        private BetriebsArt _BetriebsArt;

        private StatusWord _StatusWord;
        private IdentMOKStatus _IdentMOKStatus;
        private IdentMOKError _IdentMOKError;
        private MovementStatus _MovementStatus;
        private MovementMode _MovementMode;

        private double _CurrentPosition;
        private double _MinPosition;
        private double _MaxPosition;

        public int IlmuErrorCount
        {
            get { lock (DataLocker) return _ErrorCount; }
            set { lock (DataLocker) _ErrorCount = value; }
        }

        /// <summary>
        /// Setting StatusWord changes what all four bool accessors above report.
        /// </summary>
        public StatusWord StatusWord
        {
            get { lock (DataLocker) return _StatusWord; }
            set { lock (DataLocker) _StatusWord = value; }
        }

        public BetriebsArt BetriebsArt
        {
            get { lock (DataLocker) return _BetriebsArt; }
            set { lock (DataLocker) _BetriebsArt = value; }
        }

        public IdentMOKStatus IdentMOKStatus
        {
            get { lock (DataLocker) return _IdentMOKStatus; }
            set { lock (DataLocker) _IdentMOKStatus = value; }
        }

        public IdentMOKError IdentMOKError
        {
            get { lock (DataLocker) return _IdentMOKError; }
            set { lock (DataLocker) _IdentMOKError = value; }
        }

        public MovementStatus MovementStatus
        {
            get { lock (DataLocker) return _MovementStatus; }
            set { lock (DataLocker) _MovementStatus = value; }
        }

        public MovementMode MovementMode
        {
            get { lock (DataLocker) return _MovementMode; }
            set { lock (DataLocker) _MovementMode = value; }
        }

        public double CurrentPosition
        {
            get { lock (DataLocker) return _CurrentPosition; }
            set { lock (DataLocker) _CurrentPosition = value; }
        }

        public double MinPosition
        {
            get { lock (DataLocker) return _MinPosition; }
            set { lock (DataLocker) _MinPosition = value; }
        }

        public double MaxPosition
        {
            get { lock (DataLocker) return _MaxPosition; }
            set { lock (DataLocker) _MaxPosition = value; }
        }

        #endregion

        #region Methodes

        public object Clone()
        {
            lock (DataLocker)
            {
                // The object initializer writes the private fields of the new instance directly.
                // The copy gets its own lock object, and since every field is a value type, later
                // changes to either instance do not reach the other.
                return new ILMUStatusEventArgs()
                {
                    _ErrorCount = IlmuErrorCount,
                    _StatusWord = this.StatusWord,
                    _BetriebsArt = this.BetriebsArt,
                    _IdentMOKStatus = this.IdentMOKStatus,
                    _IdentMOKError = this.IdentMOKError,
                    _MovementStatus = this.MovementStatus,
                    _MovementMode = this.MovementMode,
                    _CurrentPosition = CurrentPosition,
                    _MinPosition = MinPosition,
                    _MaxPosition = MaxPosition
                };
            }
        }

        public void Serialize(BinaryWriter binWriter)
        {
            lock (DataLocker)
            {
                // Binary layout: six enums, each as a 4-byte int, then three 8-byte doubles, 48
                // bytes in all. Deserialize must read them back in exactly this order.
                binWriter.Write((int)StatusWord);
                binWriter.Write((int)BetriebsArt);
                binWriter.Write((int)IdentMOKStatus);
                binWriter.Write((int)IdentMOKError);
                binWriter.Write((int)MovementStatus);
                binWriter.Write((int)MovementMode);
         
                binWriter.Write(CurrentPosition);
                binWriter.Write(MinPosition);
                binWriter.Write(MaxPosition);
            }
        }

        public void Deserialize(BinaryReader binReader)
        {
            lock (DataLocker)
            {
                // Reads in the order Serialize wrote. The casts accept any int, even one that
                // matches no named enum member. A stream shorter than 48 bytes throws
                // EndOfStreamException after the earlier fields have already been overwritten.
                StatusWord = (StatusWord)binReader.ReadInt32();
                BetriebsArt = (BetriebsArt)binReader.ReadInt32();
                IdentMOKStatus = (IdentMOKStatus)binReader.ReadInt32();
                IdentMOKError = (IdentMOKError)binReader.ReadInt32();
                MovementStatus = (MovementStatus)binReader.ReadInt32();
                MovementMode = (MovementMode)binReader.ReadInt32();
         
                CurrentPosition = binReader.ReadDouble();
                MinPosition = binReader.ReadDouble();
                MaxPosition = binReader.ReadDouble();
            }
        }

        #endregion
    }
}
