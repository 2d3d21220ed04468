/*
 * Samples selected device values into per-channel ring buffers and turns them into a sweeping
 * trace for a WPF view. StartOscilloscope starts a loop on a thread-pool thread. Every
 * SamplingRate milliseconds it advances a shared slot index and has each visible channel read its
 * value through the service, queuing a timestamped Measurement under that channel's lock. A
 * DispatcherTimer on the UI thread about 60 times a second drains those queues, places each
 * measurement in the ring slot that matches its age, fills holes by linear interpolation and
 * publishes a fresh Data collection. Commands move channels between AvailableChannels and
 * VisibleChannels, and model change events re-evaluate which channels are offered and their
 * display bounds.
 */
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TriniDat.AFW.Wpf;
using ModelOscilloscope = item.FenriVo.Models.SidebarItems.Oscilloscope;
using DataObject = item.FenriVo.Models.DataObjects.DataObject;

namespace item.FenriVo.Wpf.ViewModels.SidebarItems
{
    public class Oscilloscope : SidebarItem
    {
        /// <summary>
        /// One sampled value with the local time it was taken; RenderValue uses that time to decide
        /// which ring slot the value belongs to.
        /// </summary>
        public struct Measurement
        {
            public readonly double Value;
            public readonly DateTime Time;

            public Measurement(double value, DateTime time)
            {
                Value = value;
                Time = time;
            }
        }

        /// <summary>
        /// Fixed-size ring of nullable samples where any integer index, negative or past the end,
        /// wraps onto a slot; null marks a slot without a sample. Enumeration yields slots in
        /// storage order starting at slot 0, not at the ring's logical start.
        /// </summary>
        public class ValueArray : IEnumerable<double?>
        {
            private readonly double?[] _values;

            public int Length => _values.Length;

            public ValueArray(int count)
            {
                _values = new double?[count];
            }

            public double? this[int index]
            {
                get => _values[GetValidIndex(index)];
                set => _values[GetValidIndex(index)] = value;
            }

            /// <summary>
            /// Maps an index into 0..Length-1: C# % keeps the sign of the left operand, so a
            /// negative remainder is shifted up by Length. With Length 100, index 105 gives 5 and
            /// index -3 gives -3, then 97.
            /// </summary>
            private int GetValidIndex(int index)
            {
                index %= _values.Length;

                if (index < 0)
                {
                    index += _values.Length;
                }

                return index;
            }

            public IEnumerator<double?> GetEnumerator()
            {
                return _values.Cast<double?>().GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Base for one traced signal. RefreshValue (refresh-loop thread) and RenderValue (UI
        /// thread) share _measurements through _syncRoot, while the ring, _lastIndex and Data are
        /// written by RenderValue and ResetData. Subclasses supply the value read, the Y bounds and
        /// the subscribe and unsubscribe hooks.
        /// </summary>
        public abstract class Channel : ViewModel
        {
            private double _minimumValue;
            private double _maximumValue;
            private string _average;
            private System.Collections.ObjectModel.ObservableCollection<double?> _data;
            private string _unit;
            private double _offset;
            private double _gain;
            /// <summary>
            /// Measurements queued by RefreshValue since the last render; RenderValue empties it
            /// each frame.
            /// </summary>
            private IList<Measurement> _measurements;
            /// <summary>
            /// Ring buffer shown on screen, sized by ResetData to the number of slots in one sweep.
            /// </summary>
            private ValueArray _values;
            /// <summary>
            /// Slot index passed to the previous RenderValue call, used to count how far the sweep
            /// has moved since.
            /// </summary>
            private int _lastIndex;

            public abstract DataObject DataObject { get; }

            public double MinimumValue
            {
                get => _minimumValue;
                protected set => Set(ref _minimumValue, value);
            }

            public double MaximumValue
            {
                get => _maximumValue;
                protected set => Set(ref _maximumValue, value);
            }

            public string Average
            {
                get => _average;
                protected set => Set(ref _average, value);
            }

            public System.Collections.ObjectModel.ObservableCollection<double?> Data
            {
                get => _data;
                private set => Set(ref _data, value);
            }

            /// <summary>
            /// Write-only shortcut that replaces Name with a new TranslatedString for the given
            /// key.
            /// </summary>
            public string Key { set => Name = new TranslatedString(value); }

            public TranslatedString Name { get; private set; }

            public string Unit
            {
                get => _unit;
                set => Set(ref _unit, value);
            }

            /// <summary>
            /// Decides from the model whether the channel is offered for the connected product; by
            /// default every channel is.
            /// </summary>
            public Func<ModelOscilloscope, bool> IsAvailable { get; set; } = (x => true);

            public Brush Color { get; internal set; }

            public double Offset
            {
                get => _offset;
                set => Set(ref _offset, value);
            }

            public double Gain
            {
                get => _gain;
                set => Set(ref _gain, value);
            }

            private readonly object _syncRoot = new object();

            internal Channel(string key, string unit)
            {
                Name = new TranslatedString(key);
                Unit = unit;

                // This sets Gain to 1, but object initializers run after the constructor, so a
                // Gain given in an initializer replaces it.
                ResetCompletely();
            }

            internal abstract void RefreshBoundaries(ModelOscilloscope model);

            /// <summary>
            /// Called from the refresh loop's thread. The timestamp is taken after the awaited read
            /// completes, so it reflects when the value arrived rather than when it was requested.
            /// </summary>
            internal async Task RefreshValue()
            {
                var value = await GetCurrentValue();

                // The lock keeps this Add from racing with RenderValue clearing the list on the UI
                // thread.
                lock (_syncRoot)
                {
                    _measurements.Add(new Measurement(value, DateTime.Now));
                }
            }

            /// <summary>
            /// Writes newly arrived measurements into the ring at currentIndex and the slots behind
            /// it, then interpolates holes. currentIndex is the slot the refresh loop has reached,
            /// and samplingRate is milliseconds per slot.
            /// </summary>
            internal void RenderValue(int currentIndex, int samplingRate)
            {
                int amount;
                List<Measurement> data;

                // Take a newest-first snapshot and empty the queue inside the lock, so the refresh
                // thread can keep adding while this method works on the copy.
                lock (_syncRoot)
                {
                    amount = _values.Length;
                    data = _measurements.OrderByDescending(x => x.Time).ToList();
                    _measurements.Clear();
                }

                // Slots advanced since the previous render, wrapped by the ring length. With 100
                // slots, last 98 and current 3 give -95, plus 100, which is 5.
                int diff = currentIndex - _lastIndex;

                if (diff < 0)
                {
                    diff += amount;
                }

                _lastIndex = currentIndex;

                // Blank the slots just advanced into (3, 2, 1, 0 and 99 in the example above) so
                // the previous sweep's data does not show through.
                for (int ii = 0; ii < diff; ii++)
                {
                    _values[currentIndex - ii] = null;
                }

                // Each measurement is placed back from currentIndex by its age in slots; 35 ms old
                // at 10 ms per slot lands at currentIndex - 3. The list is newest-first, so the
                // first one at least diff slots old ends the loop, because it and all later ones
                // fall outside the freshly blanked slots. When two measurements share a slot, the
                // older one, written later, stays.
                foreach (var measurement in data.Take(amount))
                {
                    var end = GetFrameCount(DateTime.Now, measurement.Time, samplingRate);

                    if (end >= diff)
                    {
                        break;
                    }

                    _values[currentIndex - end] = measurement.Value;
                }

                // The gap search walks one full lap, from the oldest slot currentIndex+1 up to
                // currentIndex itself (max is exclusive), and relies on ValueArray to wrap the
                // indexes.
                var max = currentIndex + amount + 1;
                var start = 0;
                var gapEnd = currentIndex + 1;

                // Each gap found is bounded by values on both sides. The next search resumes at
                // the gap's closing value, so gaps are filled in order around the ring. Nulls with
                // no later value before currentIndex stay null.
                while (FindGap(_values, gapEnd, max, out start, out gapEnd))
                {
                    InterpolateValues(_values, start, gapEnd);
                }

                // Blanking the slot after the newest value leaves a visible break between the
                // newest and the oldest part of the sweep.
                _values[currentIndex + 1] = null;
                // Data is replaced with a copy of the ring in storage order, which raises one
                // property change per frame instead of per-item collection changes.
                Data = new System.Collections.ObjectModel.ObservableCollection<double?>(_values);
            }

            /// <summary>
            /// Discards queued measurements and the trace and sizes the ring to valueCount slots,
            /// so the sweep restarts from slot 0.
            /// </summary>
            internal void ResetData(int valueCount)
            {
                lock (_syncRoot)
                {
                    _measurements = new List<Measurement>(valueCount);
                    _values = new ValueArray(valueCount);
                    _lastIndex = 0;
                    Data = new System.Collections.ObjectModel.ObservableCollection<double?>(_values);
                }
            }

            protected abstract Task<double> GetCurrentValue();

            /// <summary>
            /// Used by the constructor: ten empty slots, no offset and unit gain.
            /// </summary>
            internal void ResetCompletely()
            {
                ResetData(10);
                Offset = 0d;
                Gain = 1d;
            }

            internal abstract void OnChannelAdded();

            internal abstract void OnChannelRemoved();

            /// <summary>
            /// Age in whole slots, truncated toward zero: 35 ms at a sampling rate of 10 gives 3.
            /// </summary>
            private static int GetFrameCount(DateTime currentTime, DateTime lastTime, int samplingRate)
            {
                var totalMilliseconds = (currentTime - lastTime).TotalMilliseconds;
                return (int)(totalMilliseconds / samplingRate);
            }

            /// <summary>
            /// Looks from index+1 up to max (exclusive) for the first empty slot that follows a
            /// filled one, taking that filled slot as start, then for the next filled slot after it
            /// as end. Returns true only when both are found; otherwise callers ignore start and
            /// end.
            /// </summary>
            private static bool FindGap(ValueArray values, int index, int max, out int start, out int end)
            {
                var foundStart = false;
                var foundEnd = false;

                start = 0;
                end = 0;

                for (var ii = index+1; ii < max; ii++)
                {
                    if (!values[ii].HasValue)
                    {
                        if (values[ii-1].HasValue)
                        {
                            start = ii-1;
                            foundStart = true;
                            break;
                        }
                    }
                }

                if (foundStart)
                {
                    for (var ii = start+1; ii < max; ii++)
                    {
                        if (values[ii].HasValue)
                        {
                            end = ii;
                            foundEnd = true;
                            break;
                        }
                    }
                }
                
                return foundEnd;
            }

            /// <summary>
            /// Fills the slots strictly between start and end along a straight line between their
            /// values. With start 10 holding 0 and end 14 holding 4, range is 4 and fraction 0.25,
            /// so slots 11, 12 and 13 become 1, 2 and 3.
            /// </summary>
            private static void InterpolateValues(ValueArray values, int start, int end)
            {
                var prev = values[start].Value;
                var next = values[end].Value;
                var range = end - start;
                var fraction = 1d / range;

                for (var ii = 1; ii < range; ii++)
                {
                    values[start + ii] = prev * fraction * (range - ii) + next * fraction * ii;
                }
            }
        }

        /// <summary>
        /// Channel for a double-valued data object whose Y bounds come from the Minimum and Maximum
        /// delegates.
        /// </summary>
        public class AnalogChannel : Channel
        {
            private readonly IServiceInterface _service;
            private readonly DoubleData _doubleObject;

            /// <summary>
            /// Must be set before RefreshBoundaries runs, which first happens inside
            /// InitializeChannels, because the delegate is called directly.
            /// </summary>
            public Func<ModelOscilloscope, double> Minimum { get; set; }

            public Func<ModelOscilloscope, double> Maximum { get; set; }

            public override DataObject DataObject => _doubleObject;

            internal AnalogChannel(IServiceInterface service, DoubleData doubleObject, string Name) : base(Name, doubleObject.Unit)
            {
                _doubleObject = doubleObject;
                _service = service;

                // Keeps Unit in step when the data object reports a Unit change.
                _doubleObject.PropertyChanged += DoubleObjectPropertyChanged;
            }

            private void DoubleObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Unit")
                {
                    Unit = _doubleObject.Unit;
                }
            }

            internal override void RefreshBoundaries(ModelOscilloscope model)
            {
                MinimumValue = Minimum(model);
                MaximumValue = Maximum(model);
                // Average is the midpoint as text rounded to a whole number; bounds 0 and 1000
                // give "500".
                Average = ((MinimumValue + MaximumValue) / 2d).ToString("#0");
            }

            protected override Task<double> GetCurrentValue()
            {
                return _service.GetDoubleValueForOscilloscope(DataObject);
            }

            internal override void OnChannelAdded()
            {
                _service.Subscribe(DataObject, 50, true);
            }

            internal override void OnChannelRemoved()
            {
                _service.Unsubscribe(DataObject);
            }
        }

        /// <summary>
        /// Channel that shows one bit of an unsigned data object as 0 or 1.
        /// </summary>
        public class DigitalChannel : Channel
        {
            private readonly IServiceInterface _service;
            private readonly DataObject _dataObject;
            private readonly int _dataBit;

            public override DataObject DataObject => _dataObject;

            internal DigitalChannel(IServiceInterface service, DataObject dataObject, int dataBit, string Name) : base(Name, "1")
            {
                _dataObject = dataObject;
                _dataBit = dataBit;
                _service = service;
            }

            internal override void RefreshBoundaries(ModelOscilloscope model)
            {
                MinimumValue = 0;
                MaximumValue = 1;
                // Bounds are fixed at 0 to 1, and the midpoint label is a literal string rather
                // than formatted from the bounds.
                Average = "0,5";
            }

            protected override async Task<double> GetCurrentValue()
            {
                var value = await _service.GetUintValueForOscilloscope(_dataObject);
                // Masks the configured bit: with _dataBit 3, a read of 8 (binary 1000) gives 1 and
                // a read of 7 gives 0. In InitializeChannels, Channel_DigitalInN reads bit N+1.
                return (value & (1 << _dataBit)) != 0 ? 1d : 0d;
            }

            internal override void OnChannelAdded()
            {
                _service.Subscribe(DataObject, 50, true);
            }

            internal override void OnChannelRemoved()
            {
                _service.Unsubscribe(DataObject);
            }
        }

        private bool _hasMaximumChannels;
        private bool _isRunning;
        private Channel _selectedChannel;
        /// <summary>
        /// Milliseconds per ring slot, which is also the step period of the refresh loop.
        /// </summary>
        private int _samplingRate;
        /// <summary>
        /// Slots in one sweep; the refresh index wraps at this value, and StartOscilloscope sizes
        /// every visible channel's ring to it.
        /// </summary>
        private int _timeBase;
        private readonly DispatcherTimer _renderTimer;
        /// <summary>
        /// Reentrancy flags: a tick that finds the previous render or refresh still running is
        /// skipped.
        /// </summary>
        private bool _isRendering;
        private bool _isRefreshing;
        /// <summary>
        /// Slot the refresh loop has reached; written by the background loop and read by the render
        /// timer.
        /// </summary>
        private int _refreshIndex;
        private readonly IServiceInterface _service;

        /// <summary>
        /// Commands are looked up from application resources once per type.
        /// </summary>
        private static readonly ICommand StartOscilloscopeCommand = GetResource<ICommand>("StartOscilloscopeCommand");
        private static readonly ICommand StopOscilloscopeCommand = GetResource<ICommand>("StopOscilloscopeCommand");
        private static readonly ICommand RemoveChannelCommand = GetResource<ICommand>("RemoveChannelCommand");
        private static readonly ICommand AddChannelCommand = GetResource<ICommand>("AddChannelCommand");

        public bool HasMaximumChannels
        {
            get => _hasMaximumChannels;
            private set => Set(ref _hasMaximumChannels, value);
        }

        public bool IsRunning
        {
            get => _isRunning;
            private set => Set(ref _isRunning, value);
        }

        public Channel SelectedChannel
        {
            get => _selectedChannel;
            set => Set(ref _selectedChannel, value);
        }

        public int SamplingRate
        {
            get => _samplingRate;
            set => Set(ref _samplingRate, value);
        }

        public int TimeBase
        {
            get => _timeBase;
            set => Set(ref _timeBase, value);
        }

        /// <summary>
        /// Exposes the base Model as the oscilloscope model; the constructor passes one from
        /// service.GetOscilloscope.
        /// </summary>
        public new ModelOscilloscope Model => (ModelOscilloscope)base.Model;

        /// <summary>
        /// Every channel the product may offer. AvailableChannels holds those that can be added,
        /// and VisibleChannels holds those being traced.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Channel> Channels { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<Channel>();

        public System.Collections.ObjectModel.ObservableCollection<Channel> AvailableChannels { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<Channel>();

        public System.Collections.ObjectModel.ObservableCollection<Channel> VisibleChannels { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<Channel>();

        public Oscilloscope(IServiceInterface service) : base(service.GetOscilloscope())
        {
            Title = new TranslatedString("Title_Oscilloscope");

            // ProductData gets two handlers: one re-evaluates availability, the other recomputes
            // bounds.
            Model.ProductData.PropertyChanged += ProductDataPropertyChanged;
            Model.NominalCurrent.PropertyChanged += OnModelChanged;
            Model.ProductData.PropertyChanged += OnModelChanged;
            Model.PositionAreaMaximum.PropertyChanged += OnModelChanged;
            // _service must be assigned before InitializeChannels, which hands it to every
            // channel.
            _service = service;

            InitializeCommandBindings();
            // InitializeChannels fills AvailableChannels, which SetInitialChannels then picks
            // from.
            InitializeChannels();
            SetInitialChannels();

            // These are set after SetInitialChannels, so the two initial channels are reset with a
            // TimeBase of 0 and get their ring size when StartOscilloscope resets them. Ten ms per
            // slot and 100 slots give a sweep of about one second.
            SamplingRate = 10;
            TimeBase = 100;

            _renderTimer = new DispatcherTimer();
            _renderTimer.Tick += OnRenderTimerElapsed;
            // About 60 renders per second, run on the UI thread because this is a DispatcherTimer.
            _renderTimer.Interval = TimeSpan.FromSeconds(1d / 60d);
        }

        /// <summary>
        /// Replaces the Channels collection with the full set, then sorts it into AvailableChannels
        /// and computes bounds. Gains set in the initializers override the constructor's default of
        /// 1.
        /// </summary>
        private void InitializeChannels()
        {
            Channels = new System.Collections.ObjectModel.ObservableCollection<Channel>
            {
                new AnalogChannel(_service, Model.TargetRotation, "Channel_TargetRotation")
                {
                    // Speed channels span 10 percent beyond the motor's maximum speed in each
                    // direction, so 3000 gives -3300 to 3300; without a motor the null-conditional
                    // chain falls back to 0 and 1.
                    Minimum = (x => x.ProductData.Motor?.MaximumSpeed * -1.1 ?? 0),
                    Maximum = (x => x.ProductData.Motor?.MaximumSpeed * 1.1 ?? 1),
                    Color = Brushes.Blue,
                    Gain = 100
                },
                new AnalogChannel(_service, Model.CurrentRotation, "Channel_CurrentRotation")
                {
                    Minimum = (x => x.ProductData.Motor?.MaximumSpeed * -1.1 ?? 0),
                    Maximum = (x => x.ProductData.Motor?.MaximumSpeed * 1.1 ?? 1),
                    Color = Brushes.Orange,
                    Gain = 100
                },
                new AnalogChannel(_service, Model.TargetTorque, "Channel_TargetTorque")
                {
                    Minimum = (x => -100d),
                    Maximum = (x => 100d),
                    Color = Brushes.Magenta,
                    Gain = 0.05
                },
                new AnalogChannel(_service, Model.CurrentTorque, "Channel_CurrentTorque")
                {
                    Minimum = (x => -100d),
                    Maximum = (x => 100d),
                    Color = Brushes.Red,
                    Gain = 0.05
                },
                new AnalogChannel(_service, Model.TargetPosition, "Channel_TargetPosition")
                {
                    Minimum = (x => 0d),
                    Maximum = (x => x.PositionAreaMaximum.Value),
                    Color = Brushes.Green,
                    Gain = 100
                },
                new AnalogChannel(_service, Model.CurrentPosition, "Channel_CurrentPosition")
                {
                    Minimum = (x => 0d),
                    Maximum = (x => x.PositionAreaMaximum.Value),
                    Color = Brushes.Cyan,
                    Gain = 100
                },
                new AnalogChannel(_service, Model.ContouringError, "Channel_ContouringError")
                {
                    Minimum = (x=> 0d),
                    Maximum = (x=> 1d),
                    Color = Brushes.Goldenrod,
                    Gain = 0.5
                },
                new DigitalChannel(_service, Model.DigitalInputs, 1, "Channel_DigitalIn0")
                {
                    Key = "Channel_DigitalIn0", Color = Brushes.Tomato, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 2, "Channel_DigitalIn1")
                {
                    Key = "Channel_DigitalIn1", Color = Brushes.DodgerBlue, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 3, "Channel_DigitalIn2")
                {
                    Key = "Channel_DigitalIn2", Color = Brushes.OliveDrab, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 4, "Channel_DigitalIn3")
                {
                    Key = "Channel_DigitalIn3", Color = Brushes.Chocolate, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 5, "Channel_DigitalIn4")
                {
                    Key = "Channel_DigitalIn4", Color = Brushes.DarkSlateGray, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 6,  "Channel_DigitalIn5")
                {
                    Key = "Channel_DigitalIn5", Color = Brushes.SlateBlue, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 7,  "Channel_DigitalIn6")
                {
                    Key = "Channel_DigitalIn6", Color = Brushes.DarkOrchid, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 8,  "Channel_DigitalIn7")
                {
                    Key = "Channel_DigitalIn7", Color = Brushes.DarkOrange, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 9,  "Channel_DigitalIn8")
                {
                    Key = "Channel_DigitalIn8", Color = Brushes.SeaGreen, Gain = 0.25
                },
                new DigitalChannel(_service, Model.DigitalInputs, 10, "Channel_DigitalIn9")
                {
                    IsAvailable = (x => !x.ProductData.Controller?.IsBLSeries ?? true),
                    Key = "Channel_DigitalIn9",
                    Color = Brushes.Indigo,
                    Gain = 0.25
                },
                new AnalogChannel(_service, Model.AnalogIn0, "Channel_AnalogIn0")
                {
                    Minimum = (x => -30d),
                    Maximum = (x => 30d),
                    Color = Brushes.Gold,
                    Gain = 0.5
                },
                new AnalogChannel(_service, Model.AnalogIn1, "Channel_AnalogIn1")
                {
                    Minimum = (x => -30d),
                    Maximum = (x => 30d),
                    Color = Brushes.MidnightBlue,
                    Gain = 0.5
                },
                new AnalogChannel(_service, Model.AnalogIn2, "Channel_AnalogIn2")
                {
                    IsAvailable = (x => !x.ProductData.Controller?.IsBLSeries ?? true),
                    Minimum = (x => -30d),
                    Maximum = (x => 30d),
                    Color = Brushes.DarkMagenta,
                    Gain = 0.5
                }
            };

            // DigitalIn9 and AnalogIn2 are unavailable only when a Controller exists and
            // IsBLSeries is true, and a missing Controller counts as available. Availability is
            // settled first because bounds are computed only for listed channels.
            RefreshChannelAvailability();
            RefreshChannelBoundaries();
        }

        private void SetInitialChannels()
        {
            // First throws if the named channel is not in AvailableChannels; both rotation
            // channels use the default IsAvailable.
            SelectedChannel = AvailableChannels.First(x => x.Name.Key == "Channel_TargetRotation");
            AddSelectedChannel();
            SelectedChannel = AvailableChannels.First(x => x.Name.Key == "Channel_CurrentRotation");
            AddSelectedChannel();
            // Clearing the selection makes CanAddSelectedChannel false until another channel is
            // picked.
            SelectedChannel = null;
        }

        private void InitializeCommandBindings()
        {
            // RemoveChannel takes the channel as the command parameter, while adding works on
            // SelectedChannel.
            CommandHandler.Register<Channel>(RemoveChannelCommand, RemoveChannel);
            CommandHandler.Register(AddChannelCommand, CanAddSelectedChannel, AddSelectedChannel);
            CommandHandler.Register(StartOscilloscopeCommand, StartOscilloscope);
            CommandHandler.Register(StopOscilloscopeCommand, StopOscilloscope);
        }

        /// <summary>
        /// Moves the channel back to the end of AvailableChannels and unsubscribes its data object
        /// through OnChannelRemoved.
        /// </summary>
        private void RemoveChannel(Channel channel)
        {
            VisibleChannels.Remove(channel);
            AvailableChannels.Add(channel);
            UpdateMaximumChannels();
            channel.OnChannelRemoved();
        }

        private bool CanAddSelectedChannel()
        {
            return SelectedChannel != null;
        }

        /// <summary>
        /// The channel is reset to TimeBase slots and subscribed before it is added to
        /// VisibleChannels, which the refresh loop and the render timer read.
        /// </summary>
        private void AddSelectedChannel()
        {
            if (SelectedChannel == null)
            {
                return;
            }

            var channel = SelectedChannel;
            channel.ResetData(TimeBase);
            channel.OnChannelAdded();
            VisibleChannels.Add(channel);
            AvailableChannels.Remove(channel);
            UpdateMaximumChannels();
        }

        /// <summary>
        /// Turns on at ten or more traced channels; the flag is exposed for binding.
        /// </summary>
        private void UpdateMaximumChannels()
        {
            HasMaximumChannels = VisibleChannels.Count >= 10;
        }

        /// <summary>
        /// Channels that are in neither list because IsAvailable returned false are skipped.
        /// </summary>
        private void RefreshChannelBoundaries()
        {
            foreach (var channel in AvailableChannels.Concat(VisibleChannels))
            {
                channel.RefreshBoundaries(Model);
            }
        }

        /// <summary>
        /// An unavailable channel is dropped from both lists and unsubscribed only if it was being
        /// traced. An available channel in neither list is appended to AvailableChannels, and
        /// channels already listed stay where they are.
        /// </summary>
        private void RefreshChannelAvailability()
        {
            foreach (var channel in Channels)
            {
                if (!channel.IsAvailable(Model))
                {
                    AvailableChannels.Remove(channel);
                    if (VisibleChannels.Remove(channel))
                    {
                        channel.OnChannelRemoved();
                    }
                    continue;
                }

                if (!AvailableChannels.Contains(channel) && !VisibleChannels.Contains(channel))
                {
                    AvailableChannels.Add(channel);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and polls the clock in a loop without sleeping until
        /// IsRunning turns false. Every SamplingRate ms it advances _refreshIndex, wraps it at
        /// TimeBase and starts a refresh; with 10 ms and 100 slots the index wraps about once per
        /// second.
        /// </summary>
        private void ProcessRefreshLoop()
        {
            var referenceDate = DateTime.Now;

            while (IsRunning)
            {
                var currentDate = DateTime.Now;
                var difference = (currentDate - referenceDate).TotalMilliseconds;

                if (difference >= SamplingRate)
                {
                    referenceDate = currentDate;
                    _refreshIndex++;

                    if (_refreshIndex >= TimeBase)
                    {
                        _refreshIndex = 0;
                    }

                    // The task is not awaited, so the stepping does not wait on service reads; the
                    // _isRefreshing guard drops steps that arrive while reads are still running.
                    RefreshChannelValues();
                }
            }
        }

        /// <summary>
        /// Reads all visible channels concurrently. The list is copied on the dispatcher thread
        /// because the commands change VisibleChannels there.
        /// </summary>
        private async Task RefreshChannelValues()
        {
            if (_isRefreshing)
            {
                return;
            }

            try
            {
                _isRefreshing = true;
                var channels = Application.Current.Dispatcher.Invoke(() => VisibleChannels.ToArray());
                // WhenAll finishes once every read has queued its measurement; if a read faults,
                // the finally still clears the flag.
                await Task.WhenAll(channels.Select(x => x.RefreshValue()).ToArray());
            }
            finally
            {
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Each visible channel renders up to the slot the refresh loop has
        /// reached, with _refreshIndex read as the lambda runs for that channel.
        /// </summary>
        private void OnRenderTimerElapsed(object sender, EventArgs e)
        {
            if (_isRendering)
            {
                return;
            }

            try
            {
                _isRendering = true;

                VisibleChannels.Do(x =>
                {
                    x.RenderValue(_refreshIndex, SamplingRate);
                });
            }
            finally
            {
                _isRendering = false;
            }
        }

        /// <summary>
        /// Invoke runs the availability refresh on the dispatcher thread and blocks the raising
        /// thread until it finishes, because it edits the bound channel collections.
        /// </summary>
        private void ProductDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                RefreshChannelAvailability();
            });
        }

        /// <summary>
        /// Only the three subscribed model objects trigger a bounds refresh, which runs on
        /// whichever thread raised the event.
        /// </summary>
        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == Model.ProductData || sender == Model.NominalCurrent || sender == Model.PositionAreaMaximum)
            {
                RefreshChannelBoundaries();
            }
        }

        /// <summary>
        /// A start while already running is ignored. Rings are resized to the current TimeBase
        /// here, so TimeBase changes take effect at the next start. The index is reset before the
        /// loop begins reading it.
        /// </summary>
        private void StartOscilloscope()
        {
            if (IsRunning)
            {
                return;
            }

            VisibleChannels.Do(x =>
            {
                x.ResetData(TimeBase);
            });

            IsRunning = true;
            _refreshIndex = 0;

            Task.Run(() => { ProcessRefreshLoop(); });
            _renderTimer.Start();
        }

        /// <summary>
        /// The refresh loop exits at its next IsRunning check. Rings keep their contents, so the
        /// last trace stays on screen, and channels stay subscribed.
        /// </summary>
        private void StopOscilloscope()
        {
            IsRunning = false;
            _renderTimer.Stop();
        }

        /// <summary>
        /// Detaches the four handlers added in the constructor and stops sampling. IsRunning is
        /// cleared on both paths, so a running loop exits even when isDisposing is false.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Model.ProductData.PropertyChanged -= ProductDataPropertyChanged;
                Model.NominalCurrent.PropertyChanged -= OnModelChanged;
                Model.ProductData.PropertyChanged -= OnModelChanged;
                Model.PositionAreaMaximum.PropertyChanged -= OnModelChanged;

                StopOscilloscope();
            }

            IsRunning = false;

            base.Dispose(isDisposing);
        }
    }
}
