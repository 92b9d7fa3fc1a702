/*
 * Data-contract record of one weekday's run window, stored as a start and a stop time of day.
 */
using System;

using System.Runtime.Serialization;

namespace DorbeVan.Manager.Automation
{
    [DataContract]
    public class ScheduleDay
    {
        [DataMember]
        public DayOfWeek Day;
        [DataMember]
        public TimeSpan Start;
        [DataMember]
        public TimeSpan Stop;
    }
}
