using System;
using System.Collections.Generic;

namespace item.ControllerCore
{
    /// <summary>
    /// Subscription for a comobject with subscription options
    /// </summary>
    public class SubscriptionRequest
    {
        /// <summary>
        /// The Subscribed Comobject
        /// </summary>
        public ComObjectType ComObject;

        /// <summary>
        /// Update interval in milliseconds
        /// </summary>
        public double IntervalInMS;

        /// <summary>
        /// Flag, that history shall be sent additionally
        /// </summary>
        public bool SendHistory;

        internal DateTime LastUpdated;
        internal ComObject ComObjectPtr;
        internal Queue<SubscriptionDataPoint> History = new Queue<SubscriptionDataPoint>();
    }

    /// <summary>
    /// Datapoint for history
    /// </summary>
    public class SubscriptionDataPoint
    {
        /// <summary>
        /// Time of the data point
        /// </summary>
        public DateTime Time;

        /// <summary>
        /// Associated Comobject
        /// </summary>
        public ComObjectType ComObject;
        
        /// <summary>
        /// Value of the datapoint
        /// </summary>
        public double Value;
    }
}
