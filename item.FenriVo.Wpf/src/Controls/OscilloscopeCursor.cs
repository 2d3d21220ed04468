/*
 * Tracks the mouse's horizontal position over the control and, for each channel in Channels,
 * publishes the value interpolated from that channel's Data at that position. Channels is mirrored
 * into Values: OnChannelsChanged and OnChannelsCollectionChanged add or remove one ChannelValue
 * per channel and subscribe to each channel's PropertyChanged, so a new Data triggers a recompute.
 * UpdateChannels runs after every mouse move, membership change or data change, refreshes every
 * ChannelValue.Value and sets HasValue when at least one channel has a value under the cursor.
 * Unloading drops all entries and detaches the handlers.
 */
namespace item.FenriVo.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using static item.FenriVo.Wpf.ViewModels.SidebarItems.Oscilloscope;
    using TriniDat.AFW.Shared;

    public class OscilloscopeCursor : System.Windows.Controls.Control
    {
        /// <summary>
        /// Pairs a channel with the value read under the cursor; Value stays null when the position
        /// falls outside the channel's data or a neighbouring sample is null.
        /// </summary>
        public class ChannelValue : WpfModel
        {
            private Channel _channel;
            private double? _value;

            public Channel Channel
            {
                get { return _channel; }
                set { Set(ref _channel, value); }
            }

            public double? Value
            {
                get { return _value; }
                set { Set(ref _value, value); }
            }
        }

        /// <summary>
        /// True when at least one entry in Values currently has a value; written only by
        /// UpdateChannels.
        /// </summary>
        public static readonly DependencyProperty HasValueProperty = DependencyProperty.Register(
            nameof(HasValue),
            typeof(bool),
            typeof(OscilloscopeCursor)
            );

        /// <summary>
        /// Cursor's X coordinate relative to the control's left edge, set from mouse movement.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position),
            typeof(double),
            typeof(OscilloscopeCursor)
            );

        public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register(
            nameof(Channels),
            typeof(ObservableCollection<Channel>),
            typeof(OscilloscopeCursor),
            new PropertyMetadata(new ObservableCollection<Channel>() ,OnChannelsChanged)
            );

        /// <summary>
        /// One ChannelValue per channel in Channels, kept in step by AddChannel and RemoveChannel.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            nameof(Values),
            typeof(ObservableCollection<ChannelValue>),
            typeof(OscilloscopeCursor),
            new PropertyMetadata(new ObservableCollection<ChannelValue>())
            );

        public bool HasValue
        {
            get { return (bool)GetValue(HasValueProperty); }
            set { SetValue(HasValueProperty, value); }
        }

        public double Position
        {
            get { return (double)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public ObservableCollection<Channel> Channels
        {
            get { return (ObservableCollection<Channel>)GetValue(ChannelsProperty); }
            set { SetValue(ChannelsProperty, value); }
        }

        public ObservableCollection<ChannelValue> Values
        {
            get { return (ObservableCollection<ChannelValue>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }



        public OscilloscopeCursor()
        {
            SetCurrentValue(ValuesProperty, new ObservableCollection<ChannelValue>());
            SetCurrentValue(ChannelsProperty, new ObservableCollection<Channel>());
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Restores the entries and the collection subscription that OnUnloaded dropped.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Channels != null)
            {
                Channels.CollectionChanged -= OnChannelsCollectionChanged;
                Channels.CollectionChanged += OnChannelsCollectionChanged;
            }
            AddChannels(Channels);
            UpdateChannels();
        }

        /// <summary>
        /// Removes every ChannelValue and its PropertyChanged handler and stops watching the
        /// collection, so channels that outlive the control do not keep calling into it.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {

            RemoveChannels(Channels);

            if (Channels != null)
            {
                Channels.CollectionChanged -= OnChannelsCollectionChanged;
            }
        }

        /// <summary>
        /// Moves the subscriptions from the old collection to the new one; old channels are removed
        /// before new ones are added, so a channel in both ends up with exactly one entry and one
        /// handler.
        /// </summary>
        static void OnChannelsChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e
            )
        {
            if (d is OscilloscopeCursor control)
            {
                if (e.OldValue is ObservableCollection<Channel> oldChannels)
                {
                    control.RemoveChannels(oldChannels);
                    oldChannels.CollectionChanged -= control.OnChannelsCollectionChanged;
                }

                if (e.NewValue is ObservableCollection<Channel> newChannels)
                {
                    control.AddChannels(newChannels);
                    newChannels.CollectionChanged += control.OnChannelsCollectionChanged;
                }
                control.UpdateChannels();
            }
        }

        /// <summary>
        /// Handles add, remove and replace by removing OldItems before adding NewItems; both are
        /// null for a reset, in which case all entries are rebuilt from the collection.
        /// </summary>
        void OnChannelsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e
            )
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveChannels(Values.Select(x => x.Channel).ToList());
                AddChannels(sender as IEnumerable<Channel>);
            }
            RemoveChannels(e.OldItems?.Cast<Channel>());
            AddChannels(e.NewItems?.Cast<Channel>());
            UpdateChannels();
        }

        void OnChannelPropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e
            )
        {
            // Only a change to Data alters what the cursor reads, so other property notifications
            // are ignored.
            if (e.PropertyName == nameof(Channel.Data))
            {
                UpdateChannels();
            }
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            Position = e.GetPosition(this).X;
            UpdateChannels();
        }

        /// <summary>
        /// Maps Position linearly onto the sample index range and interpolates between the two
        /// neighbouring samples. Example: ActualWidth 200, 100 samples and Position 51 give pos
        /// 25.5, indexA 25 and indexB 26, so the result is 0.5·Data[25] + 0.5·Data[26]. A null
        /// neighbour makes the lifted arithmetic return null, and a pos below zero or at or beyond
        /// the last index returns null because indexB would fall outside the data.
        /// </summary>
        double? GetChannelValue(Channel channel)
        {
            double? value = null;
            if (channel.Data.Count > 0)
            {
                double pos = Position * (channel.Data.Count / ActualWidth);
                int indexA = (int)System.Math.Floor(pos);
                int indexB = indexA + 1;
                if ((indexA >= 0) && (indexB < channel.Data.Count))
                {
                    double? valueA = channel.Data[indexA];
                    double? valueB = channel.Data[indexB];
                    // Each sample is weighted by its distance to the other index, so the two
                    // weights always sum to one.
                    double? weightedValueA = valueA * (indexB - pos);
                    double? weightedValueB = valueB * (pos - indexA);
                    value = weightedValueA + weightedValueB;
                }
            }
            return value;
        }

        void UpdateChannels()
        {
            // Any single non-null value is enough to set HasValue.
            bool hasValue = false;
            foreach (ChannelValue channelValue in Values)
            {
                double? value = GetChannelValue(channelValue.Channel);
                channelValue.Value = value;
                if (value != null)
                {
                    hasValue = true;
                }
            }
            HasValue = hasValue;
        }

        void AddChannel(Channel channel)
        {
            // The lookup keeps a duplicate channel from producing a second entry or a second
            // PropertyChanged subscription.
            if (!Values.Any(x => x.Channel == channel))
            {
                // The value is computed immediately so a new entry already reflects the current
                // cursor position.
                var channelValue = new ChannelValue
                {
                    Channel = channel,
                    Value = GetChannelValue(channel)
                };
                Values.Add(channelValue);
                channel.PropertyChanged += OnChannelPropertyChanged;
            }
        }

        void RemoveChannel(Channel channel)
        {
            // Only the first matching entry is removed, which fits AddChannel's
            // one-entry-per-channel rule.
            ChannelValue channelValue = Values.FirstOrDefault(x => x.Channel == channel);
            if (channelValue != null)
            {
                Values.Remove(channelValue);
                channel.PropertyChanged -= OnChannelPropertyChanged;
            }
        }

        /// <summary>
        /// Null is accepted because the collection-changed handler passes OldItems or NewItems,
        /// which may be absent.
        /// </summary>
        void AddChannels(IEnumerable<Channel> channels)
        {
            if (channels != null)
            {
                foreach (Channel channel in channels)
                {
                    AddChannel(channel);
                }
            }
        }

        void RemoveChannels(IEnumerable<Channel> channels)
        {
            if (channels != null)
            {
                foreach (Channel channel in channels)
                {
                    RemoveChannel(channel);
                }
            }
        }
    }
}
