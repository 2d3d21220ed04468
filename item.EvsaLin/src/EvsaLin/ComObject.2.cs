/*
 * Describes one subscription to a ComObjectType, with polling interval and history flag, plus
 * internal last-update time, linked object and a queue of timestamped value samples.
 */
using System;
using System.Collections.Generic;

namespace item.EvsaLin
{
    public class SubscriptionRequest
    {
        public ComObjectType ComObject;
        public double IntervalInMS;
        public bool SendHistory;
        internal DateTime LastUpdated;
        internal EvsaLin.ComObject ComObjectPtr;
        internal Queue<SubscriptionDataPoint> History = new Queue<SubscriptionDataPoint>();
    }

    public class SubscriptionDataPoint
    {
        public ComObjectType ComObject;
        public DateTime Time;
        public double Value;
    }
}
